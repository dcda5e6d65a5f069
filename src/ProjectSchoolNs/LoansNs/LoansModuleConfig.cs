/*
 * Defines the configured loan plans and the runtime state of one plan. A plan's total cost is its
 * amount times interest, paid in rounded daily instalments over five repayment days per week.
 * LoansPlanInfo tracks days paid and money paid, moves money through SchoolModule and shows
 * messages. Borrow, Repayment and PayALL each end by raising OnChanged and then the matching
 * LoansModule notification.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.LoansNs
{
    [CreateAssetMenu(menuName = "DataTable/GamePlay/LoansModuleConfig", fileName = "LoansModuleConfig")]
    public class LoansModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        [I18nText(true)]
        public List<LoansPlan> LoanPlan;
    }

    [System.Serializable]
    public class LoansPlan
    {
        public int Id;

        public I18nText nameI18n;
        public int unlockLv;
        public int Count;
        public float interest;
        public int weekCount;

        /// <summary>
        /// interest is a multiplier that includes the principal: Count 1000 with interest 1.15
        /// gives a total of 1150.
        /// </summary>
        public int TotalRepayment => (Mathf.RoundToInt(Count * interest));

        /// <summary>
        /// Daily instalment over weekCount * 5 days, rounded: with the numbers above and weekCount
        /// 3 it is round(1150 / 15) = 77.
        /// </summary>
        public int MoneyPerDay => (Mathf.RoundToInt(Count * interest / (weekCount * 5)));

        public string GetName()
        {
            return nameI18n.GetText();
        }
    }

    public class LoansPlanInfo
    {
        public bool AlreadyBorrowed { get; private set; }

        public int DaysOfRepayment { get; private set; } //已经还款了多少天

        public int RepaymentAmount { get; private set; }

        /// <summary>
        /// Repayment days are converted to weeks at five repayment days per week.
        /// </summary>
        public float WeeksRemaining => loansPlan.weekCount - DaysOfRepayment / 5f;

        public int RemainingRepaymentAmount => loansPlan.TotalRepayment - RepaymentAmount;
       
        public event Action OnChanged;

        private LoansPlan loansPlan;

        public LoansPlan Plan => loansPlan;

        public LoansPlanInfo(LoansPlan loansPlan)
        {
            this.loansPlan = loansPlan;
        }

        /// <summary>
        /// Restores saved progress: the first argument is stored as the day count, and the plan is
        /// marked borrowed without paying out the principal again.
        /// </summary>
        public void SetRepayment(int weeksOfRepayment, int repaymentAmount)
        {
            AlreadyBorrowed = true;
            DaysOfRepayment = weeksOfRepayment;
            RepaymentAmount = repaymentAmount;
        }

        public void Reset()
        {
            AlreadyBorrowed = false;
            RepaymentAmount = 0;
            DaysOfRepayment = 0;
        }

        /// <summary>
        /// Pays out the principal and starts counting repaid money from zero.
        /// </summary>
        public void Borrow()
        {
            AlreadyBorrowed = true;
            Module<SchoolNs.SchoolModule>.Instance.AddMoney(loansPlan.Count, SchoolNs.MoneyUseType.Loans);
            RepaymentAmount = 0;
            OnChanged?.Invoke();
            Module<LoansModule>.Instance.NotifyBorrow(this);
        }

        /// <summary>
        /// Continuing the example, days 1 to 14 each pay 77, for 1078 in total, and day 15, the
        /// last, pays the remaining 72. The Min keeps an ordinary instalment from exceeding what is
        /// still owed.
        /// </summary>
        public void Repayment()
        {
            DaysOfRepayment++;

            //最后一次还款用于还清本金
            int repaymentValue = DaysOfRepayment == loansPlan.weekCount * 5
                ? RemainingRepaymentAmount
                : Mathf.Min(RemainingRepaymentAmount, loansPlan.MoneyPerDay);

            RepaymentAmount += repaymentValue;

            bool paidOff = RepaymentAmount >= loansPlan.TotalRepayment;

            // Once fully repaid the plan resets, so RepayAll no longer picks it up; repaymentValue
            // is already fixed, so the deduction below still uses it.
            if (paidOff)
            {
                Reset();
            }

            // The message boxes run inside try, so a UI failure is logged and the money deduction
            // and notifications still happen.
            try
            {
                string title = Framework.I18nMgr.GetText("偿还贷款");
                string tips = Framework.I18nMgr.GetText("今日还款金额：") + repaymentValue;
                UINs.CommonMessageBox.NewSoftMessageBoxV2(title,
                    tips, AssetNs.SpriteTable.GetSprite("I_Common_icon_paynow"));

                if (paidOff)
                {
                    var message = Framework.I18nMgr.GetText("贷款已偿还结束");
                    var tips2 = Framework.I18nMgr.GetText("资金是否有用在刀刃上？");
                    var _buttonArr = new[] { CommonButton.NewConfirmConfig() };

                    UINs.CommonMessageBox.NewBox(message,
                        tips2, "I_Common_icon_paynow",
                        _buttonArr);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Module<SchoolNs.SchoolModule>.Instance.AddMoney(-repaymentValue, SchoolNs.MoneyUseType.LoanRepayment);
            OnChanged?.Invoke();
            Module<LoansModule>.Instance.NotifyRepayment(this);
        }

        public void PayALL()
        {
            // The remainder is captured before Reset, which zeroes RepaymentAmount and would make
            // RemainingRepaymentAmount equal the full total.
            var remainingRepaymentAmount = RemainingRepaymentAmount;
            Reset();

            try
            {
                var _message = Framework.I18nMgr.GetText("贷款已偿还结束");
                var tips = Framework.I18nMgr.GetText("资金是否有用在刀刃上？");
                var _buttonArr = new[] { CommonButton.NewConfirmConfig() };
                UINs.CommonMessageBox.NewBox(_message,
                    tips, "I_Common_icon_paynow",
                    _buttonArr);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            Module<SchoolNs.SchoolModule>.Instance.AddMoney(-remainingRepaymentAmount, SchoolNs.MoneyUseType.LoanRepayment);
            OnChanged?.Invoke();
            Module<LoansModule>.Instance.NotifyPayALL(this);
        }
    }
}
