/*
 * Calendar date and time stored as one tick count, with every unit length read from the shared
 * GameDateStandard. Fields are derived by floored division of Ticks, so ticks before zero give
 * year 0 or earlier instead of wrapping. Constructors normalise out-of-range months and days into
 * ticks, and arithmetic, comparison and equality work on Ticks alone.
 */
using System;
using System.Globalization;

namespace Fenbemex
{
    /// <summary>
    /// 游戏日期时间：Ticks 为自 1 年 1 月 1 日 0 点起的刻数，年月日按 GameDateStandard 换算
    /// （默认一年 4 个月、每月 28 天、一周 7 天）
    /// </summary>
    [Serializable]
    public struct GameDateTime : IEquatable<GameDateTime>, IComparable<GameDateTime>
    {
        public long Ticks;

        /// <summary>
        /// Read on every access, so all conversions use whatever the current standard instance
        /// holds.
        /// </summary>
        private static GameDateStandard S => GameDateStandard.Instance;

        public GameDateTime(long ticks)
        {
            Ticks = ticks;
        }

        public GameDateTime(int year, int month, int day) : this(year, month, day, 0, 0, 0, 0)
        {
        }

        public GameDateTime(int year, int month, int day, int hour, int minute, int second) : this(year, month, day, hour, minute, second, 0)
        {
        }

        /// <summary>
        /// 超出的月份进位到年，超出的日进位到后面的月
        /// </summary>
        public GameDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            // Months are counted from year 1 and re-split with floor division, so month 0 or 13
            // carries into the adjacent year. The day offset is simply added, so day 30 in a
            // 28-day month lands on day 2 of the next month.
            long months = (long)(year - 1) * S.MonthPerYear + (month - 1);
            long y = FloorDiv(months, S.MonthPerYear);
            int m = (int)(months - y * S.MonthPerYear);
            long days = y * S.DayPerYear + S.DaysToMonth[m] + (day - 1);
            Ticks = days * S.TicksPerDay + hour * S.TicksPerHour + minute * S.TicksPerMinute +
                    second * S.TicksPerSecond + millisecond * S.TicksPerMillisecond;
        }

        private static long FloorDiv(long a, long b)
        {
            long q = a / b;
            // Floor rather than truncation: FloorDiv(-1, 4) gives -1 where -1 / 4 gives 0, keeping
            // negative values in the earlier period.
            return (a % b != 0 && (a < 0) != (b < 0)) ? q - 1 : q;
        }

        private long TotalDays => FloorDiv(Ticks, S.TicksPerDay);

        /// <summary>
        /// Zero-based day within the year, from 0 to DayPerYear - 1 even for negative ticks, given
        /// a positive DayPerYear.
        /// </summary>
        private int DayIndexOfYear => (int)(TotalDays - FloorDiv(TotalDays, S.DayPerYear) * S.DayPerYear);

        private long TicksOfDay => Ticks - TotalDays * S.TicksPerDay;

        public int Year => (int)FloorDiv(TotalDays, S.DayPerYear) + 1;

        public int Month
        {
            get
            {
                int dayIndex = DayIndexOfYear;
                int month = 1;
                // Finds the last month whose start is at or before the day. Day index 30 with
                // 28-day months passes DaysToMonth[1] = 28 and stops at 56, giving month 2 and Day
                // 3.
                while (month < S.MonthPerYear && S.DaysToMonth[month] <= dayIndex)
                {
                    month++;
                }

                return month;
            }
        }

        public int Day => DayIndexOfYear - S.DaysToMonth[Month - 1] + 1;

        /// <summary>
        /// TicksOfDay already lies within one day, so the hour needs no remainder.
        /// </summary>
        public int Hour => (int)(TicksOfDay / S.TicksPerHour);

        public int Minute => (int)(TicksOfDay / S.TicksPerMinute % S.MinutePerHour);

        public int Second => (int)(TicksOfDay / S.TicksPerSecond % S.SecondPerMinute);

        /// <summary>
        /// 一周中的第几天，1 年 1 月 1 日为 1，周的最后一天为 DayPerWeek
        /// </summary>
        public int DayOfWeek => (int)(TotalDays - FloorDiv(TotalDays, S.DayPerWeek) * S.DayPerWeek) + 1;

        /// <summary>
        /// 一年中的第几天（从 1 开始）
        /// </summary>
        public int DayOfYear => DayIndexOfYear + 1;

        public GameTimeSpan TimeOfDay => new GameTimeSpan(TicksOfDay);

        public GameDateTime Add(GameTimeSpan span) => new GameDateTime(Ticks + span.Ticks);

        public GameDateTime AddDays(double value) => AddScaled(value, S.TicksPerDay);

        public GameDateTime AddHours(double value) => AddScaled(value, S.TicksPerHour);

        public GameDateTime AddMinutes(double value) => AddScaled(value, S.TicksPerMinute);

        public GameDateTime AddSeconds(double value) => AddScaled(value, S.TicksPerSecond);

        public GameDateTime AddMilliseconds(double value) => AddScaled(value, S.TicksPerMillisecond);

        private GameDateTime AddScaled(double value, long scale)
        {
            // The fractional amount is rounded to whole ticks, so AddHours(0.5) adds half of
            // TicksPerHour, rounded.
            return new GameDateTime(Ticks + (long)Math.Round(value * scale));
        }

        /// <summary>
        /// 加月份，日超过目标月的天数时取该月最后一天，时分秒不变
        /// </summary>
        public GameDateTime AddMonths(int months)
        {
            // Works on a zero-based month count from year 1, so adding -1 to month 1 of year 2
            // gives month 4 of year 1 under a four-month year.
            long total = (long)(Year - 1) * S.MonthPerYear + (Month - 1) + months;
            long y = FloorDiv(total, S.MonthPerYear);
            int m = (int)(total - y * S.MonthPerYear) + 1;
            // DaysToMonth[m] - DaysToMonth[m - 1] is the length of month m, counted from 1.
            int daysInMonth = S.DaysToMonth[m] - S.DaysToMonth[m - 1];
            int day = Math.Min(Day, daysInMonth);
            // Rebuilding from the date drops the time of day, so it is added back from TimeOfDay.
            return new GameDateTime((int)y + 1, m, day).Add(TimeOfDay);
        }

        /// <summary>
        /// 解析 "月/日" 或 "月/日/年"，如 "3/20/2008"
        /// </summary>
        public static GameDateTime ParseYearMonthDay(string text)
        {
            var parts = text.Trim().Split('/');
            // One or two slashes only, and a missing year means year 1. Non-numeric parts make
            // int.Parse throw FormatException, and out-of-range values carry over as in the
            // constructor.
            if (parts.Length < 2 || parts.Length > 3)
            {
                throw new FormatException("Bad game date: " + text);
            }

            int month = int.Parse(parts[0], CultureInfo.InvariantCulture);
            int day = int.Parse(parts[1], CultureInfo.InvariantCulture);
            int year = parts.Length == 3 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 1;
            return new GameDateTime(year, month, day);
        }

        public static GameTimeSpan operator -(GameDateTime a, GameDateTime b) => new GameTimeSpan(a.Ticks - b.Ticks);
        public static GameDateTime operator +(GameDateTime a, GameTimeSpan b) => new GameDateTime(a.Ticks + b.Ticks);
        public static GameDateTime operator -(GameDateTime a, GameTimeSpan b) => new GameDateTime(a.Ticks - b.Ticks);
        public static bool operator ==(GameDateTime a, GameDateTime b) => a.Ticks == b.Ticks;
        public static bool operator !=(GameDateTime a, GameDateTime b) => a.Ticks != b.Ticks;
        public static bool operator <(GameDateTime a, GameDateTime b) => a.Ticks < b.Ticks;
        public static bool operator >(GameDateTime a, GameDateTime b) => a.Ticks > b.Ticks;
        public static bool operator <=(GameDateTime a, GameDateTime b) => a.Ticks <= b.Ticks;
        public static bool operator >=(GameDateTime a, GameDateTime b) => a.Ticks >= b.Ticks;

        public bool Equals(GameDateTime other) => Ticks == other.Ticks;

        public override bool Equals(object obj) => obj is GameDateTime other && Equals(other);

        public override int GetHashCode() => Ticks.GetHashCode();

        public int CompareTo(GameDateTime other) => Ticks.CompareTo(other.Ticks);

        public override string ToString()
        {
            // Year, month and day are not zero-padded, and sub-second ticks are not shown.
            return string.Format("{0}/{1}/{2} {3:00}:{4:00}:{5:00}", Year, Month, Day, Hour, Minute, Second);
        }
    }
}
