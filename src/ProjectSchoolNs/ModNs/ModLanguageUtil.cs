/*
 * Extension method that maps a framework Language to a ModLanguageType by first converting it to a
 * DefineLanguage.
 */
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public static class ModLanguageUtil
    {
        public static ModLanguageType ToModLanguageType(this Language langue)
        {
            // Each listed DefineLanguage maps to the ModLanguageType of the same name, for example
            // Korean to Korean. Invalidate and any value without a case here fall back to English.
            // A language added to DefineLanguage therefore reads as English for mods until it gets
            // a case of its own.
            switch (LanguageUtility.ToDefineLanguage(langue))
            {
                // An invalid language resolves to English, the same as the default branch.
                case DefineLanguage.Invalidate:
                    return ModLanguageType.English;
                case DefineLanguage.English:
                    return ModLanguageType.English;
                case DefineLanguage.ChineseSimplified:
                    return ModLanguageType.ChineseSimplified;
                case DefineLanguage.ChineseTraditional:
                    return ModLanguageType.ChineseTraditional;
                case DefineLanguage.Russian:
                    return ModLanguageType.Russian;
                case DefineLanguage.Portuguese:
                    return ModLanguageType.Portuguese;
                case DefineLanguage.Korean:
                    return ModLanguageType.Korean;
                case DefineLanguage.Italian:
                    return ModLanguageType.Italian;
                case DefineLanguage.Turkish:
                    return ModLanguageType.Turkish;
                case DefineLanguage.French:
                    return ModLanguageType.French;
                case DefineLanguage.German:
                    return ModLanguageType.German;
                case DefineLanguage.Spanish:
                    return ModLanguageType.Spanish;
                case DefineLanguage.Dutch:
                    return ModLanguageType.Dutch;
                case DefineLanguage.Swedish:
                    return ModLanguageType.Swedish;
                case DefineLanguage.Ukrainian:
                    return ModLanguageType.Ukrainian;
                case DefineLanguage.Japanese:
                    return ModLanguageType.Japanese;
                case DefineLanguage.Hungarian:
                    return ModLanguageType.Hungarian;
                case DefineLanguage.Polish:
                    return ModLanguageType.Polish;
                case DefineLanguage.Thai:
                    return ModLanguageType.Thai;
                case DefineLanguage.Finnish:
                    return ModLanguageType.Finnish;
                case DefineLanguage.Danish:
                    return ModLanguageType.Danish;
                case DefineLanguage.Norwegian:
                    return ModLanguageType.Norwegian;
                case DefineLanguage.Catalan:
                    return ModLanguageType.Catalan;
                case DefineLanguage.Lithuanian:
                    return ModLanguageType.Lithuanian;
                case DefineLanguage.Vietnamese:
                    return ModLanguageType.Vietnamese;
                case DefineLanguage.Arabic:
                    return ModLanguageType.Arabic;
                case DefineLanguage.Czech:
                    return ModLanguageType.Czech;
                case DefineLanguage.Indonesian:
                    return ModLanguageType.Indonesian;
                case DefineLanguage.Romanian:
                    return ModLanguageType.Romanian;
                // The fallback for unmatched values, so the method never fails on an unknown
                // language.
                default:
                    return ModLanguageType.English;
            }
        }
    }
}
