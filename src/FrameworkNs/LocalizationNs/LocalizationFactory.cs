using System.Collections.Generic;
using System.Linq;

namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// The default factory. The game's text keys are its simplified Chinese texts, so that
    /// language is always supported and its localization's table holds only the keys that are not
    /// their own text: every other key is its own text, unless the key comes with its text.
    /// Registered sub factories add languages; one for a language already there replaces it, the
    /// last registered winning.
    /// </summary>
    public class LocalizationFactory : ILocalizationFactory
    {
        private class SourceLanguageInfo : ILanguageInfo
        {
            public Language Language { get; } = new Language("zh-Hans");

            public string ShortName => "zh-Hans";

            public string EnglishName => "Chinese (Simplified)";

            public string NativeName => "简体中文";

            public string DisplayName => "简体中文";

            public float Progress => 1f;
        }

        private class SourceLocalization : ILocalization
        {
            private Dictionary<string, string> texts;

            /// <summary>
            /// The text of a key is its text in the table (Resources/Localization/zh-Hans, for the
            /// keys that are not their own text), else the text given with it, else the key itself.
            /// </summary>
            public bool TryGetText(string key, ref string value)
            {
                texts ??= Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(
                    UnityEngine.Resources.Load<UnityEngine.TextAsset>("Localization/zh-Hans").text);
                if (texts.TryGetValue(key, out var text))
                {
                    value = text;
                }
                value ??= key;
                return true;
            }
        }

        private readonly ILanguageInfo sourceInfo = new SourceLanguageInfo();
        private readonly ILocalization sourceLocalization = new SourceLocalization();
        private readonly List<ISubLocalizationFactory> subFactories = new List<ISubLocalizationFactory>();

        public IEnumerable<ILanguageInfo> SupportedLanguageInfos
        {
            get
            {
                var infos = new List<ILanguageInfo>();
                if (FindSubFactory(sourceInfo.Language) == null)
                {
                    infos.Add(sourceInfo);
                }
                foreach (var subFactory in subFactories)
                {
                    if (FindSubFactory(subFactory.Info.Language) == subFactory)
                    {
                        infos.Add(subFactory.Info);
                    }
                }
                return infos;
            }
        }

        private ISubLocalizationFactory FindSubFactory(Language language)
        {
            return subFactories.LastOrDefault(f => f.Info != null && f.Info.Language == language);
        }

        public ILocalization CreateProduct(Language language)
        {
            var subFactory = FindSubFactory(language);
            if (subFactory != null)
            {
                return subFactory.CreateProduct();
            }
            return language == sourceInfo.Language ? sourceLocalization : null;
        }

        public void RegisterSubFactory(ISubLocalizationFactory subFactory)
        {
            if (subFactory != null && !subFactories.Contains(subFactory))
            {
                subFactories.Add(subFactory);
            }
        }

        public void UnregisterSubFactory(ISubLocalizationFactory subFactory)
        {
            subFactories.Remove(subFactory);
        }
    }
}
