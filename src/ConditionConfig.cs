/*
 * Holds named condition groups in a serialized dictionary and checks an item against one by key;
 * the shared instance comes from the resources loader.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "ConditionConfig", menuName = "DataTable/GamePlay/ConditionConfig")]
public class ConditionConfig : SerializedScriptableObject, IConfig {
    public Dictionary<string, ConditionnGroup> conditionGroup;

    public bool Check(string key, object Item) {
        // A missing key logs an error and counts as passing, so the check returns true.
        if (conditionGroup.ContainsKey(key)) {
            return conditionGroup[key].CheckCondition(Item).Item1;
        }
        else {
            Debug.LogError("不存在这个condition:" + key);
            return true;
        }
    }

    /// <summary>
    /// Indexes the dictionary directly, so a missing key throws KeyNotFoundException.
    /// </summary>
    [Obsolete]
    public bool Check(ConditionSelecter selecter, object Item) {
        return conditionGroup[selecter.ConditionKey].CheckCondition(Item).Item1;
    }

    public static ConditionConfig conditionConfig => Zennerix.ResourcesLoader.conditionConfig;
}
