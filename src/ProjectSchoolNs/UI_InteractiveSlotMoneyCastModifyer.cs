/*
 * Inspector panel that binds a slider to an InteractiveSlotMoneyCastModifyer. The slider range
 * comes from maxMoney, moving the slider calls ChangeMoneyCast, and the label shows the cost
 * followed by ￥.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class UI_InteractiveSlotMoneyCastModifyer : UIInfoWidget<InteractiveSlotMoneyCastModifyer>
    {
        public Slider slider;
        public TextMeshProUGUI title;
        public TextMeshProUGUI moneyCastShower;
        public override void SetData(InteractiveSlotMoneyCastModifyer data)
        {
            if (data == null) return;
            base.SetData(data);
            // Listeners are cleared first and re-added after the value is set, so setting the
            // starting value does not write the cost back.
            slider.onValueChanged.RemoveAllListeners();
            this.slider.maxValue = this.data.maxMoney;
            this.moneyCastShower.text = data.moneyCost.ToString()
+"￥";
            slider.value = data.moneyCost;
            slider.onValueChanged.AddListener(OnValueChanged);
            this.title.text = this.data.titleName.GetText();
        }

        private void OnValueChanged(float value)
        {
            if (data == null) return;
            // The float value is cast to int, so 12.7 becomes 12.
            this.data.ChangeMoneyCast((int)value);
            this.moneyCastShower.text = data.moneyCost.ToString()
+"￥";
        }
    }
}
