/*
 * Extension method that takes an I18nText's localized string, passes it with an optional
 * DynamicPorperty to TextUtility.TextProcess, and returns the processed text.
 */
using Zennerix.Common;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.InputNs;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public static class TextUtilityTools
{
    public static string ParserText(this I18nText text, DynamicPorperty dynamicPorperty = null)
    {
        return TextUtility.TextProcess(text.GetText(), dynamicPorperty);
    }
}
