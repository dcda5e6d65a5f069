/*
 * A display element that shows an optional icon, title and body text, and returns itself as both
 * its data object and its panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// 展示元素
    /// </summary>
    public class CommonUIContentBlock : CommonUIElement
    {
        public Image titleIcon;
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI Content;
        /// <summary>
        /// Returns the component itself, so condition checks evaluate the block rather than
        /// separate data.
        /// </summary>
        public override object GetDataObject()
        {
            return this;
        }

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }

        /// <summary>
        /// Each field is set only if its reference is assigned, so a prefab may omit any of them.
        /// </summary>
        public void SetData(Sprite icon,string title, string content)
        {
            if (titleIcon != null)
            {
                titleIcon.sprite = icon;
            }
            if (titleText != null)
            {
                titleText.text = title;
            }
            if (Content != null)
            {
                Content.text = content;
            }
        }
    }
}
