/*
 * Shows one investment option for a student source and lets the player pay for it. SetData binds
 * the source and item, fills the display and subscribes to the source's stake changes and the
 * item's donate event. RefreshResult recomputes the cost, the projected stake result, the cost
 * display, the tips and the upgrade preview. Update calls it every frame and enables the button
 * only while the cost is non-empty and the school module can pay it. A click hands the donation to
 * the item, and the item's onDonate callback plays the effect and refreshes; OnDisable and
 * OnDestroy remove the subscriptions.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    //某类投资机构的投资块
    public class StudentSourceDevelopBlock : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public Image post;
        public TextMeshProUGUI currencyCount;
        public TextMeshProUGUI resultText;
        public Button investButton;
        public UnityExtensions.Tween.TweenPlayer applyfx;
        public SchoolCurrencyGroupUI costGroup;
        private StudentSourceInstance studentSource;
        private StudentSourceInvestItem item;
        private SchoolNs.CurrencyPacket amount;
        public GameObject Recommend;
        public TipsBlock tips;

        public GameObject upgradeRoot;
        public SimpleContentUI left;
        public SimpleContentUI right;


        private void Awake()
        {
            // The lambda reads item at click time, so it uses whatever SetData last assigned.
            investButton.onClick.AddListener(() => { OnBeginDonate(); });
        }

        private void OnDestroy()
        {
            // item stays null when SetData never ran, so there is nothing to unsubscribe.
            if (item != null)
                item.onDonate -= OnAfterDonate;
        }

        void OnBeginDonate()
        {
            // The item carries out the donation; this block only learns of completion through
            // onDonate.
            item.OnBeginDonate(studentSource);
        }

        private void OnAfterDonate()
        {
            // Starts the apply effect forward before the displayed values are refreshed.
            applyfx.SetForwardDirectionAndEnabled();
            RefreshResult();
        }

        private void OnDisable()
        {
            if (studentSource != null)
                studentSource.onStakeChange -= RefreshResult;
        }

        void Update()
        {
            // Until SetData assigns a source, nothing is refreshed and the button keeps its state.
            if (studentSource == null)
                return;
            // Refreshing every frame keeps cost and result current even for changes that raise no
            // event.
            RefreshResult();
            // An empty cost means there is nothing left to pay, so the button is disabled in that
            // case as well as when the school cannot afford it.
            investButton.interactable =
                !amount.IsEmpty() && Module<SchoolNs.SchoolModule>.Instance.CanConsume(amount);
        }

        public void SetData(StudentSourceInstance studentSource, StudentSourceInvestItem item, bool recommond)
        {
            this.studentSource = studentSource;
            this.item = item;
            title.text = item.nameI18n.GetText();
            this.post.sprite = item.post;
            amount = this.item.GetCost(studentSource);
            RefreshResult();


            // Removing before adding keeps a repeated SetData with the same source from
            // subscribing twice.
            studentSource.onStakeChange -= RefreshResult;
            studentSource.onStakeChange += RefreshResult;
            Recommend.SetActive(recommond);
            item.onDonate += OnAfterDonate;
        }

        void RefreshResult()
        {
            title.text = item.nameI18n.GetText();
            this.post.sprite = item.post;
            amount = item.GetCost(studentSource);
            // Fake sources show a result supplied by the source rather than the stake this cost
            // would add.
            if (studentSource.isFake)
            {
                this.resultText.text = studentSource.GetFakeInvestResult().SignedPercent();
            }
            else
            {
                this.resultText.text = studentSource.GetDeltaStake(amount).SignedPercent();
            }

            costGroup.SetData(amount);

            // The tip content is built only when requested, from the current item and source.
            tips.getTipsObject = () => { return item.OnGetTips(studentSource); };

            currencyCount.text = FrameworkNs.Framework.I18nMgr.GetText("投资建设");
            // The cost group is shown by default and hidden, with a different label, when the cost
            // is empty.
            costGroup.gameObject.SetActive(true);
            if (amount.IsEmpty())
            {
                costGroup.gameObject.SetActive(false);
                currencyCount.text = FrameworkNs.Framework.I18nMgr.GetText("已满");
            }

            // Once the player's weekly stake gain is above 0.195, the tip text is replaced.
            if (studentSource.playerWeeklyDeltaStake > 0.195f)
                tips.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("本周投资已满", "本周已满");

            // The current and next states are shown side by side only when the item reports that
            // donating is possible.
            var info = item.GetDontateInfo(studentSource);
            if (info.CanDonate)
            {
                upgradeRoot.SetActive(true);
                left.SetData(info.CurrentDisplay, info.CurrentIcon);
                right.SetData(info.NextDisplay, info.NextIcon);
            }
            else
            {
                upgradeRoot.SetActive(false);
            }
        }
    }
}
