/*
 * Option button for the dispatch minigame. SetData fills a tips panel from the option's condition,
 * HP change and money. Hovering writes the caller-set promptText into the panel and plays its
 * tween, and leaving the button hides the panel.
 */
using FrameworkNs;
using FrameworkNs.MiniGameNs.Dispatch;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.DispatchNs
{
    class DispatchOptionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        OptionDataV2 data;
        public Button button;
        public DispatchOptionTips tips;

        [System.NonSerialized]
        public DispatchEventMessageBox messageBox;
        [System.NonSerialized]
        public string promptText;

        void Awake()
        {
            // The tips stay hidden until the first hover.
            tips.gameObject.SetActive(false);
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            tips.succeedChanceText.text = promptText;

            // If data is null, the lifted comparisons give null != 0, which is true, so the tween
            // still plays.
            if (!string.IsNullOrWhiteSpace(promptText) || data?.deltaHP != 0 || data?.money != 0)
            {
                TweenUtil.PlayForwardFromStart(tips.tween);
            }
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            tips.gameObject.SetActive(false);
        }

        public void SetData(OptionDataV2 data)
        {
            this.data = data;
            if (data == null)
            {
                // With null data, the tips keep whatever text they showed before.
                return;
            }

            // Explicit condition text wins. Otherwise a succeed chance of 0 shows the plain choose
            // text, and any other chance shows the try-your-luck text.
            if (data.conditionText != null)
            {
                this.tips.conditionText.text = data.conditionText;
            }
            else if (data.succeedChance == 0)
            {
                this.tips.conditionText.text = Framework.I18nMgr.GetText("选择", "选择");
            }
            else
            {
                this.tips.conditionText.text = Framework.I18nMgr.GetText("key碰碰运气", "碰碰运气");
            }

            tips.hpText.text = Framework.I18nMgr.GetFormartText("key精力增减2", "精力{0}", TextUtil.AddOrMinus(data.deltaHP));
            // The HP and money rows are hidden when their change is zero.
            tips.hpRoot.SetActive(data.deltaHP != 0);

            tips.moneyText.text = TextUtil.AddOrMinusWithColor(data.money);
            tips.moneyRoot.SetActive(data.money != 0);
        }
    }
}
