/*
 * Picks a condition group either from an inline value or by key in the shared condition config;
 * the V2 form carries only the key and converts to the first form.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs;

[OdinSerializeFlag]
public struct ConditionSelecter
{
    public string ConditionKey;

    public ConditionnGroup StaticCondition;

    public static ConditionConfig conditionConfig => Zennerix.ResourcesLoader.conditionConfig;

    /// <summary>
    /// The inline StaticCondition wins over the key; an empty key or one absent from the config
    /// yields null.
    /// </summary>
    public ConditionnGroup Condition {
        get {
            if (StaticCondition != null) {
                return StaticCondition;
            }

            if (string.IsNullOrEmpty(ConditionKey)) {
                return null;
            }

            if (conditionConfig.conditionGroup.TryGetValue(ConditionKey, out var res))
                return res;
            else
                return null;
        }
    }
}

[Serializable]
public struct ConditionSelecterV2 {
    public string ConditionKey;

    public ConditionnGroup Condition => string.IsNullOrEmpty(ConditionKey) ? null : Zennerix.ResourcesLoader.conditionConfig.conditionGroup.GetValueOrDefault(ConditionKey);

    /// <summary>
    /// Copies only the key, so StaticCondition stays null and lookup goes through the config.
    /// </summary>
    public static implicit operator ConditionSelecter(ConditionSelecterV2 index) => new ConditionSelecter() {
        ConditionKey = index.ConditionKey
    };
}
