/*
 * Shows one condition row: a toggle for whether the condition is met, a slider for its progress, a
 * text and an icon. Each part is optional and is skipped when its reference is not assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class CommonConditionUIWidget : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private Slider slider;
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
    }
}
