namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// What a language selector shows of a supported language.
    /// </summary>
    public interface ILanguageInfo
    {
        Language Language { get; }

        string ShortName { get; }

        string EnglishName { get; }

        string NativeName { get; }

        string DisplayName { get; }

        /// <summary>
        /// How much of the game is translated, 0 to 1.
        /// </summary>
        float Progress { get; }
    }
}
