/*
 * Maps culture names to DefineLanguage values by their leading language code, with Chinese split
 * by script or region, and finds the first language an I18nManager supports for a given
 * DefineLanguage.
 */
using System;
using System.Collections.Generic;

namespace FrameworkNs.LocalizationNs
{
    public static class LanguageUtility
    {
        /// <summary>
        /// Keys compare ignoring case; "no", "nb" and "nn" all give Norwegian. Chinese is handled
        /// separately, so it has no entry here.
        /// </summary>
        private static readonly Dictionary<string, DefineLanguage> byCode = new Dictionary<string, DefineLanguage>(StringComparer.OrdinalIgnoreCase)
        {
            { "en", DefineLanguage.English },
            { "ja", DefineLanguage.Japanese },
            { "ko", DefineLanguage.Korean },
            { "ru", DefineLanguage.Russian },
            { "pt", DefineLanguage.Portuguese },
            { "it", DefineLanguage.Italian },
            { "tr", DefineLanguage.Turkish },
            { "fr", DefineLanguage.French },
            { "de", DefineLanguage.German },
            { "es", DefineLanguage.Spanish },
            { "nl", DefineLanguage.Dutch },
            { "sv", DefineLanguage.Swedish },
            { "uk", DefineLanguage.Ukrainian },
            { "hu", DefineLanguage.Hungarian },
            { "pl", DefineLanguage.Polish },
            { "th", DefineLanguage.Thai },
            { "fi", DefineLanguage.Finnish },
            { "da", DefineLanguage.Danish },
            { "no", DefineLanguage.Norwegian },
            { "nb", DefineLanguage.Norwegian },
            { "nn", DefineLanguage.Norwegian },
            { "ca", DefineLanguage.Catalan },
            { "lt", DefineLanguage.Lithuanian },
            { "vi", DefineLanguage.Vietnamese },
            { "ar", DefineLanguage.Arabic },
            { "cs", DefineLanguage.Czech },
            { "id", DefineLanguage.Indonesian },
            { "ro", DefineLanguage.Romanian },
        };

        /// <summary>
        /// The language a culture name stands for: "zh-Hant", "zh-TW", "zh-HK" and "zh-MO" are
        /// traditional Chinese, other "zh" names simplified; the rest go by their language code.
        /// An unknown or empty name gives Invalidate.
        /// </summary>
        public static DefineLanguage ToDefineLanguage(this Language language)
        {
            string name = language.Name;
            if (string.IsNullOrEmpty(name))
            {
                return DefineLanguage.Invalidate;
            }
            // Both '-' and '_' split, so "zh_TW" and "zh-TW" read alike; parts[0] is always the
            // language code.
            string[] parts = name.Split('-', '_');
            if (string.Equals(parts[0], "zh", StringComparison.OrdinalIgnoreCase))
            {
                // Every part is tested, so "zh-Hant-CN" is traditional, while "zh-CN", "zh-Hans"
                // and a bare "zh" are simplified.
                foreach (var part in parts)
                {
                    switch (part.ToLowerInvariant())
                    {
                        case "hant":
                        case "tw":
                        case "hk":
                        case "mo":
                            return DefineLanguage.ChineseTraditional;
                    }
                }
                return DefineLanguage.ChineseSimplified;
            }
            // Only the language code counts here: "pt-BR" and "pt-PT" both give Portuguese, and an
            // unlisted code gives Invalidate.
            return byCode.TryGetValue(parts[0], out var define) ? define : DefineLanguage.Invalidate;
        }

        /// <summary>
        /// The first supported language of the manager that stands for define; language is left
        /// as it was when there is none.
        /// </summary>
        public static bool TryGetSupportedSystemLanguage(I18nManager i18nManager, DefineLanguage define, ref Language language)
        {
            // Goes in the manager's supported order; e.g. for ChineseTraditional with "zh-Hans",
            // "zh-HK" and "zh-TW" supported, "zh-HK" is chosen. With Invalidate as define, the
            // first supported language whose name maps to nothing matches.
            foreach (var info in i18nManager.SupportedLanguageInfos)
            {
                if (info.Language.ToDefineLanguage() == define)
                {
                    language = info.Language;
                    return true;
                }
            }
            return false;
        }
    }
}
