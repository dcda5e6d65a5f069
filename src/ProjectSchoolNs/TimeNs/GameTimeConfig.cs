/*
 * Describes how game time units nest, from ticks per millisecond up to months per year, with an
 * editor label for each count. Default keeps real-clock units up to a day but uses 7-day months
 * and 4-month years, so one game year is 28 days.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    [System.Serializable]
    public struct GameTimeConfig
    {
        [LabelText("1秒有几个毫秒")]
        public int MillisPerSecond;
        [LabelText("1分钟有几秒")]
        public int SecondsPerMinute;
        [LabelText("1小时有几分钟")]
        public int MinutesPerHour;
        [LabelText("1天有几小时")]
        public int HoursPerDay;
        [LabelText("1个月有几天")]
        public int DaysPerMonth;
        [LabelText("1年有几个月")]
        public int MonthsPerYear;
        [LabelText("1个毫秒有几帧")]
        public int TicksPerMillisecond;
        [LabelText("1周有几天")]
        public int DaysPerWeek;

        public static GameTimeConfig Default = new GameTimeConfig()
        {
            MillisPerSecond = 1000,
            SecondsPerMinute = 60,
            MinutesPerHour = 60,
            HoursPerDay = 24,
            DaysPerMonth = 7,
            MonthsPerYear = 4,
            TicksPerMillisecond = 1,
            DaysPerWeek = 7,
        };
    }
}
