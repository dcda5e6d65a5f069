/*
 * Exposes the current language, an event raised when it changes, and registration of languages
 * supplied by mods, each an M_ILocalization that answers text lookups by key. GetText resolves a
 * key in the current language, while TryGetText reports whether one language has the key.
 */
using System;
using ModFrameworkNs.Publish;

namespace ProjectSchoolModNs.Publish
{
    /// <summary>
    /// 本地化：当前语言、语言变化通知、登记模组提供的语言
    /// </summary>
    public interface M_ILocalizationContext
    {
        ModLanguageType LanguageType { get; }

        event Action OnLanguageChanged;

        void RegisterLocalization(M_ILocalization localization);

        void UnregisterLocalization(M_ILocalization localization);

        string GetText(string key);

        IModAssetDict LocalizationModAssets { get; }
    }

    /// <summary>
    /// 模组提供的一种语言的文本
    /// </summary>
    public interface M_ILocalization
    {
        string ShortName { get; }
        string EnglishName { get; }
        string NativeName { get; }
        string DisplayName { get; }

        /// <summary>
        /// 翻译完成度 0~1
        /// </summary>
        float Progress { get; }

        bool TryGetText(string key, out string text);
    }
}
