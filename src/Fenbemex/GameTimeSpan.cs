/*
 * Signed duration stored as a tick count and converted to days, hours, minutes and seconds through
 * the shared GameDateStandard. Arithmetic, comparison and equality use Ticks only, and ToString
 * formats the absolute value with a leading minus.
 */
using System;

namespace Fenbemex
{
    /// <summary>
    /// 游戏时间段（按 GameDateStandard 的单位换算，一天不一定是 24 小时）
    /// </summary>
    [Serializable]
    public struct GameTimeSpan : IEquatable<GameTimeSpan>, IComparable<GameTimeSpan>
    {
        public long Ticks;

        private static GameDateStandard S => GameDateStandard.Instance;

        public GameTimeSpan(long ticks)
        {
            Ticks = ticks;
        }

        public GameTimeSpan(int hours, int minutes, int seconds) : this(0, hours, minutes, seconds, 0)
        {
        }

        public GameTimeSpan(int days, int hours, int minutes, int seconds) : this(days, hours, minutes, seconds, 0)
        {
        }

        public GameTimeSpan(int days, int hours, int minutes, int seconds, int milliseconds)
        {
            // Parts are summed without normalising, so 0 days 30 hours is valid; with 24-hour days
            // it reads back as Days 1, Hours 6.
            Ticks = days * S.TicksPerDay + hours * S.TicksPerHour + minutes * S.TicksPerMinute +
                    seconds * S.TicksPerSecond + milliseconds * S.TicksPerMillisecond;
        }

        /// <summary>
        /// Division truncates toward zero and remainders keep the sign of Ticks, so a negative span
        /// gives negative components. Minus 90 minutes with 60-minute hours gives Hours -1 and
        /// Minutes -30.
        /// </summary>
        public int Days => (int)(Ticks / S.TicksPerDay);
        public int Hours => (int)(Ticks / S.TicksPerHour % S.HourPerDay);
        public int Minutes => (int)(Ticks / S.TicksPerMinute % S.MinutePerHour);
        public int Seconds => (int)(Ticks / S.TicksPerSecond % S.SecondPerMinute);

        /// <summary>
        /// Fractional totals that are not limited to one unit: 90 minutes gives TotalHours 1.5 with
        /// 60-minute hours.
        /// </summary>
        public double TotalDays => (double)Ticks / S.TicksPerDay;
        public double TotalHours => (double)Ticks / S.TicksPerHour;
        public double TotalMinutes => (double)Ticks / S.TicksPerMinute;
        public double TotalSeconds => (double)Ticks / S.TicksPerSecond;
        public double TotalMilliseconds => (double)Ticks / S.TicksPerMillisecond;

        public GameTimeSpan Add(GameTimeSpan other) => new GameTimeSpan(Ticks + other.Ticks);

        public GameTimeSpan Subtract(GameTimeSpan other) => new GameTimeSpan(Ticks - other.Ticks);

        public static GameTimeSpan operator +(GameTimeSpan a, GameTimeSpan b) => new GameTimeSpan(a.Ticks + b.Ticks);
        public static GameTimeSpan operator -(GameTimeSpan a, GameTimeSpan b) => new GameTimeSpan(a.Ticks - b.Ticks);
        public static GameTimeSpan operator -(GameTimeSpan a) => new GameTimeSpan(-a.Ticks);
        public static bool operator ==(GameTimeSpan a, GameTimeSpan b) => a.Ticks == b.Ticks;
        public static bool operator !=(GameTimeSpan a, GameTimeSpan b) => a.Ticks != b.Ticks;
        public static bool operator <(GameTimeSpan a, GameTimeSpan b) => a.Ticks < b.Ticks;
        public static bool operator >(GameTimeSpan a, GameTimeSpan b) => a.Ticks > b.Ticks;
        public static bool operator <=(GameTimeSpan a, GameTimeSpan b) => a.Ticks <= b.Ticks;
        public static bool operator >=(GameTimeSpan a, GameTimeSpan b) => a.Ticks >= b.Ticks;

        public bool Equals(GameTimeSpan other) => Ticks == other.Ticks;

        public override bool Equals(object obj) => obj is GameTimeSpan other && Equals(other);

        public override int GetHashCode() => Ticks.GetHashCode();

        public int CompareTo(GameTimeSpan other) => Ticks.CompareTo(other.Ticks);

        /// <summary>
        /// 与 System.TimeSpan 相同的格式：[-][d.]hh:mm:ss
        /// </summary>
        public override string ToString()
        {
            // Formats the absolute value so all components are non-negative, then prefixes the
            // sign; minus 90 minutes prints as -01:30:00.
            var span = Ticks < 0 ? -this : this;
            var text = string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
            // Days are shown only when non-zero, unpadded and before a dot; milliseconds are never
            // shown.
            if (span.Days != 0)
            {
                text = span.Days + "." + text;
            }

            return Ticks < 0 ? "-" + text : text;
        }
    }
}
