/*
 * Two small professions. Parent has no base schedule and no default mark. President extends
 * Teacher, takes its base schedule from PresidentModule and reports the president job type.
 */
using FrameworkNs;
using ProjectSchoolNs.ScheduleNs;
using System.Runtime.CompilerServices;

namespace ProjectSchoolNs.CharacterNs
{
    public class Parent : CharacterProfession
    {
        public override string JobName => Framework.I18nMgr.GetText("家长");

        public override ScheduleInstance BaseSchedule => null;

        public override CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return CharacterJobType.parent; }
        }

        public override SceneIconElementGroup GetDefualtMark()
        {
            return null;
        }
    }
    public class President : Teacher
    {
        public override string JobName => Framework.I18nMgr.GetText("校长");
        public override ScheduleInstance BaseSchedule => Module<PresidentModule>.Instance.PresidentScheduleBase;

        public override CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return CharacterJobType.president; }
        }
    }
}
