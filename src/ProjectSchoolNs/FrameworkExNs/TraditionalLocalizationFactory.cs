/*
 * Supplies a traditional Chinese localization built from the simplified Chinese one: Info
 * describes the variant chosen by Type, and CreateProduct returns a single cached
 * TraditionalLocalization. That localization fetches simplified text, hides dynamic-property
 * matches that contain Chinese behind numbered placeholders, and converts the rest with OpenCC for
 * the variant. It then restores the hidden segments and caches the result per key. The placeholder
 * map and pool are per-instance state, shared between PreTranslation and PostTranslation within a
 * single TryGetText call.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using FrameworkNs.LocalizationNs;
using FrameworkNs.PoolNs;
using FrameworkNs;
using Zennerix.Common;
using OpenCC.NET;
using ToolGood.Words;

namespace ProjectSchoolNs.FrameworkExNs
{
    public class TraditionalLocalizationFactory : ISubLocalizationFactory
    {
        private OpenChineseConverter openChineseConverter;

        /// <summary>
        /// Selects the variant: 0 is general traditional, 1 is Hong Kong and 2 is Taiwan, and
        /// conversion leaves text unchanged for other values. It is read only when Info and the
        /// localization are first created, so later changes don't reach them.
        /// </summary>
        public int Type = 0;
        private InternalLanguageInfo internalLanguageInfo;
        public ILanguageInfo Info
        {
            get
            {
                if (internalLanguageInfo == null)
                {
                    internalLanguageInfo = new InternalLanguageInfo(this.Type);
                }

                return internalLanguageInfo;
            }
        }

        private class InternalLanguageInfo : ILanguageInfo
        {
            public Language Language { get; }

            public string ShortName { get; }

            public string EnglishName { get; }

            public string NativeName { get; }

            public string DisplayName { get; }

            public float Progress { get; }

            public InternalLanguageInfo(int type)
            {
                switch (type)
                {
                    case 0:
                        {
                            Language = new Language("zh-Hant");
                            break;
                        }
                    case 1:
                        {
                            Language = new Language("zh-HK");
                            break;
                        }
                    case 2:
                        {
                            Language = new Language("zh-TW");
                            break;
                        }
                    default:
                        {
                            Language = Language;
                            break;
                        }
                }

                // The short, English and native names come from .NET culture data for the chosen
                // language name, while DisplayName is set per variant below.
                var cultureInfo = CultureInfo.GetCultureInfo(Language.Name);
                this.ShortName = cultureInfo.Name;
                this.EnglishName = cultureInfo.EnglishName;
                this.NativeName = cultureInfo.NativeName;

                switch (type)
                {
                    case 0:
                        {
                            this.DisplayName = "繁體中文";
                            break;
                        }
                    case 1:
                        {
                            this.DisplayName = "繁體中文（中國香港）";
                            break;
                        }
                    case 2:
                        {
                            this.DisplayName = "繁體中文（中國台灣）";
                            break;
                        }
                    default:
                        {
                            this.DisplayName = "";
                            break;
                        }
                }



                this.Progress = 1.0f;
            }
        }



        private TraditionalLocalization localization;
        public ILocalization CreateProduct()
        {
            if (localization == null)
            {
                // The converter is created only once and then reused.
                if (openChineseConverter == null)
                {
                    openChineseConverter = new OpenChineseConverter("opencc-dictionary");
                }
                
                localization = new TraditionalLocalization(this.Type, openChineseConverter);
            }

            return localization;
        }

        private class TraditionalLocalization : ILocalization
        {
            private OpenChineseConverter chineseConverter;

            /// <summary>
            /// Matches the {{N}} placeholders made by GetNewFlags non-greedily, so adjacent
            /// placeholders match separately.
            /// </summary>
            private Regex matchRegex = new Regex(@"\{\{(.*?)\}\}");
            private int type;
            private ILocalization sc;
            /// <summary>
            /// A per-key cache of converted text: once a key has been converted, later calls return
            /// it without touching sc or the converter.
            /// </summary>
            private System.Collections.Generic.Dictionary<string, string> textMap = new System.Collections.Generic.Dictionary<string, string>();
            private ulong flagNumber;
            private ObjectPool<string> flagPool;

            public TraditionalLocalization(int type, OpenChineseConverter chineseConverter)
            {
                this.type = type;
                this.chineseConverter = chineseConverter;
                Language simplifiedChinese = default;
                // If simplified Chinese isn't supported, sc stays null, and TryGetText returns
                // false for every key, because textMap is filled only after a successful sc
                // lookup.
                if (LanguageUtility.TryGetSupportedSystemLanguage(Framework.I18nMgr, DefineLanguage.SC, ref simplifiedChinese))
                {
                    this.sc = Framework.I18nMgr.LocalizationFactory.CreateProduct(simplifiedChinese);
                }


                // The evaluators are stored as delegates once, so each Replace call reuses them.
                this.flagPool = new ObjectPool<string>(GetNewFlags);
                this.rep2Flag = Rep2Flag;
                this.rep2Text = Rep2Text;
            }

            private System.Collections.Generic.Dictionary<string, string> flagMap = new System.Collections.Generic.Dictionary<string, string>();
            private System.Text.RegularExpressions.MatchEvaluator rep2Flag;
            private System.Text.RegularExpressions.MatchEvaluator rep2Text;
            private string GetNewFlags()
            {
                // Doubled braces are literal in string.Format, so flagNumber 0 gives {{0}} and the
                // next call gives {{1}}; the counter only grows, and placeholders come back
                // through the pool in Rep2Text.
                return string.Format("{{{{{0}}}}}", flagNumber++);
            }

            /// <summary>
            /// For an uncached key, sc supplies the simplified text and matches that contain
            /// Chinese become placeholders. The rest is converted for the variant, the placeholders
            /// are restored, and the result is cached under the key. An empty key returns false.
            /// </summary>
            public bool TryGetText(string key,ref string value)
            {
                if (string.IsNullOrEmpty(key))
                {
                    return false;
                }

                if (textMap.TryGetValue(key, out var translated))
                {
                    value = translated;
                    return true;
                }

                if (sc == null)
                {
                    return false;
                }

                if (sc.TryGetText(key,ref value))
                {
                    this.PreTranslation(ref value);
                    value = ToTraditionalChinese(value, type);
                    this.PostTranslation(ref value);
                    textMap[key] = value;
                    return true;
                }

                return false;
            }

            private string ToTraditionalChinese(string value, int i)
            {
                return i switch
                {
                    0 => chineseConverter.ToTraditionalFromSimplified(value),
                    1 => chineseConverter.ToHongKongFromSimplified(value),
                    2 => chineseConverter.ToTaiwanFromSimplifiedWithPhrases(value),
                    _ => value
                };
            }


            private void PreTranslation(ref string value)
            {
                flagMap.Clear();
                // Clearing first drops mappings left over from an earlier call; each match
                // containing Chinese is swapped for a placeholder so the converter leaves it
                // untouched.
                value = GenericParseUtility<DynamicPorperty>.MatchRegex.Replace(value, this.rep2Flag);
            }

            private void PostTranslation(ref string value)
            {
                // Skips the second regex pass when nothing was hidden.
                if (flagMap.Count <= 0)
                {
                    return;
                }

                value = this.matchRegex.Replace(value, this.rep2Text);
            }

            private string Rep2Flag(Match match)
            {
                // Matches with no Chinese characters need no protection from conversion, so they
                // stay in place.
                if (WordsHelper.HasChinese(match.Value) == false)
                {
                    return match.Value;
                }

                var key = this.flagPool.TakeOne();
                flagMap[key] = match.Value;
                return key;
            }
            private string Rep2Text(Match match)
            {
                // Removing the mapping and recycling the placeholder lets the next string reuse
                // it; unmapped {{...}} text, such as literal braces in the source, is returned
                // unchanged.
                if (flagMap.Remove(match.Value, out var value))
                {
                    this.flagPool.Recycle(match.Value);
                    return value;
                }

                return match.Value;
            }
        }
    }
}
