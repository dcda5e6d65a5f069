/*
 * Defines a challenge on CommonLevelChallengeBase whose info adds 1 to its value each time the
 * student sub-module reports a newly added student. The handler is attached after the base setup
 * and removed before the base shutdown.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;


namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class RecruitStudentChallenge : CommonLevelChallengeBase<RecruitStudentChallenge.Info>
    {
        public class Info : CommonLevelInfoBase<RecruitStudentChallenge>
        {
            public override string Name => Framework.I18nMgr.GetText("新录取学生人数", null);

            protected override void OnSetup()
            {
                // The base setup runs first, so the base state exists before any student event can
                // call AddValue.
                base.OnSetup();
                Module<CharacterModule>.Instance.StudentSubModule.OnStudentAdded += OnStudentAdded;
            }

            protected override void OnShutdown()
            {
                // The handler is detached before the base shutdown, so no student event reaches
                // the info after that point.
                Module<CharacterModule>.Instance.StudentSubModule.OnStudentAdded -= OnStudentAdded;
                base.OnShutdown();
            }

            private void OnStudentAdded(CharacterEntity characterEntity)
            {
                AddValue(1);
            }
        }
    }
}
