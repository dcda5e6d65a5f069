/*
 * Describes one statistic: a unique id, a localized name and icon hidden from the inspector, and a
 * calculator serialized by reference so that its concrete type is kept.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using FrameworkNs;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    [I18nText]
    public class StatisticsConfig
    {
        [UniqueId]
        public long Id;
        [HideInInspector]
        public I18nText Name;
        [HideInInspector]
        public Sprite Icon;

        [SerializeReference]
        public IStatisticCalculator StatisticCalculator;
    }

    public class StatisticsSelectorAttribute : Attribute
    { 
    }
}
