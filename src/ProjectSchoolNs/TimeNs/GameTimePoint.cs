/*
 * A game calendar moment stored as six separate fields, year down to second, built from explicit
 * values, from a game date-time, or from a DateTime tick count. Equality, the == and != operators
 * and the hash all use the same six fields, so equal points also work as equal dictionary keys. It
 * can be turned back into a System.DateTime.
 */
using System;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    [Serializable]
    public struct GameTimePoint : IEquatable<GameTimePoint>
    {
        [Min(1)]
        public int Year;
        [LabelText("月"), Range(1, 4)]
        public int Month;
        [LabelText("日"), Min(1)]
        public int Day;
        [LabelText("时"), Range(0, 23)]
        public int Hour;
        [LabelText("分"), Range(0, 59)]
        public int Minute;
        [LabelText("秒"), Range(0, 59)]
        public int Second;

        public GameTimePoint(int year, int month, int day, int hour, int minute, int second)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
        }

        public GameTimePoint(Fenbemex.GameDateTime gameDateTime)
        {
            Year = gameDateTime.Year;
            Month = gameDateTime.Month;
            Day = gameDateTime.Day;
            Hour = gameDateTime.Hour;
            Minute = gameDateTime.Minute;
            Second = gameDateTime.Second;
        }

        /// <summary>
        /// Ticks are read as System.DateTime ticks, 100-nanosecond units from year 1 on the
        /// Gregorian calendar, not through GameTimeConfig; 0 gives year 1, month 1, day 1 at
        /// midnight.
        /// </summary>
        public GameTimePoint(long ticks)
        {
            var timePoint = new DateTime(ticks);

            Year = timePoint.Year;
            Month = timePoint.Month;
            Day = timePoint.Day;
            Hour = timePoint.Hour;
            Minute = timePoint.Minute;
            Second = timePoint.Second;
        }

        public static bool operator ==(GameTimePoint t1, GameTimePoint t2)
        {
            return t1.Equals(t2);
        }

        public static bool operator !=(GameTimePoint t1, GameTimePoint t2)
        {
            return !t1.Equals(t2);
        }

        public bool Equals(GameTimePoint other)
        {
            return Year == other.Year && Month == other.Month && Day == other.Day && Hour == other.Hour && Minute == other.Minute && Second == other.Second;
        }

        public override bool Equals(object obj)
        {
            if (obj is GameTimePoint gameTimePoint)
            {
                return Equals(gameTimePoint);
            }

            return false;
        }

        /// <summary>
        /// Combines exactly the fields Equals compares, so equal points always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Year, Month, Day, Hour, Minute, Second);
        }

        public override string ToString()
        {
            return $"Year: {Year}, Month: {Month}, Day: {Day}, Hour: {Hour}, Minute: {Minute}, Second: {Second}";
        }

        /// <summary>
        /// DateTime checks the fields, so a point that is not a real Gregorian date, such as the
        /// struct default with Year and Month at 0, throws ArgumentOutOfRangeException.
        /// </summary>
        public DateTime ToDateTime() => new DateTime(Year, Month, Day, Hour, Minute, Second);
    }
}
