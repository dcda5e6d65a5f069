/*
 * Runs UnityEvents chosen by the current localization language each time the component is enabled.
 * Unless ActiveOnce is set, it also runs them on every language change.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using UnityEngine;
    using UnityEngine.Events;
    using FrameworkNs;
    using FrameworkNs.LocalizationNs;

    public class LanguageActivator : MonoBehaviour
    {
        public bool ActiveOnce;

        public Item[] Items;
        public UnityEvent DefaultEvent;

        private void OnEnable()
        {
            if (!ActiveOnce)
            {
                // Subscribed only while enabled and unsubscribed in OnDisable. With ActiveOnce,
                // the state is evaluated only on enable.
                Framework.I18nMgr.OnLanguageChanged += RefreshState;
            }

            // Applies the current language at once; the argument is ignored.
            RefreshState(default);
        }

        private void OnDisable()
        {
            if (!ActiveOnce)
            {
                Framework.I18nMgr.OnLanguageChanged -= RefreshState;
            }
        }

        /// <summary>
        /// Reads CurrentLanguage from the manager rather than the event argument.
        /// </summary>
        private void RefreshState(Language language)
        {
            var find = false;

            if (Items != null && Items.Length > 0)
            {
                var currentLanguage = Framework.I18nMgr.CurrentLanguage.ToDefineLanguage();

                // There is no break, so every item that matches the language fires its event.
                for (int i = 0; i < Items.Length; i++)
                {
                    var item = Items[i];
                    if (item.DefineLanguage == currentLanguage)
                    {
                        find = true;
                        item.Event?.Invoke();
                    }
                }
            }

            if (find)
            {
                return;
            }

            // Runs only when no item matched, including when Items is null or empty.
            DefaultEvent?.Invoke();
        }

        [System.Serializable]
        public struct Item
        {
            public DefineLanguage DefineLanguage;
            public UnityEvent Event;
        }
    }
}
