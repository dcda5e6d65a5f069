using System;
using FrameworkNs.LocalizationNs;
using TMPro;
using UnityEngine;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// Translates a group of texts: the text each one holds when the group wakes is its key, and
    /// it is replaced by the key's text in the current language when the group is enabled and
    /// whenever the language changes. OnTextReplaced is raised after each replacement, so the
    /// owner can fill in placeholders.
    /// </summary>
    public class LocalizationTextGroup_TMP : MonoBehaviour
    {
        [SerializeField] private TMP_Text[] texts = Array.Empty<TMP_Text>();

        private string[] keys;

        public event Action OnTextReplaced;

        private void Awake()
        {
            keys = new string[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                keys[i] = texts[i] ? texts[i].text : null;
            }
        }

        private void OnEnable()
        {
            Framework.I18nMgr.OnLanguageChanged += OnLanguageChanged;
            ReplaceTexts();
        }

        private void OnDisable()
        {
            Framework.I18nMgr.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnLanguageChanged(Language language)
        {
            ReplaceTexts();
        }

        private void ReplaceTexts()
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i] && !string.IsNullOrEmpty(keys[i]))
                {
                    texts[i].text = Framework.I18nMgr.GetText(keys[i]);
                }
            }
            OnTextReplaced?.Invoke();
        }
    }
}
