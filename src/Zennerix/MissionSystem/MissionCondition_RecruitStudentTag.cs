/*
 * Completes the mission condition when a student recruited while it is active carries the selected
 * tag. OnStart subscribes CheckStudent to the recruit event and OnEnd removes it, so students
 * recruited before the start are never examined.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TagBuffNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class MissionCondition_RecruitStudentTag :
    ConditionNode
    {
        [TagSelecter]
        public long tag;
        protected override string OnGetMissionText()
        {
            return null;
        }
        protected override void OnStart()
        {
            base.OnStart();
            Module<CharacterModule>.Instance.
                StudentRecruitSubModule.onRecruitStudent += CheckStudent;
        }
        protected override void OnEnd()
        {
            base.OnEnd();
            Module<CharacterModule>.Instance.
               StudentRecruitSubModule.onRecruitStudent -= CheckStudent;
        }
        private void CheckStudent(Student obj)
        {
            // A single matching recruit sets CurrentValue to TargetValue at once, whatever the
            // target is.
            if (obj.CharacterEntity.CharacterInfo.Tags.ContainsKey(tag))
            {
                CurrentValue = TargetValue;
                CheckIsCompleted();
            }
        }
    }
}
