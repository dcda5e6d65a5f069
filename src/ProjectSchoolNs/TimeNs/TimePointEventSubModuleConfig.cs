/*
 * Config asset listing the custom time point events that TimePointEventSubModule reads. Each event
 * has an id, optional year and month filters, a day time point, the game events to run and a
 * trigger limit.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    [CreateAssetMenu(menuName = "DataTable/System/TimePointEventSubModuleConfig",
        fileName = "TimePointEventSubModuleConfig")]
    public class TimePointEventSubModuleConfig : ScriptableObject, IConfig
    {
        [I18nText(true)]
        public List<CustomTimePointEvent> CustomTimePointEvents = new List<CustomTimePointEvent>();
    }

    /// <summary>
    ///     自定义时间点
    /// </summary>
    [Serializable]
    [I18nText(true)]
    public class CustomTimePointEvent
    {
        [UniqueId]
        public long Id;

        /// <summary>
        /// When events are filtered, a Year of 0 matches every year and a Month of 0 matches every
        /// month.
        /// </summary>
        [Min(0)]
        public int Year;

        /// <summary>
        ///     1 2 3 4
        /// </summary>
        [Range(0, 4)]
        public int Month;

        /// <summary>
        /// A Day of 0 or less in this point matches any day.
        /// </summary>
        public GameDayTimePoint TimePoint;

        [I18nText(true)]
        [SerializeReference]
        public GameEvent[] GameEvent;

        /// <summary>
        /// Defaults to a single firing; 0 or less lets the event fire without limit.
        /// </summary>
        public int TriggerCount = 1;
    }
}
