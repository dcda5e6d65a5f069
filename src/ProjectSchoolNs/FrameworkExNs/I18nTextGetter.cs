/*
 * Picks one of several per-language strings for the current language. All getters share that
 * language through a static field, which Init keeps in sync by subscribing to
 * I18nMgr.OnLanguageChanged. Factory methods fill a language-to-text dictionary, and Value reads
 * it with a fallback to English and then to any entry. Until Init runs, the language stays
 * English.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static FrameworkNs.Framework;
using FrameworkNs.LocalizationNs;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs.FrameworkExNs
{
public class I18nTextGetter {

    internal static void Init()
    {
        // Removing the handler before adding it keeps a repeated Init from subscribing it twice.
        I18nMgr.OnLanguageChanged -= OnLanguageChanged;
        I18nMgr.OnLanguageChanged += OnLanguageChanged;
        defineLanguage = I18nMgr.CurrentLanguage.ToDefineLanguage();
    }

    private static DefineLanguage defineLanguage = DefineLanguage.ENG;
    private static void OnLanguageChanged(Language language)
    {
        defineLanguage = language.ToDefineLanguage();
    }




    internal static void Dispose()
    {
        I18nMgr.OnLanguageChanged -= OnLanguageChanged;
    }
    /// <summary>
    /// Filled by the factory methods, which are the only way to construct a getter.
    /// </summary>
    private Dictionary<DefineLanguage, string> texts;


    private I18nTextGetter()
    {
    }

    public static I18nTextGetter Default(string defaultText)
    {
        var getter = new I18nTextGetter
        {
            texts = new Dictionary<DefineLanguage, string>(1) { { DefineLanguage.ENG, defaultText } }
        };
        return getter;
    }


    public static I18nTextGetter ES(string english, string simplifiedChinese)
    {
        var getter = new I18nTextGetter
        {
            texts = new Dictionary<DefineLanguage, string>(2) { { DefineLanguage.ENG, english }, { DefineLanguage.SC, simplifiedChinese } }
        };
        return getter;
    }

    /// <summary>
    /// This two-argument EST reuses the simplified text for traditional Chinese.
    /// </summary>
    public static I18nTextGetter EST(string english, string simplifiedChinese)
    {
        var getter = new I18nTextGetter
        {
            texts = new Dictionary<DefineLanguage, string>(3)
            {
               { DefineLanguage.ENG, english }, { DefineLanguage.SC, simplifiedChinese }, { DefineLanguage.TC, simplifiedChinese }
            }
        };
        return getter;
    }


    public static I18nTextGetter EST(string english, string simplifiedChinese, string traditionalChinese)
    {
        var getter = new I18nTextGetter
        {
            texts = new Dictionary<DefineLanguage, string>(3) { { DefineLanguage.ENG, english }, { DefineLanguage.SC, simplifiedChinese }, { DefineLanguage.TC, traditionalChinese } }
        };
        return getter;
    }

    public static I18nTextGetter Custom(IEnumerable<KeyValuePair<DefineLanguage, string>> enumerator)
    {
        var getter = new I18nTextGetter
        {
            texts = new Dictionary<DefineLanguage, string>(enumerator)
        };
        return getter;
    }

    /// <summary>
    /// Lookup order is the current language, then English, then whichever entry the dictionary
    /// enumerates first. For example, with ES(english, simplified) and the current language TC,
    /// there is no TC key and TC isn't English, so the English text is returned. An empty Custom
    /// dictionary yields null.
    /// </summary>
    public string Value
    {
        get
        {
            if (texts.TryGetValue(defineLanguage, out var currentText))
            {
                return currentText;
            }

            if (defineLanguage != DefineLanguage.ENG && texts.TryGetValue(DefineLanguage.ENG, out currentText))
            {
                return currentText;
            }

            return texts.FirstOrDefault().Value;
        }
    }

    public override string ToString()
    {
        return this.Value;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator string(I18nTextGetter v)
    {
        return v.Value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator I18nText(I18nTextGetter v)
    {
        // The text is read once, at conversion time, in whatever language is current then.
        return I18nText.NewRawValue(v.Value);
    }
}
}
