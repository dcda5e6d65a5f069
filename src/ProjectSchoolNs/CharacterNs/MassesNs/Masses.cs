/*
 * Profession attached to crowd characters: it reports the masses job type, shows no default scene
 * mark, and gets its base schedule from the masses sub-module using the attached config.
 */
using FrameworkNs;
using ProjectSchoolNs.ScheduleNs;

using System.Runtime.CompilerServices;

using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.MassesNs
{
    [System.Serializable]
    public class Masses : CharacterProfession
    {
        public MassesConfig config;
        /// <summary>
        /// Null when config is null; characters that share a config id share one cached schedule
        /// instance.
        /// </summary>
        public override ScheduleInstance BaseSchedule => Module<CharacterModule>.Instance.MassesSubModule.GetSchedule(config);
        public override string JobName { get; }

        public override SceneIconElementGroup GetDefualtMark()
        {
            return null;
        }

        public override CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return CharacterJobType.masses;
            }
        }
    }
}
