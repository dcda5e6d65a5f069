/*
 * Formats game time spans and finds the last moment of a game day, week or month, all measured
 * against one shared calendar definition. GameDateStandard holds that definition in a single
 * static instance created with a default calendar of four 28-day months, 7-day weeks and 24-hour
 * days. Set replaces every unit and recomputes the derived millisecond, tick and year totals
 * together. GameDateHelper reads GameDateStandard.Instance on each call, so its results follow
 * whatever Set last stored. The month counters number months continuously across years using the
 * same months-per-year value.
 */
using System;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace Fenbemex
{
    public static class GameDateHelper
    {
        public static string GameTimeSpanToString(GameTimeSpan timeSpan)
        {
            // Picks the two largest nonzero units: under an hour gives minutes:seconds, under a
            // day gives hours:minutes, otherwise days.hours:minutes. For example, 0 days 2 hours 5
            // minutes gives "02:05", and 1 day 3 hours 7 minutes gives "1.03:07".
            if (timeSpan.Days == 0 && timeSpan.Hours == 0)
                return String.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
            else if (timeSpan.Days == 0)
                return String.Format("{0:00}:{1:00}", timeSpan.Hours, timeSpan.Minutes);
            else
                return String.Format("{0}.{1:00}:{2:00}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes);
        }
        
        /// <summary>
        /// 获取这一天的最后时刻 (比如2020.1.16.14.8.12.1436 返回 2020.1.16.23.59.59.999)
        /// </summary>
        public static GameDateTime GetThisDayLastTime(GameDateTime dateTime)
        {
            // Each field is set to the largest value of its unit, one less than the count per
            // larger unit, while year, month and day come from the input; with the default
            // standard this gives 23:59:59.999.
            int hour = GameDateStandard.Instance.HourPerDay - 1;
            int min = GameDateStandard.Instance.MinutePerHour - 1;
            int sec = GameDateStandard.Instance.SecondPerMinute - 1;
            int ms = GameDateStandard.Instance.MillisPerSecond - 1;
            
            return new GameDateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, min, sec, ms);
        }
        
        /// <summary>
        /// 获取这一周的最后时刻(以周日为最后一天)
        /// </summary>
        public static GameDateTime GetThisWeekLastTime(GameDateTime dateTime)
        {
            int thisDayOfWeek = dateTime.DayOfWeek;
            // This is the number of days from the input day to the week's last day: with 7 days
            // per week and a DayOfWeek of 3, 4 days are added, and a DayOfWeek equal to DayPerWeek
            // adds none.
            int toAddDays = GameDateStandard.Instance.DayPerWeek - thisDayOfWeek;
            
            int hour = GameDateStandard.Instance.HourPerDay - 1;
            int min = GameDateStandard.Instance.MinutePerHour - 1;
            int sec = GameDateStandard.Instance.SecondPerMinute - 1;
            int ms = GameDateStandard.Instance.MillisPerSecond - 1;
            GameDateTime result = new GameDateTime(dateTime.Year, dateTime.Month, dateTime.Day, hour, min, sec, ms);

            // The time is already set to the day's last moment before days are added, so the
            // result is the last moment of the week's final day.
            result = result.AddDays(toAddDays);
            return result;
        }
        
        /// <summary>
        /// 获取这一月的最后时刻 (比如2020.2.12.19.36.52.1436 返回 2020.2.29.23.59.59.999)
        /// </summary>
        public static GameDateTime GetThisMonthLastTime(GameDateTime dateTime)
        {
            int month = dateTime.Month;
            // DaysToMonth is cumulative, so a month's length is its entry minus the previous one,
            // and that length is used as the last day; with the default table, month 2 gives 56 -
            // 28 = 28. Mathf.Max gets a single argument here and so returns month - 1 unchanged.
            int day = GameDateStandard.Instance.DaysToMonth[month] - GameDateStandard.Instance.DaysToMonth[Mathf.Max(month - 1)];
            int hour = GameDateStandard.Instance.HourPerDay - 1;
            int min = GameDateStandard.Instance.MinutePerHour - 1;
            int sec = GameDateStandard.Instance.SecondPerMinute - 1;
            int ms = GameDateStandard.Instance.MillisPerSecond - 1;
            
            return new GameDateTime(dateTime.Year, month, day, hour, min, sec, ms);
        }

        public static int GetTotalMonth(this GameDateTime dateTime)
        {
            // Each earlier year contributes MonthPerYear months and the month is added as-is, so
            // with 4 months per year, year 3 month 2 gives 2 * 4 + 2 = 10 and year 1 month 1 gives
            // 1.
            int cYear = (dateTime.Year - 1) * GameDateStandard.Instance.MonthPerYear;
            int cMonth = dateTime.Month;
            
            return cYear + cMonth;
        }
        
        /// <summary>
        /// Same count as the GameDateTime overload, taken from a GameTimePoint's Year and Month.
        /// </summary>
        public static int GetTotalMonth(this GameTimePoint dateTime)
        {
            int cYear = (dateTime.Year - 1) * GameDateStandard.Instance.MonthPerYear;
            int cMonth = dateTime.Month;
            
            return cYear + cMonth;
        }
    }

    /// <summary>
    /// 游戏日期标准（定义一天是多少小时，一周是多少天什么的）
    /// 这些基础时间单位必须是 1 2 3 4 5 6 ....
    /// </summary>
    public class GameDateStandard
    {
        /// <summary>
        /// 游戏的日期标准实例（定义一天是多少小时，一周是多少天什么的）
        /// </summary>
        public static GameDateStandard Instance => mInstance;

        /// <summary>
        /// Cumulative day count at the end of each month, starting with 0 at index 0. DayPerYear is
        /// its last entry and MonthPerYear is its length minus one, so {0, 28, 56, 84, 112} means
        /// four 28-day months in a 112-day year.
        /// </summary>
        public int[] DaysToMonth { get; private set; }
        public int DayPerWeek { get; private set; }
        public int HourPerDay { get; private set; }
        public int MinutePerHour { get; private set; }
        public int SecondPerMinute { get; private set; }
        public int MillisPerSecond { get; private set; }
        public long TicksPerMillisecond { get; private set; }

        /// <summary>
        /// 计算得出，一年有多少天
        /// </summary>
        public int DayPerYear => DaysToMonth[DaysToMonth.Length - 1];
        
        /// <summary>
        /// 计算得出，一年有多少月
        /// </summary>
        public int MonthPerYear => DaysToMonth.Length - 1;

        /// <summary>
        /// 计算得出，一分钟几毫秒
        /// </summary>
        public int MillisPerMinute { get; private set; }
        /// <summary>
        /// 计算得出，一小时几毫秒
        /// </summary>
        public int MillisPerHour { get; private set; }
        /// <summary>
        /// 计算得出，一天有几毫秒
        /// </summary>
        public int MillisPerDay { get; private set; }

        /// <summary>
        /// 计算得出，一秒有多少Ticks
        /// </summary>
        public long TicksPerSecond { get; private set; }
        /// <summary>
        /// 计算得出，一分钟有多少Ticks
        /// </summary>
        public long TicksPerMinute { get; private set; }
        /// <summary>
        /// 计算得出，一小时有多少Ticks
        /// </summary>
        public long TicksPerHour { get; private set; }
        /// <summary>
        /// 计算得出，一天有多少Ticks
        /// </summary>
        public long TicksPerDay { get; private set; }
        /// <summary>
        /// 计算得出，一年有多少Ticks
        /// </summary>
        public long TicksPerYear { get; private set; }

        /// <summary>
        /// 游戏支持的最大的年份
        /// </summary>
        public int MaxYear => 10000;
        /// <summary>
        /// 游戏支持的最大的月份
        /// </summary>
        public int MaxMonth { get; private set; }

        /// <summary>
        /// Private, so the only instance is mInstance; other code changes the calendar through Set
        /// on that instance.
        /// </summary>
        private GameDateStandard()
        {
            // The default calendar has four 28-day months, 7-day weeks, 24 hours, 60 minutes and
            // 60 seconds, plus the parameter defaults of 1000 ms per second and 10000 ticks per
            // millisecond.
            Set(new int[] {0, 28, 56, 84, 112}, 7, 24, 60, 60);
        }

        public void Set(int[] daysToMonth, int dayPerWeek, int hourPerDay, int minutePerHour, int secondPerMinute, int msPerSecond = 1000, long tickPerMs = 10000)
        {
            // The caller's array is stored by reference, so editing it afterwards changes
            // DayPerYear and MonthPerYear, while TicksPerYear and MaxMonth keep the values
            // computed here.
            DaysToMonth = daysToMonth;
            DayPerWeek = dayPerWeek;
            HourPerDay = hourPerDay;
            MinutePerHour = minutePerHour;
            SecondPerMinute = secondPerMinute;
            MillisPerSecond = msPerSecond;
            TicksPerMillisecond = tickPerMs;
            
            // Millisecond totals use int arithmetic; the default day is 24 * 60 * 60 * 1000 =
            // 86,400,000, and a custom calendar's day must also fit in an int.
            MillisPerMinute = SecondPerMinute * MillisPerSecond;
            MillisPerHour = MinutePerHour * MillisPerMinute;
            MillisPerDay = HourPerDay * MillisPerHour;
            
            // TicksPerMillisecond is a long, so tick totals are computed in long: by default
            // 10,000,000 per second and 864,000,000,000 per day.
            TicksPerSecond = MillisPerSecond * TicksPerMillisecond;
            TicksPerMinute = SecondPerMinute * TicksPerSecond;
            TicksPerHour = MinutePerHour * TicksPerMinute;
            TicksPerDay = HourPerDay * TicksPerHour;
            // This must run after DaysToMonth is assigned, because DayPerYear reads it; the
            // default year is 112 * 864,000,000,000 ticks.
            TicksPerYear = DayPerYear * TicksPerDay;

            // Also depends on the stored DaysToMonth; by default 10000 * 4 = 40000.
            MaxMonth = MaxYear * MonthPerYear;
        }

        /// <summary>
        /// The static initializer builds this with the default calendar before Instance is first
        /// read.
        /// </summary>
        static GameDateStandard mInstance = new GameDateStandard();
    }
}
