/*
 * Fills one name-icon-value row in a single SetData call. It hides the icon or the value when
 * missing and recolours only when a colour is given.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 图标加文字的一行：名称（I18n）、可选图标、数值文字（着色）和背景
    /// </summary>
    public class ValueElementCell : MonoBehaviour
    {
        public Image bg;
        public Image icon;
        public TMP_Text nameText;
        public TMP_Text valueText;

        /// <summary>
        /// icon 为 null 时隐藏图标，value 为空时隐藏数值；颜色为 default 时保留原色
        /// </summary>
        public void SetData(I18nText name, Sprite sprite, string value, Color valueColor, Color bgColor)
        {
            if (nameText)
            {
                nameText.text = name.GetText();
            }

            if (icon)
            {
                icon.sprite = sprite;
                icon.gameObject.SetActive(sprite != null);
            }

            if (valueText)
            {
                valueText.gameObject.SetActive(!string.IsNullOrEmpty(value));
                valueText.text = value;
                // default is transparent black (0,0,0,0), so that exact colour is never applied
                // and the previous colour stays.
                if (valueColor != default)
                {
                    valueText.color = valueColor;
                }
            }

            if (bg && bgColor != default)
            {
                bg.color = bgColor;
            }
        }
    }
}
