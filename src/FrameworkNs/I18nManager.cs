/*
 * Init must run before texts are read: it picks the factory and the language, and until
 * SetLanguage has made a localization every lookup falls back. SetLanguage runs the refresh
 * actions of the text arrays and dicts handed out, then raises OnLanguageChanged. GetText and
 * GetFormartText read through the current localization and then through one shared post-process
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using FrameworkNs.LocalizationNs;
using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// The game's texts in the current language. A text is looked up by key in the localization
    /// that the localization factory makes for the language; a key with no text gives the
    /// fallback, or the key itself. Every text then passes the registered post-processes.
    /// </summary>
    public class I18nManager
    {
        /// <summary>
        /// Kept sorted by ascending Priority after each register, which is the order PostProcess
        /// applies them in.
        /// </summary>
        private readonly List<ITextPostProcess> textPostProcesses = new List<ITextPostProcess>();
        /// <summary>
        /// One buffer reused by every PostProcess call and cleared before each text.
        /// </summary>
        private readonly StringBuilder stringBuilder = new StringBuilder();
        /// <summary>
        /// Null before the first SetLanguage or when there is no factory; GetText then returns the
        /// fallback or the key.
        /// </summary>
        private ILocalization localization;
        /// <summary>
        /// Refresh actions of every text array and dict handed out, run on each language change.
        /// </summary>
        private readonly List<Action> textRefreshes = new List<Action>();

        public ILocalizationFactory LocalizationFactory { get; private set; }

        public Language CurrentLanguage { get; private set; }

        public event Action<Language> OnLanguageChanged;

        public IEnumerable<ILanguageInfo> SupportedLanguageInfos =>
            LocalizationFactory?.SupportedLanguageInfos ?? Enumerable.Empty<ILanguageInfo>();

        /// <summary>
        /// Takes the localization factory from the service container (a default one when none is
        /// registered) and sets the language, or the nearest supported one.
        /// </summary>
        public void Init(Language language)
        {
            // A registered ILocalizationFactory wins; otherwise the built-in LocalizationFactory
            // is used.
            LocalizationFactory = Framework.ServiceContainer.TryResolve<ILocalizationFactory>(out var factory)
                ? factory
                : new LocalizationFactory();
            if (!IsSupportedLanguage(language))
            {
                // At Init CurrentLanguage is still the default with an empty name, so
                // GetAvailableLanguage gives the first supported language. E.g. asking for "de-AT"
                // with only "de" and "en" supported gives "de" through the parent-culture search.
                language = TryGetSupportedSystemLanguage(language, out var supported) ? supported : GetAvailableLanguage();
            }
            SetLanguage(language);
        }

        public bool IsSupportedLanguage(Language language)
        {
            // An empty or null name is never supported, even if a supported info carries such a
            // name.
            return !string.IsNullOrEmpty(language.Name) && SupportedLanguageInfos.Any(i => i.Language == language);
        }

        /// <summary>
        /// A supported language for the system's UI culture.
        /// </summary>
        public bool TryGetSupportedSystemLanguage(out Language language)
        {
            return TryGetSupportedSystemLanguage(new Language(CultureInfo.CurrentUICulture.Name), out language);
        }

        /// <summary>
        /// The supported language nearest to the given one: the same, then one of its parent
        /// cultures, then one sharing its parent culture.
        /// </summary>
        public bool TryGetSupportedSystemLanguage(Language language, out Language supportedLanguage)
        {
            supportedLanguage = default;
            if (string.IsNullOrEmpty(language.Name))
            {
                return false;
            }
            // Copied to a list because it is walked up to three times.
            var infos = SupportedLanguageInfos.ToList();
            foreach (var info in infos)
            {
                if (info.Language == language)
                {
                    supportedLanguage = info.Language;
                    return true;
                }
            }
            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(language.Name);
            }
            catch (CultureNotFoundException)
            {
                // A name that .NET does not know as a culture can only match exactly, which the
                // loop above has already tried.
                return false;
            }
            // Climbs the parent chain up to the invariant culture, whose name is empty; e.g.
            // "en-GB" tries "en".
            for (var parent = culture.Parent; !string.IsNullOrEmpty(parent.Name); parent = parent.Parent)
            {
                foreach (var info in infos)
                {
                    if (string.Equals(info.Language.Name, parent.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        supportedLanguage = info.Language;
                        return true;
                    }
                }
            }
            foreach (var info in infos)
            {
                CultureInfo infoCulture;
                try
                {
                    infoCulture = CultureInfo.GetCultureInfo(info.Language.Name);
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                // Sibling match: "en-GB" and a supported "en-US" share the parent "en". The
                // empty-parent check stops neutral cultures such as "fr" and "de", whose parent is
                // the invariant culture, from matching each other.
                if (infoCulture.Parent.Name == culture.Parent.Name && !string.IsNullOrEmpty(culture.Parent.Name))
                {
                    supportedLanguage = info.Language;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The current language when supported, else the first supported one.
        /// </summary>
        public Language GetAvailableLanguage()
        {
            if (IsSupportedLanguage(CurrentLanguage))
            {
                return CurrentLanguage;
            }
            var first = SupportedLanguageInfos.FirstOrDefault();
            // With no supported languages at all, the current language is kept.
            return first != null ? first.Language : CurrentLanguage;
        }

        public void SetLanguage(Language language)
        {
            // Counts as changed also when no localization exists yet, so the first call refreshes
            // texts even for the same language; the localization is made again on every call.
            var changed = CurrentLanguage != language || localization == null;
            CurrentLanguage = language;
            localization = LocalizationFactory?.CreateProduct(language);
            if (changed)
            {
                // Refreshes run before the event, so event handlers already see texts in the new
                // language.
                foreach (var refresh in textRefreshes)
                {
                    refresh();
                }
                OnLanguageChanged?.Invoke(language);
            }
        }

        /// <summary>
        /// Texts from the factory, built again in the new language after each language change.
        /// </summary>
        public II18nTextArray TakeTextArray(Func<string[]> factory)
        {
            var textArray = new I18nTextArray(factory);
            // Each array taken adds one Refresh to the list that runs on every later language
            // change.
            textRefreshes.Add(textArray.Refresh);
            return textArray;
        }

        public II18nTextDict<TKey> TakeTextDict<TKey>(Func<Dictionary<TKey, string>> factory)
        {
            var textDict = new I18nTextDict<TKey>(factory);
            textRefreshes.Add(textDict.Refresh);
            return textDict;
        }

        public void RegisterTextPostProcess(ITextPostProcess textPostProcess)
        {
            if (textPostProcess == null || textPostProcesses.Contains(textPostProcess))
            {
                return;
            }
            textPostProcesses.Add(textPostProcess);
            // Sorted again after each add; List.Sort is not stable, so processes of equal Priority
            // have no fixed order.
            textPostProcesses.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        }

        public string GetText(string key)
        {
            return GetText(key, null);
        }

        public string GetText(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key))
            {
                return fallback ?? string.Empty;
            }
            string value = fallback;
            // value starts as the fallback and is passed by ref; a failed lookup or a null result
            // gives the fallback, then the key. E.g. "ui.ok" with no text and no fallback returns
            // "ui.ok".
            if (localization == null || !localization.TryGetText(key, ref value) || value == null)
            {
                value = fallback ?? key;
            }
            // Fallbacks and keys pass through the post-processes too.
            return PostProcess(value);
        }

        public string GetFormartText(string key, string fallback, params object[] args)
        {
            var format = GetText(key, fallback);
            if (args == null || args.Length == 0)
            {
                // Without args the text is returned unformatted, so any braces in it are left as
                // they are.
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException e)
            {
                Debug.LogWarning($"Bad format text {key}: {e.Message}");
                // A text whose placeholders do not fit the args is logged and returned unformatted
                // instead of throwing.
                return format;
            }
        }

        private string PostProcess(string value)
        {
            if (textPostProcesses.Count == 0)
            {
                return value;
            }
            stringBuilder.Clear();
            stringBuilder.Append(value);
            foreach (var textPostProcess in textPostProcesses)
            {
                textPostProcess.Process(stringBuilder);
            }
            return stringBuilder.ToString();
        }
    }
}
