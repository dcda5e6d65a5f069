/*
 * Holds a snapshot of calendar time plus real-time and day-progress values; CopyFrom overwrites
 * every field from another buffer.
 */
using System;

namespace ProjectSchoolNs.TimeNs
{
    [Serializable]
    public class TimeDataBuffer
    {
        public int Year;
        public int Month;
        public int Day;
        public int Hour;
        public int Minute;
        public int Second;
        public int RealTimeSecond;
        public int SecondOfDay;
        public float NormalizedTime;
        public float TotalRealTime;

        public void CopyFrom(TimeDataBuffer timeDataBuffer)
        {
            Year = timeDataBuffer.Year;
            Month = timeDataBuffer.Month;
            Day = timeDataBuffer.Day;
            Hour = timeDataBuffer.Hour;
            Minute = timeDataBuffer.Minute;
            Second = timeDataBuffer.Second;
            RealTimeSecond = timeDataBuffer.RealTimeSecond;
            SecondOfDay = timeDataBuffer.SecondOfDay;
            NormalizedTime = timeDataBuffer.NormalizedTime;
            TotalRealTime = timeDataBuffer.TotalRealTime;
        }

        /// <summary>
        /// Takes the point by ref, so the caller's struct is written in place. Only the six
        /// calendar fields are copied; SecondOfDay, NormalizedTime and the real-time values are
        /// not.
        /// </summary>
        public void UpdateGameTimePoint(ref GameTimePoint gameTimePoint)
        {
            gameTimePoint.Year = Year;
            gameTimePoint.Month = Month;
            gameTimePoint.Day = Day;
            gameTimePoint.Hour = Hour;
            gameTimePoint.Minute = Minute;
            gameTimePoint.Second = Second;
        }
    }
}
