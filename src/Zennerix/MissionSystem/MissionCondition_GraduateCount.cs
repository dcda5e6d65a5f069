/*
 * Tracks the school's total graduate count against a fixed target, so graduates who existed before
 * the mission began also count. OnStart sets the target and subscribes CheckCondition to
 * graduate-count changes, then checks once so existing graduates are picked up at once. The
 * OnCheckCondition override copies ExaminationModule's current GraduateCount into CurrentValue
 * each time.
 */
using FrameworkNs;
using ProjectSchoolNs.ExamNs;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 毕业生一共有N个
    /// </summary>
    public class MissionCondition_GraduateCount: ConditionNode
    {
        public int GraduateCount;
        
        protected override void OnStart() {

            base.OnStart();
            Module<ExaminationModule>.Instance.OnGraduateCountChanged += CheckCondition;
            TargetValue = GraduateCount;
            CheckCondition();

        }


        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            CurrentValue = Module<ExaminationModule>.Instance.GraduateCount;
        }

        protected override void OnEnd() {
            Module<ExaminationModule>.Instance.OnGraduateCountChanged -= CheckCondition;

            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return string.Format(FrameworkNs.Framework.I18nMgr.GetText("毕业{0}个学生"),GraduateCount);
        }
    }
}
