/*
 * Profession whose display data comes from its config. The title text is the job name and the
 * configured mark is the default mark. Each read of BaseSchedule resolves the stored Schedule
 * through the NPC sub-module. It opts out of generic serialization.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ScheduleNs;
using System.Runtime.CompilerServices;

namespace ProjectSchoolNs.CharacterNs
{
    public class NPC : CharacterProfession
    {
        public I18nText NpcTitleI18n;

        public I18nText NpcCommentI18n;

        public Schedule NPCSchedule;

        public SceneIconElementGroup DefualtMark;

        public override string JobName => NpcTitleI18n.GetText();
        
        public override bool UseGenericSerialization => false;

        public override SceneIconElementGroup GetDefualtMark()
        {
            return DefualtMark;
        }

        public override CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return CharacterJobType.npc; }
        }
        public override ScheduleInstance BaseSchedule => Module<CharacterModule>.Instance.NpcSubModule.GetSchedule(NPCSchedule);
    }
}
