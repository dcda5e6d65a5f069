/*
 * Inspector panel for a finished wonder's activity. SetData fills its name, icon and effect text
 * from the wonder's config, and Update shows the cooldown on each frame. The button opens a cost
 * confirmation that calls Wonder.TriggerActivity.
 */
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.WorldNs
{
    public class WonderBar : MonoBehaviour
    {
        public Wonder wonder;
        public Button ActivityButton;
        public Image Activityicon;
        public SampleSlider progress;
        public TipsBlock block;
        public TextMeshProUGUI activityName;
        public TextMeshProUGUI activityDesc;
        public TextMeshProUGUI timer;

        private void Awake()
        {
            // Pressing the button opens the confirmation rather than starting the activity
            // directly.
            ActivityButton.onClick.AddListener(TriggerActivity);
        }

        private void TriggerActivity()
        {
            OnTryTriggerActivity();
        }

        public void SetData(Wonder current)
        {
            wonder = current;

            activityName.text = wonder.config.activityName.GetText();
            Activityicon.sprite = current.organization.GetBigIcon(false);
            activityDesc.text = "";

            // A second-property modifier is described by formatting activityComment with its value
            // and its property text. Any other effect uses its own text, and no effect leaves the
            // text empty.
            if (wonder.config.activityEffect != null)
            {
                if (wonder.config.activityEffect is ModifyCharacterValueEffect opmodifyEffect )
                {
                    if (opmodifyEffect.modifyType == ModifyCharacterValueEffect.ModifyType.ModifySecondProperty)
                    {
                        var restype = TextTable.CategoryTypePerpertyText(opmodifyEffect.secondPropertyType);
                        var value = opmodifyEffect.value.ToString();
                        activityDesc.text = wonder.config.activityComment.GetFormartText(value, restype);
                    }
                    else
                    {
                        activityDesc.text = wonder.config.activityEffect.GetText();
                    }
                }
                else
                {
                    activityDesc.text = wonder.config.activityEffect.GetText();
                }
            }
        }

        private void Update()
        {
            // Fraction of the cooldown that has elapsed; for example, 180 left of 720 gives 0.75.
            progress.value = (wonder.activityCoolDownTime - wonder.activityCoolDownProgress) / wonder.activityCoolDownTime;
            // The button can be pressed only once the cooldown reaches 0; at that point the slider
            // is hidden and the timer shows a ready text.
            ActivityButton.interactable = wonder.activityCoolDownProgress <= 0;

            if (wonder.activityCoolDownProgress <= 0)
            {
                timer.text = Framework.I18nMgr.GetText("已就绪");
                progress.gameObject.SetActive(false);
            }
            else
            {
                // Shows the remaining cooldown as a time text.
                timer.text = TextTable.GetTimeByRealSecond(wonder.activityCoolDownProgress);
                progress.gameObject.SetActive(true);
            }
        }

        public void OnTryTriggerActivity()
        {
            var title = wonder.config.activityName.GetText();
            var msg = Framework.I18nMgr.GetText("确定要消耗以下花费开展奇观活动吗？");

            var btns = new System.Collections.Generic.List<CommonButton.CommonButtonConfig>();

            // The confirm button is added only when the school has the activity cost, so an
            // unaffordable activity offers only cancel.
            if (Module<SchoolModule>.Instance.HasCurrency(wonder.config.wonderActivityCost))
            {
                btns.Add(CommonButton.NewConfirmConfigPositive(() =>
                {
                    wonder.TriggerActivity();
                }));
            }

            btns.Add(CommonButton.NewCancelConfig());

            var box = CommonMessageBox.NewBox(title, msg, "", btns, true, templateKey: "CommonMessageBox_cost");
            // If the box template holds a currency panel, it shows the activity cost.
            var account = box.GetComponentInChildren<SchoolCurrencyGroupUI>();

            if (account)
            {
                account.SetData(wonder.config.wonderActivityCost);
            }
        }
    }
}
