/*
 * Chooses the game language at start-up from the saved name, the system language, a command-line
 * override and the localization manager's fallback. It then exposes the result as a
 * SettingProperty whose change callback both stores the name in the serialized field and switches
 * the active language through Framework.I18nMgr. Init creates the container before InitLanguage
 * registers the property in it. Reset, Revert and Apply only delegate to that container.
 */
using System;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.SettingNs;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public class LanguageSettings : IGameSettings, ISettingProperty
    {
        #pragma warning disable 0414
        private SettingPropertyContainer spc;

        /// <summary>
        /// Serialized as a name and rebuilt into a Language in InitLanguage.
        /// </summary>
        [SerializeField]
        private string language = "";
        public SettingProperty<Language> Language { get; private set; }

        public void Init(bool isNewSetting)
        {
            if (this.spc != null)
            {
                return;
            }
            
            this.spc = new SettingPropertyContainer();
            
            this.InitLanguage(isNewSetting);
        }

        private void InitLanguage(bool isNewSetting)
        {
            Language prevLanguage = new Language(this.language);
            Language carcuLanguage = default;
            // For a fresh setting, the stored name is passed through
            // TryGetSupportedSystemLanguage, and GetAvailableLanguage is the fallback when that
            // fails.
            if (isNewSetting)
            {
                if (Framework.I18nMgr.TryGetSupportedSystemLanguage(prevLanguage, out carcuLanguage))
                {
                    prevLanguage = carcuLanguage;
                }
                else
                {
                    prevLanguage = Framework.I18nMgr.GetAvailableLanguage();
                }
            }
            
            // A "language=" argument overrides the choice made so far; with several such arguments
            // the last one wins. For example, language=en gives the name en once the prefix is
            // removed.
            foreach (string args in Environment.GetCommandLineArgs())
            {
                if (args.StartsWith("language="))
                {
                    prevLanguage = new Language(args.Replace("language=", ""));
                }
            }

            Language checkLanguage = default;
            // Runs after the override, so a command-line name that the manager does not support is
            // replaced the same way as for a fresh setting.
            if (!Framework.I18nMgr.IsSupportedLanguage(prevLanguage))
            {
                if (Framework.I18nMgr.TryGetSupportedSystemLanguage(prevLanguage, out checkLanguage))
                {
                    prevLanguage = checkLanguage;
                }
                else
                {
                    prevLanguage = Framework.I18nMgr.GetAvailableLanguage();
                }
            }
                
            // The default comes from GetDefaultLanguage through the GetDefaultValue delegate
            // rather than from a fixed value.
            this.spc.AddProperty(this.Language = new SettingProperty<Language>(prevLanguage))
                .AddRawValueChangedCallbackAndInvokeOnce(cur =>
                {
                    this.language = cur.Name;
                    Framework.I18nMgr.SetLanguage(cur);
                })
                .GetDefaultValue = GetDefaultLanguage;
        }

        private Language GetDefaultLanguage()
        {
            Language language;
            // Uses the parameterless overload, which does not start from the saved name.
            if (Framework.I18nMgr.TryGetSupportedSystemLanguage(out language))
            {
                return language;
            }
            
            return Framework.I18nMgr.GetAvailableLanguage();
        }

        public void Reset()
        {
            this.spc.Reset();
        }

        public void Revert()
        {
            this.spc.Revert();
        }

        public void Apply()
        {
            this.spc.Apply();
        }
        #pragma warning restore 0414
    }
}
