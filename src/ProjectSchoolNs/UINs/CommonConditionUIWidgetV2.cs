/*
 * A condition row like CommonConditionUIWidget, but the progress bar is a SampleSlider whose fill
 * color can also be set. Each overload writes only the parts it takes and skips unassigned
 * references, so values from earlier calls stay in place for everything else.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class CommonConditionUIWidgetV2 : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private SampleSlider slider;
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private Image iconImage;

        public void SetData(bool ison, float progress, string content, Sprite icon)
        {
            if (toggle)
            {
                toggle.isOn = ison;
            }

            if (slider)
            {
                slider.value = progress;
            }

            if (contentText)
            {
                contentText.text = content;
            }

            if (iconImage)
            {
                iconImage.sprite = icon;
            }
        }

        /// <summary>
        /// This form has no icon parameter, so the current sprite is kept.
        /// </summary>
        public void SetData(bool ison, float progress, string content)
        {
            if (toggle)
            {
                toggle.isOn = ison;
            }

            if (slider)
            {
                slider.value = progress;
            }

            if (contentText)
            {
                contentText.text = content;
            }
        }

        /// <summary>
        /// Sets fillColor along with value. The color then persists through later calls to the
        /// other overloads, which never reset it.
        /// </summary>
        public void SetData(bool ison, float progress, string content, Color fillColor)
        {
            if (toggle)
            {
                toggle.isOn = ison;
            }

            if (slider)
            {
                slider.value = progress;
                slider.fillColor = fillColor;
            }

            if (contentText)
            {
                contentText.text = content;
            }
        }
    }
}
