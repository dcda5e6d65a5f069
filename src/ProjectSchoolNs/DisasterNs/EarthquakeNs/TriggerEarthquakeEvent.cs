/*
 * Mission event effects that drive the earthquake module. TriggerEarthquakeEvent enables
 * earthquakes and starts one at the event position with a fixed magnitude, ignoring range.
 * EnableEarthquakeEvent sets whether automatic forecasts run and, when enabling with a positive
 * magnitude, also starts one at once at a random player point.
 */
using System;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.EarthquakeNs;
using UnityEngine;

namespace ProjectSchoolNs.DisasterNs.EarthquakeNs
{
    [Serializable]
    public class TriggerEarthquakeEvent : PositionEventEffect
    {
        public float magnitude;

        public override void Invoke(Vector3 position, float range)
        {
            Module<DisasterModule>.Instance.EarthquakeModule.enabled = true;
            Module<DisasterModule>.Instance.EarthquakeModule.TriggerEarthquake(position, magnitude);
        }
    }

    [Serializable]
    public class EnableEarthquakeEvent : GameEvent
    {
        public bool enable;
        [Tooltip(">0则立即触发一次")] public float magnitude;

        public override void Invoke()
        {
            Module<DisasterModule>.Instance.EarthquakeModule.enabled = enable;
            if (enable && magnitude > 0)
            {
                Module<DisasterModule>.Instance.EarthquakeModule.TriggerEarthquakeRandomPos(magnitude);
            }
        }
    }
}
