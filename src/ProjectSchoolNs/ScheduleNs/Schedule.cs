/*
 * Timeline asset type for schedules, creatable from the asset menu; ScheduleInstance takes it as a
 * TimelineAsset and reads its tracks.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Sirenix.OdinInspector;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs.ScheduleNs
{
    [CreateAssetMenu(fileName = "ScheduleOverWrider", menuName = "DataTable/GamePlay/ScheduleSystem/Schedule")]
    public class Schedule : TimelineAsset
    {

    }


}
