using System.Collections.Generic;

namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// Makes the localization of each supported language; sub factories add or replace
    /// languages.
    /// </summary>
    public interface ILocalizationFactory
    {
        IEnumerable<ILanguageInfo> SupportedLanguageInfos { get; }

        /// <summary>
        /// The localization of language, or null when it is not supported.
        /// </summary>
        ILocalization CreateProduct(Language language);

        void RegisterSubFactory(ISubLocalizationFactory subFactory);

        void UnregisterSubFactory(ISubLocalizationFactory subFactory);
    }
}
