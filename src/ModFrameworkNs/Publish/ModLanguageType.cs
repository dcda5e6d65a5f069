/*
 * Lists the languages text can be stored in; members take implicit values from 0, so English is
 * the default value and inserting a member shifts the values of all that follow.
 */
namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组文本支持的语言
    /// </summary>
    public enum ModLanguageType
    {
        English,
        ChineseSimplified,
        ChineseTraditional,
        Russian,
        Portuguese,
        Korean,
        Italian,
        Turkish,
        French,
        German,
        Spanish,
        Dutch,
        Swedish,
        Ukrainian,
        Japanese,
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
    }
}
