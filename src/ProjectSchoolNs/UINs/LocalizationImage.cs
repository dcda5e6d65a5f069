/*
 * Swaps an Image's sprite to match the current UI language, and picks it again whenever the
 * language changes while the object is enabled. Awake caches the Image. OnEnable subscribes to the
 * framework's language-changed event and applies the current language at once, and OnDisable
 * unsubscribes, so a disabled object stops reacting. The elements are scanned in order: the first
 * element listing the language wins; failing that, the last element marked Default is used;
 * failing both, the sprite already on the Image stays.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class LocalizationImage : MonoBehaviour
    {
        /// <summary>
        /// One candidate sprite and the languages it serves; Default marks it as the fallback when
        /// no element lists the language.
        /// </summary>
        [System.Serializable]
        public class ImageElement
        {
            public bool Default;
            public Sprite Image;
            public DefineLanguage[] Languages;
        }
        private Image image;
        public ImageElement[] imageElements;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        private void OnEnable()
        {
            Framework.I18nMgr.OnLanguageChanged += OnLanguageChanged;
            OnLanguageChanged(Framework.I18nMgr.CurrentLanguage);
        }

        private void OnLanguageChanged(Language language)
        {
            var defineLanguage = LanguageUtility.ToDefineLanguage(language);
            // Without an Image component or any elements, the sprite is left untouched.
            if (image && imageElements != null && imageElements.Length > 0)
            {
                // Starts from the current sprite, so it stays when nothing matches and no element
                // is Default.
                Sprite defaultIcon = image.sprite;
                bool haveFind = false;
                for (int i = 0; i < imageElements.Length; i++)
                {
                    if (imageElements[i].Default)
                    {
                        defaultIcon = imageElements[i].Image;
                    }
                    if (imageElements[i].Languages != null && imageElements[i].Languages.Length > 0)
                    {
                        for (int ii = 0; ii < imageElements[i].Languages.Length; ii++)
                        {
                            if (imageElements[i].Languages[ii] == defineLanguage)
                            {
                                defaultIcon = imageElements[i].Image;
                                haveFind = true;
                                break;
                            }
                        }
                        // The inner break only leaves the language loop; this one ends the outer
                        // scan, so a later Default element cannot overwrite a match.
                        if (haveFind)
                        {
                            break;
                        }
                    }
                }
                image.sprite = defaultIcon;
            }
        }

        private void OnDisable()
        {
            Framework.I18nMgr.OnLanguageChanged -= OnLanguageChanged;
        }

    }
}
