namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// The languages the game knows by name. ENG, SC, TC, CN and Chinese are short names for
    /// English and the two Chinese scripts.
    /// </summary>
    public enum DefineLanguage
    {
        Invalidate,
        English,
        ChineseSimplified,
        ChineseTraditional,
        Japanese,
        Korean,
        Russian,
        Portuguese,
        Italian,
        Turkish,
        French,
        German,
        Spanish,
        Dutch,
        Swedish,
        Ukrainian,
        Hungarian,
        Polish,
        Thai,
        Finnish,
        Danish,
        Norwegian,
        Catalan,
        Lithuanian,
        Vietnamese,
        Arabic,
        Czech,
        Indonesian,
        Romanian,

        ENG = English,
        SC = ChineseSimplified,
        TC = ChineseTraditional,
        CN = ChineseSimplified,
        Chinese = ChineseSimplified,
    }
}
