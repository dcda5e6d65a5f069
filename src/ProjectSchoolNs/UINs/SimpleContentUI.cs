/*
 * A reusable content slot with optional background, icon, text, tips, red point and button
 * references. The SetData overloads fill whichever of text, icon and background they are given.
 * Each reference is null-checked, so a prefab may leave any of them out.
 */
using ProjectSchoolNs.RedPointNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class SimpleContentUI : MonoBehaviour
    {
        public Image Bg;
        public Image Icon;
        public TMP_Text Text;
        /// <summary>
        /// Reads activeSelf, so it can be true while a parent object is inactive.
        /// </summary>
        public bool Visible
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }
        public TipsBlock tips;
        public RedPointView RedPointView;
        public Button Btn;

        public void SetData(string content)
        {
            if (Text != null) { Text.text = content; }
        }
        public void SetData(Sprite icon)
        {
            if (Icon != null)
            {
                Icon.sprite = icon;
                // A null sprite converts to false, so the icon object is hidden instead of showing
                // an empty image.
                Icon.gameObject.SetActive(icon);
            }
        }
        public void SetData(string content, Sprite icon)
        {
            if (Text != null) { Text.text = content; }
            if (Icon != null)
            {
                Icon.sprite = icon;
                Icon.gameObject.SetActive(icon);
            }
        }
        public void SetData(string content, Sprite icon, Sprite bg)
        {
            if (Text != null) { Text.text = content; }
            if (Icon != null)
            {
                Icon.sprite = icon;
                Icon.gameObject.SetActive(icon);
            }
            if (Bg != null)
            {
                Bg.sprite = bg;
                Bg.gameObject.SetActive(bg);
            }
        }

    }
}
