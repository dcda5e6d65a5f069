/*
 * Connects mod localizations to the game's I18n manager. Each registered M_ILocalization is
 * wrapped in a sub-factory that carries language info, and that sub-factory is registered with the
 * framework's localization factory. A dictionary keyed by the mod localization blocks duplicate
 * registration and lets unregistration find the same factory instance. The mod language type is
 * worked out lazily and kept current through the game's language-changed event, which is raised
 * again as OnLanguageChanged.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs.ModNs
{
    public class LocalizationContext : M_ILocalizationContext
    {
        /// <summary>
        /// CreateProduct returns a new Localization wrapper over the same mod localization on each
        /// call, while Info always returns the single LanguageInfo built in the constructor.
        /// </summary>
        private class SubLocalizationFactory : ISubLocalizationFactory
        {
            private M_ILocalization localization;
            private LanguageInfo languageInfo;
            public SubLocalizationFactory(M_ILocalization localization)
            {
                this.localization = localization;
                this.languageInfo = new LanguageInfo(localization);
            }

            public ILocalization CreateProduct()
            {
                return new Localization(localization);
            }

            public ILanguageInfo Info => languageInfo;
        }

        private class LanguageInfo : ILanguageInfo
        {
            private M_ILocalization localization;
            private Language language;
            public LanguageInfo(M_ILocalization localization)
            {
                this.localization = localization;
                // Only the Language is fixed at construction; the name and progress properties
                // read through to the localization each time.
                this.language = new Language(localization.ShortName);
            }
            public Language Language => language;

            public string ShortName => localization.ShortName;

            public string EnglishName => localization.EnglishName;

            public string NativeName => localization.NativeName;

            public string DisplayName => localization.DisplayName;

            public float Progress => localization.Progress;
        }
        private class Localization : ILocalization
        {
            private readonly M_ILocalization localization;
            public Localization(M_ILocalization localization)
            {
                this.localization = localization;
            }
            /// <summary>
            /// Turns an out-style lookup into a ref-style one: on a miss, value is left untouched,
            /// so the caller's default survives.
            /// </summary>
            public bool TryGetText(string key, ref string value)
            {
                if(localization.TryGetText(key, out var text))
                {
                    value = text;
                    return true;
                }
                return false;
            }
        }

        private Dictionary<M_ILocalization, SubLocalizationFactory> localizationFactories = new Dictionary<M_ILocalization, SubLocalizationFactory>();
        /// <summary>
        /// The flag makes Init run once, so the language-changed handler is attached only once.
        /// </summary>
        private bool isInited;
        private ModLanguageType languageType;
        public ModLanguageType LanguageType
        {
            get
            {
                // Init runs only from this getter, so the event subscription, and with it
                // OnLanguageChanged, starts only after LanguageType is first read.
                Init();
                return languageType;
            }
        }

        private void Init()
        {
            if (isInited)
                return;

            isInited = true;

            this.languageType = ModLanguageUtil.ToModLanguageType(Framework.I18nMgr.CurrentLanguage);

            Framework.I18nMgr.OnLanguageChanged += OnGameLanguageChanged;
        }

        private void OnGameLanguageChanged(Language language)
        {
            // Takes the manager's current language rather than the event argument.
            this.languageType = ModLanguageUtil.ToModLanguageType(Framework.I18nMgr.CurrentLanguage);
            OnLanguageChanged?.Invoke();
        }

        public event Action OnLanguageChanged;

        public void RegisterLocalization(M_ILocalization localization)
        {
            // Registering the same localization again does nothing.
            if (localizationFactories.ContainsKey(localization))
                return;

            // The factory is stored before it is handed to the framework, so
            // UnregisterLocalization can later find the same instance.
            var localizationFactory = localizationFactories[localization] = new SubLocalizationFactory(localization);
            Framework.I18nMgr.LocalizationFactory.RegisterSubFactory(localizationFactory);
        }

        public void UnregisterLocalization(M_ILocalization localization)
        {
            // Remove with an out value returns the stored factory; an unknown localization is
            // ignored.
            if (!localizationFactories.Remove(localization, out var localizationFactory))
                return;

            Framework.I18nMgr.LocalizationFactory.UnregisterSubFactory(localizationFactory);
        }
        public string GetText(string key)
        {
            return Framework.I18nMgr.GetText(key);
        }

        public readonly ModAssetDict<LocalizationModAsset> LocalizationModAssets = new();

        /// <summary>
        /// The explicit interface member exposes the same typed dictionary through the untyped
        /// interface.
        /// </summary>
        IModAssetDict M_ILocalizationContext.LocalizationModAssets => LocalizationModAssets;
    }
}
