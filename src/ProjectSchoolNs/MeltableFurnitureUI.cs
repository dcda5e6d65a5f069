/*
 * Shows a melting furniture's remaining fraction, progress over duration, on a slider refreshed
 * every frame, titled by the item's override text or a default localized text.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class MeltableFurnitureUI : FurnitureBehaviourUI
    {
        public TextMeshProUGUI title;
        public SampleSlider slider;

        /// <summary>
        /// The cast throws if the bound behaviour is not a MeltableFurniture.
        /// </summary>
        MeltableFurniture current => (MeltableFurniture)data;

        public override void SetData(FurnitureBehaviour data)
        {
            base.SetData(data);

            slider.value = current.progress / current.duration;

            var overWrite = current.overWriteText.GetText();
            if (!string.IsNullOrEmpty(overWrite))
            {
                title.text = overWrite;
            }
            else
            {
                title.text = FrameworkNs.Framework.I18nMgr.GetText("冰块/雪人融化中");
            }
        }

        void Update()
        {
            slider.value = current.progress / current.duration;
        }
    }
}
