/*
 * Shows one loan plan as a card and lets the player borrow it or repay it all at once. While it
 * holds a plan, it listens to that plan and to the school's currency and level events. Each
 * refresh sets every label and picks one of three states: borrowable, borrowed, or locked by
 * school level.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.LoansNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class LoansBlock : DataUIBase<LoansPlanInfo>
    {

        public TextMeshProUGUI loansCount;
        public TextMeshProUGUI weekCount;
        public TextMeshProUGUI moneyPerWeek;
        public TextMeshProUGUI loansInterest;
        public TextMeshProUGUI weeksOfRepayment;
        public TextMeshProUGUI total;
        public GameObject loanlock;
        public Image mainblock;
        public Color normal;
        public Button getloan;
        public Button payNow;
        public TextMeshProUGUI lvNeeded;


        public TweenPlayer tween;
        private void Awake()
        {
            getloan.onClick.AddListener(Borrow);
            payNow.onClick.AddListener(PayNow);
        }

        private void PayNow()
        {
            if (GenericData == null)
            {
                return;
            }
            // Repaying plays the tween backwards, the reverse of the forward play after borrowing.
            GenericData.PayALL();
            tween.SetBackDirectionAndEnabled();
        }

        private void Borrow()
        {
            if (GenericData == null)
            {
                return;
            }
            GenericData.Borrow();
            // The message is built after Borrow, fills the plan's Count into a localized key and
            // stays for six seconds.
            CommonMessageBox.NewSoftMessageBoxV2(("借款".I18N()), ("key已成功借款" .I18NF(GenericData.Plan.Count.ToString())), SpriteTable.GetSprite("Icon_money"), null, "CommonSoftMessageBoxV2", lifeTime: 6f);
            tween.SetForwardDirectionAndEnabled();
        }

        protected override void BeforeChangeData(LoansPlanInfo oldData)
        {
            base.BeforeChangeData(oldData);
            if (oldData == null)
            {
                return;
            }

            // Handlers come off the old data here and go onto the new data in AfterChangeData, so
            // a reused block does not stack them; null data on either side adds or removes none.
            Module<SchoolModule>.Instance.OnCurrencyChange -= RefreshUI;
            Module<SchoolModule>.Instance.onLevelChange -= OnSchoolLevelChanged;
            oldData.OnChanged -= RefreshUI;
        }

        protected override void AfterChangeData(LoansPlanInfo newData)
        {
            base.AfterChangeData(newData);
            if (newData == null)
            {
                return;
            }

            Module<SchoolModule>.Instance.OnCurrencyChange += RefreshUI;
            Module<SchoolModule>.Instance.onLevelChange += OnSchoolLevelChanged;
            newData.OnChanged += RefreshUI;
        }

        private void OnSchoolLevelChanged(int count)
        {
        }

        protected override void RefreshUI(LoansPlanInfo data)
        {
            if (data == null)
            {
                return;
            }

            var loanInfo = data.Plan;

            loansCount.text = "￥" + loanInfo.Count.ToString();
            if (data.AlreadyBorrowed)
            {
                // Days left are five per week times weekCount, minus days already repaid; for
                // example, weekCount 4 and DaysOfRepayment 3 give 20 - 3 = 17.
                moneyPerWeek.text = "￥" + "每日还款".I18NF(loanInfo.MoneyPerDay, (loanInfo.weekCount * 5 - data.DaysOfRepayment));
            }
            else
            {
                moneyPerWeek.text = "￥" + "每日还款".I18NF(loanInfo.MoneyPerDay, (loanInfo.weekCount * 5));
            }
            // interest is a multiplier: 1.15 becomes 0.15 * 100, formatted with no decimals as
            // "15%".
            loansInterest.text = ((loanInfo.interest - 1) * 100).ToString("0") + "%";
            weeksOfRepayment.gameObject.SetActive(data.AlreadyBorrowed);
            weeksOfRepayment.text = "已还天数".I18NF(data.DaysOfRepayment.ToString());
            total.text = "￥" + loanInfo.TotalRepayment.ToString();

            // Only one branch applies. An unborrowed plan the school level reaches shows the
            // borrow button, and a borrowed plan shows the pay button. An unborrowed plan still
            // locked hides the pay button and takes the module background colour, leaving the
            // borrow button as it was.
            if (!data.AlreadyBorrowed && Module<SchoolModule>.Instance.schoolLv >= loanInfo.unlockLv)
            {
                getloan.gameObject.SetActive(true);
                payNow.gameObject.SetActive(false);
                mainblock.color = normal;
            }
            else if (data.AlreadyBorrowed)
            {
                payNow.gameObject.SetActive(true);
                getloan.gameObject.SetActive(false);
                mainblock.color = normal;
            }
            else
            {
                payNow.gameObject.SetActive(false);
                mainblock.color = ColorPlatteUtil.GlobalTable.ModuleBG;
            }

            lvNeeded.text = ("解锁等级").I18NF(loanInfo.unlockLv.ToString());
            loanlock.SetActive(Module<SchoolModule>.Instance.schoolLv < loanInfo.unlockLv);

            // Repaying needs money at least equal to the remaining amount; with 500 money and 500
            // remaining, the button is interactable.
            payNow.interactable = data.AlreadyBorrowed && !(Module<SchoolModule>.Instance.money < data.RemainingRepaymentAmount);
        }
    }
}
