/*
 * Timeline track for ScheduleBlockAsset clips, active on the days flagged Day1 to Day7, that can
 * bind to a job slot by track name and filter members by conditionMask.
 */
using UnityEngine;
using UnityEngine.Timeline;
using FrameworkNs;
using Zennerix.ScheduleSystem;
using System;

namespace ProjectSchoolNs.ScheduleNs
{
    [TrackColor(0.000f, 0.530f, 0.080f), TrackClipType(typeof(ScheduleBlockAsset))]
    [Serializable]
    public class ScheduleTrack : TrackAsset, IDayActive
    {
        /// <summary>
        /// When true, ScheduleInstance applies the track only to the job slot whose key equals the
        /// track name.
        /// </summary>
        public bool UseNameToJobSlot = true;
        public string conditionMask;
        /// <summary>
        /// Unset flags default to false, so a new track is active on no day.
        /// </summary>
        public bool Day1;
        public bool Day2;
        public bool Day3;
        public bool Day4;
        public bool Day5;
        public bool Day6;
        public bool Day7;
        private bool[] dayActive = new bool[7];

        public bool[] DayActive
        {
            get
            {
                dayActive[0] = Day1;
                dayActive[1] = Day2;
                dayActive[2] = Day3;
                dayActive[3] = Day4;
                dayActive[4] = Day5;
                dayActive[5] = Day6;
                dayActive[6] = Day7;
                return dayActive;
            }
        }
    }
}
