using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// A tab title with a text and an icon.
    /// </summary>
    public class SimpleTabTitle : TabTitle
    {
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private Image iconImage;

        public void SetContent(string content)
        {
            if (contentText)
            {
                contentText.text = content;
            }
        }

        /// <summary>
        /// The icon is hidden when sprite is null.
        /// </summary>
        public void SetContent(string content, Sprite icon)
        {
            SetContent(content);
            if (iconImage)
            {
                iconImage.sprite = icon;
                iconImage.gameObject.SetActive(icon);
            }
        }
    }
}
