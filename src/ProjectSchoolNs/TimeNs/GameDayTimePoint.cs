/*
 * Holds a day, hour and minute used to match and order against GameDateTime and GameTimePoint
 * values. A Day of 0 acts as a wildcard for any day. Comparisons between two GameDayTimePoint
 * values check all three fields strictly. The mixed equality and ordering operators skip the day
 * test when Day is 0, and they never read seconds from the other side. RepZeroDay pins a wildcard
 * point to a concrete day.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    [Serializable]
    public struct GameDayTimePoint : IEquatable<GameDayTimePoint>
    {
        /// <summary>
        /// Range attributes only limit the Inspector sliders; code can still store values outside
        /// these bounds, and nothing here validates them.
        /// </summary>
        [Range(0,7)]
        public int Day;
        [Range(0,23)]
        public int Hour;
        [Range(0,59)]
        public int Minute;

        public GameDayTimePoint(int day, int hour, int minute)
        {
            Day = day;
            Hour = hour;
            Minute = minute;
        }

        /// <summary>
        /// Leaves Day at 0, producing a point that matches the given hour and minute on any day in
        /// the mixed comparisons.
        /// </summary>
        public GameDayTimePoint(int hour, int minute)
        {
            Day = 0;
            Hour = hour;
            Minute = minute;
        }

        /// <summary>
        /// Works on a copy because this is a struct, so the original is unchanged. A nonzero Day is
        /// kept: (0,9,15).RepZeroDay(3) gives (3,9,15), but (2,9,15).RepZeroDay(3) stays (2,9,15).
        /// </summary>
        public GameDayTimePoint RepZeroDay(int day)
        {
            GameDayTimePoint me = this;
            if (me.Day == 0)
            {
                me.Day = day;
            }

            return me;
        }

        public static bool operator ==(GameDayTimePoint t1, GameDayTimePoint t2)
        {
            return t1.Equals(t2);
        }

        public static bool operator !=(GameDayTimePoint t1, GameDayTimePoint t2)
        {
            return t1.Equals(t2) == false;
        }

        /// <summary>
        /// Hashes the same three fields that Equals(GameDayTimePoint) compares, so equal points
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(Day, Hour, Minute);
        }

        public override bool Equals(object obj)
        {
            return obj is GameDayTimePoint point && Equals(point);
        }

        public bool Equals(GameDayTimePoint other)
        {
            return (Day == other.Day &&
                   Hour == other.Hour &&
                   Minute == other.Minute);
        }

        public bool EqualsIgnoreDay(GameDayTimePoint other)
        {
            return (Hour == other.Hour &&
                    Minute == other.Minute);
        }


        //========Fenbemex.GameDateTime
        public GameDayTimePoint(Fenbemex.GameDateTime gameDateTime)
        {
            Day = gameDateTime.Day;
            Hour = gameDateTime.Hour;
            Minute = gameDateTime.Minute;
        }

        /// <summary>
        /// A Day of 0 matches any day of other; otherwise Day, Hour and Minute must all agree.
        /// </summary>
        public bool Equals(Fenbemex.GameDateTime other)
        {
            return ((Day == 0 || Day == other.Day) &&
                    Hour == other.Hour &&
                    Minute == other.Minute);
        }

        public static bool operator ==(GameDayTimePoint t1, Fenbemex.GameDateTime t2)
        {
            return t1.Equals(t2);
        }
        public static bool operator !=(GameDayTimePoint t1, Fenbemex.GameDateTime t2)
        {
            return t1.Equals(t2) == false;
        }

        /// <summary>
        /// Orders by day first unless the days match or t1.Day is 0, then by hour, then by minute.
        /// Example: (0,8,30) against day 3 08:45 takes the wildcard branch, the hours tie, and 30
        /// &lt; 45 gives true. (2,23,0) against day 3 00:00 is decided by the day test alone. Equal
        /// minutes make both &lt; and &gt; false.
        /// </summary>
        public static bool operator <(GameDayTimePoint t1, Fenbemex.GameDateTime t2)
        {
            int t2Date = t2.Day;
            if (t1.Day == t2Date || t1.Day==0)
            {
                int t2Hour = t2.Hour;
                if (t1.Hour == t2Hour)
                {
                    return t1.Minute < t2.Minute;
                }

                return t1.Hour < t2Hour;
            }
            return t1.Day < t2Date;
        }
        
        /// <summary>
        /// Mirror of operator &lt;, with the same wildcard day rule.
        /// </summary>
        public static bool operator >(GameDayTimePoint t1, Fenbemex.GameDateTime t2)
        {
            int t2Date = t2.Day;
            if (t1.Day == t2Date || t1.Day==0)
            {
                int t2Hour = t2.Hour;
                if (t1.Hour == t2Hour)
                {
                    return t1.Minute > t2.Minute;
                }

                return t1.Hour > t2Hour;
            }
            return t1.Day > t2Date;
        }

        //========GameTimePoint
        public GameDayTimePoint(GameTimePoint gameTimePoint)
        {
            Day = gameTimePoint.Day;
            Hour = gameTimePoint.Hour;
            Minute = gameTimePoint.Minute;
        }

        public bool Equals(GameTimePoint other)
        {
            return ((Day == 0 || Day == other.Day) &&
                    Hour == other.Hour &&
                    Minute == other.Minute);
        }

        public static bool operator ==(GameDayTimePoint t1, GameTimePoint t2)
        {
            return t1.Equals(t2);
        }
        public static bool operator !=(GameDayTimePoint t1, GameTimePoint t2)
        {
            return t1.Equals(t2) == false;
        }

        /// <summary>
        /// Same logic as the GameDateTime overload, reading Day, Hour and Minute from a
        /// GameTimePoint.
        /// </summary>
        public static bool operator <(GameDayTimePoint t1, GameTimePoint t2)
        {
            int t2Date = t2.Day;
            if (t1.Day == t2Date || t1.Day==0)
            {
                int t2Hour = t2.Hour;
                if (t1.Hour == t2Hour)
                {
                    return t1.Minute < t2.Minute;
                }

                return t1.Hour < t2Hour;
            }
            return t1.Day < t2Date;
        }
        
        public static bool operator >(GameDayTimePoint t1, GameTimePoint t2)
        {
            int t2Date = t2.Day;
            if (t1.Day == t2Date || t1.Day==0)
            {
                int t2Hour = t2.Hour;
                if (t1.Hour == t2Hour)
                {
                    return t1.Minute > t2.Minute;
                }

                return t1.Hour > t2Hour;
            }
            return t1.Day > t2Date;
        }
    }
}
