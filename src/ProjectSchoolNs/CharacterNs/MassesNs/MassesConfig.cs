/*
 * Asset describing one kind of crowd character: the id under which the sub-module indexes it and
 * caches its schedule, the schedule itself, and generators for appearance and names.
 */
using FrameworkNs;
using ProjectSchoolNs.ScheduleNs;

using Sirenix.OdinInspector;

using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.MassesNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/MassesConfig")]
    public class MassesConfig : SerializedScriptableObject
    {
        [UniqueId]
        public long id;

        public Schedule schedule;


        public CharacterAppearanceGenerationConfig GenConfig;
        public RandomNameConfig nameConfig;
    }
}
