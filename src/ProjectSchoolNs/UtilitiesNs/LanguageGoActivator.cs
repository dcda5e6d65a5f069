/*
 * Turns GameObjects on and off according to the current localization language, on enable and,
 * unless ActiveOnce is set, on each language change. The Before set is applied first, then every
 * matching LanguageItem, and then the Default set only if no item matched. Within each set the
 * Active list runs before the Deactive list, so an object listed in both ends up inactive.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using System;
    using UnityEngine;
    using FrameworkNs;
    using FrameworkNs.LocalizationNs;

    public class LanguageGoActivator : MonoBehaviour
    {
        public bool ActiveOnce;

        public Item Before;
        public LanguageItem[] Items;
        public Item Default;

        private void OnEnable()
        {
            if (!ActiveOnce)
            {
                Framework.I18nMgr.OnLanguageChanged += RefreshState;
            }

            // Applies the current language at once; the argument is never read.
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
        /// Any exception is logged and the remaining steps of this call are skipped, leaving
        /// objects in a partly applied state.
        /// </summary>
        private void RefreshState(Language a)
        {
            try
            {
                if (Before.Active != null)
                {
                    foreach (var i in Before.Active)
                    {
                        // The Unity bool check skips null and destroyed objects.
                        if (i)
                        {
                            i.SetActive(true);
                        }
                    }
                }
                if (Before.Deactive != null)
                {
                    foreach (var i in Before.Deactive)
                    {
                        if (i)
                        {
                            i.SetActive(false);
                        }
                    }
                }

                var find = false;

                if (Items != null && Items.Length > 0)
                {
                    // Uses the manager's current language converted with ToDefineLanguage, not the
                    // event argument.
                    var currentLanguage = Framework.I18nMgr.CurrentLanguage.ToDefineLanguage();

                    // Every matching item is applied, in array order, so later items can override
                    // earlier ones on shared objects.
                    for (int i = 0; i < Items.Length; i++)
                    {
                        var item = Items[i];
                        if (item.DefineLanguage == currentLanguage)
                        {
                            find = true;
                            if (item.Active != null)
                            {
                                foreach (var x in item.Active)
                                {
                                    if (x)
                                    {
                                        x.SetActive(true);
                                    }
                                }
                            }
                            if (item.Deactive != null)
                            {
                                foreach (var x in item.Deactive)
                                {
                                    if (x)
                                    {
                                        x.SetActive(false);
                                    }
                                }
                            }
                        }
                    }
                }

                // Default is used only when no item matched, which includes a null or empty Items
                // array.
                if (find)
                {
                    return;
                }

                if (Default.Active != null)
                {
                    foreach (var i in Default.Active)
                    {
                        if (i)
                        {
                            i.SetActive(true);
                        }
                    }
                }
                if (Default.Deactive != null)
                {
                    foreach (var i in Default.Deactive)
                    {
                        if (i)
                        {
                            i.SetActive(false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// A pair of object lists: those switched on, then those switched off.
        /// </summary>
        [Serializable]
        public struct Item
        {
            public GameObject[] Active;
            public GameObject[] Deactive;
        }

        /// <summary>
        /// Same as Item, but applied only when DefineLanguage equals the current language.
        /// </summary>
        [Serializable]
        public struct LanguageItem
        {
            public DefineLanguage DefineLanguage;
            public GameObject[] Active;
            public GameObject[] Deactive;
        }
    }
}
