/*
 * Stores a mod's name and description per language and resolves a display string with fallbacks.
 * Get tries the requested language, then English, then Simplified Chinese, then any non-empty
 * entry, and treats empty strings as missing; e.g. with English empty, Simplified Chinese "X" and
 * French "Y", asking for German returns "X" and asking for French returns "Y".
 */
using System;
using System.Collections.Generic;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组的多语言名字和简介；缺少某语言时依次用英语、简体中文、任意已有的
    /// </summary>
    [Serializable]
    public class ModDescData
    {
        public Dictionary<ModLanguageType, string> Names = new Dictionary<ModLanguageType, string>();
        public Dictionary<ModLanguageType, string> Descs = new Dictionary<ModLanguageType, string>();

        public string GetName(ModLanguageType language) => Get(Names, language);

        public string GetDesc(ModLanguageType language) => Get(Descs, language);

        public void SetName(ModLanguageType language, string name) => Names[language] = name;

        public void SetDesc(ModLanguageType language, string desc) => Descs[language] = desc;

        private static string Get(Dictionary<ModLanguageType, string> texts, ModLanguageType language)
        {
            // A null or empty table returns empty rather than null, so callers can show the result
            // directly.
            if (texts == null || texts.Count == 0)
            {
                return string.Empty;
            }

            if (texts.TryGetValue(language, out var text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (texts.TryGetValue(ModLanguageType.English, out text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (texts.TryGetValue(ModLanguageType.ChineseSimplified, out text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Which entry comes first here follows dictionary enumeration, not language order.
            foreach (var value in texts.Values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// New dictionaries, so edits to the clone leave this instance unchanged; null tables
        /// become empty ones.
        /// </summary>
        public ModDescData Clone()
        {
            return new ModDescData
            {
                Names = new Dictionary<ModLanguageType, string>(Names ?? new Dictionary<ModLanguageType, string>()),
                Descs = new Dictionary<ModLanguageType, string>(Descs ?? new Dictionary<ModLanguageType, string>()),
            };
        }
    }
}
