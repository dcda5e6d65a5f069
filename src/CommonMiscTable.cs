/*
 * Holds the environment-stat level tables in a ScriptableObject asset loaded from Resources:
 * light, temperature, noise, cleanliness and beauty. Each table is a list of rows, and each row
 * has a threshold value, colours and localized text. A lookup collects the rows' thresholds into a
 * list and passes the stat value to Kit.ThresholdLevel. It then floors that result and uses it as
 * an index into the rows. The per-stat wrappers and the extension methods all go through this one
 * lookup against GlobalTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using CydaLin;

[CreateAssetMenu(menuName = "DataTable/Misc/CommonMiscTable", fileName = "CommonMiscTable")]
public class CommonMiscTable : SerializedScriptableObject
{
    /// <summary>
    /// One level row: value is the threshold handed to Kit.ThresholdLevel, and the colours and text
    /// are what a UI shows for that level.
    /// </summary>
    public class EnvironmentModuleElement
    {
        public float value;
        public Color backgroundColor;
        public Color textColor;
        public ProjectSchoolNs.I18nText textI18n;
        [ProjectSchoolNs.PostI18nText]
        public string GetText() => textI18n.GetText();
    }

    /// <summary>
    /// Each list is one stat's levels, and a row's position is the index the lookup returns.
    /// </summary>
    [ProjectSchoolNs.I18nText(true)]
    public List<EnvironmentModuleElement> LightConfig;
    [ProjectSchoolNs.I18nText(true)]
    public List<EnvironmentModuleElement> TemperatrueConfig;
    [ProjectSchoolNs.I18nText(true)]
    public List<EnvironmentModuleElement> NoiseCounterConfig;
    [ProjectSchoolNs.I18nText(true)]
    public List<EnvironmentModuleElement> CleanCounterConfig;
    [ProjectSchoolNs.I18nText(true)]
    public List<EnvironmentModuleElement> BeautifulConfig;

    public Color FailedBackgroundColor;
    public Color FailedTextColor;
    public Color CompleteBackgroundColor;
    public Color CompleteTextColor;

    /// <summary>
    /// Loads the asset by path on every access and keeps no cached field, so each Get…Config call
    /// performs its own Resources.Load; a missing asset yields null.
    /// </summary>
    public static CommonMiscTable GlobalTable => (CommonMiscTable)Resources.Load("DataTable/CommonMiscTable");

    /// <summary>
    /// Kit.ThresholdLevel alone decides how value maps to a level; its floored result indexes table
    /// directly, so a result outside 0..Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    public static EnvironmentModuleElement GetConfig(List<EnvironmentModuleElement> table, float value)
    {
        List<float> values = new();
        foreach (var t in table)
        {
            values.Add(t.value);
        }
        var index = Mathf.FloorToInt(Kit.ThresholdLevel(value, values));
        return table[index];
    }

    /// <summary>
    /// Generic form: getThresholdLevel reads a threshold from each item of table, and the resulting
    /// index selects from datas, so the two lists are paired by position and datas must be at least
    /// as long as any reachable index.
    /// </summary>
    public static T2 GetConfig<T, T2>(List<T> table, Func<T, float> getThresholdLevel, IList<T2> datas, float value)
    {
        List<float> values = new();
        foreach (var t in table)
        {
            values.Add(getThresholdLevel(t));
        }
        var index = Mathf.FloorToInt(Kit.ThresholdLevel(value, values));
        return datas[index];
    }

    /// <summary>
    /// The five wrappers differ only in which GlobalTable list they pass to the lookup.
    /// </summary>
    public static EnvironmentModuleElement GetLightConfig(float value)
    {
        return GetConfig(GlobalTable.LightConfig, value);
    }

    public static EnvironmentModuleElement GetTemperatrueConfig(float value)
    {
        return GetConfig(GlobalTable.TemperatrueConfig, value);
    }

    public static EnvironmentModuleElement GetNoiseConfig(float value)
    {
        return GetConfig(GlobalTable.NoiseCounterConfig, value);
    }

    public static EnvironmentModuleElement GetCleanConfig(float value)
    {
        return GetConfig(GlobalTable.CleanCounterConfig, value);
    }

    public static EnvironmentModuleElement GetBeautifulConfig(float value)
    {
        return GetConfig(GlobalTable.BeautifulConfig, value);
    }
}

/// <summary>
/// Extension forms of CommonMiscTable's lookups, for a table or an environment value.
/// </summary>
public static class CommonMiscTableExtensions
{
    /// <summary>
    /// Lets a list call .GetConfig(selector, datas, value), and a raw stat value call, for example,
    /// value.GetLightConfig().
    /// </summary>
    public static T2 GetConfig<T, T2>(this List<T> table, Func<T, float> getThresholdLevel, IList<T2> datas, float value) => CommonMiscTable.GetConfig(table, getThresholdLevel, datas, value);

    public static CommonMiscTable.EnvironmentModuleElement GetLightConfig(this float value) => CommonMiscTable.GetLightConfig(value);

    public static CommonMiscTable.EnvironmentModuleElement GetTemperatrueConfig(this float value) => CommonMiscTable.GetTemperatrueConfig(value);

    public static CommonMiscTable.EnvironmentModuleElement GetNoiseConfig(this float value) => CommonMiscTable.GetNoiseConfig(value);

    public static CommonMiscTable.EnvironmentModuleElement GetCleanConfig(this float value) => CommonMiscTable.GetCleanConfig(value);

    public static CommonMiscTable.EnvironmentModuleElement GetBeautifulConfig(this float value) => CommonMiscTable.GetBeautifulConfig(value);
}
