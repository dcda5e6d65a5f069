/*
 * Defines the cat job. Every cat reads its schedule from the cat sub-module's single shared base
 * schedule, not from a per-cat schedule. It returns false for UseGenericSerialization, has no
 * default scene mark, and reports the cat job type.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.ScheduleNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class Cat : CharacterProfession
    {
        public float friendliness;
        public SpecialCatConfig specialCatConfig;

        public override ScheduleInstance BaseSchedule => Module<CharacterModule>.Instance.CatSubModule.BaseSchedule;
        public override string JobName { get; }

        public override bool UseGenericSerialization => false;

        public override SceneIconElementGroup GetDefualtMark() => null;
        public override CharacterJobType JobType => CharacterJobType.cat;
    }
}
