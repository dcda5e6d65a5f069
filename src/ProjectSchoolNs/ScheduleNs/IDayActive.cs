/*
 * Contract exposing a bool array of active days.
 */
using UnityEngine;

namespace ProjectSchoolNs.ScheduleNs
{
    public interface IDayActive
    {
        bool[] DayActive { get;}
    }
}
