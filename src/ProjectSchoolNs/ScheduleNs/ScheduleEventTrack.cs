/*
 * Timeline track for ScheduleBlockEventAsset clips, with one enable flag per day from Day1 to
 * Day7; ScheduleInstance reads DayActive to skip the track on inactive days.
 */
using UnityEngine;
using UnityEngine.Timeline;
using FrameworkNs;
using Zennerix.ScheduleSystem;
using System;

namespace ProjectSchoolNs.ScheduleNs
{
    [TrackColor(0.000f, 0.530f, 0.080f), TrackClipType(typeof(ScheduleBlockEventAsset))]
    [Serializable]
    public class ScheduleEventTrack : TrackAsset, IDayActive
    {
        public bool Day1 = false;
        public bool Day2 = false;
        public bool Day3 = false;
        public bool Day4 = false;
        public bool Day5 = false;
        public bool Day6 = false;
        public bool Day7 = false;
        private bool[] dayActive = new bool[7];

        /// <summary>
        /// Copies the seven flags into one cached array on every read, so each call returns the
        /// same array and changes made to it are overwritten by the next read.
        /// </summary>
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
