/*
 * Pairs a track with the clip list that ScheduleInstance copied from it at construction.
 */
using System.Collections.Generic;
using UnityEngine.Timeline;
using UnityEngine;
using Zennerix.ScheduleSystem;


namespace ProjectSchoolNs.ScheduleNs
{
    public class ScheduleTrackInstance
    {
        public TrackAsset TrackAsset;
        public List<TimelineClip> TimelineClips;
    }
}
