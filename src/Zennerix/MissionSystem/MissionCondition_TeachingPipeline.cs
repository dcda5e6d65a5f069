/*
 * Completes a teaching-plan step chosen by Step. Grade1 and AllGrades listen for classes being
 * assigned to a pipeline and test the grade or the pipeline's class grid. Complete listens for a
 * finished pipeline instead. OnEnd removes exactly the handler that OnStart added, so step must
 * not change while the node runs. Each success jumps straight to the target value rather than
 * counting up.
 */
using ProjectSchoolNs.OrganizationalNs;
using System.Linq;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_TeachingPipeline : ConditionNode
    {
        public enum Step
        {
            Grade1,
            AllGrades,
            Complete,
        }

        public Step step;
        protected override string OnGetMissionText()
        {
            switch(step)
            {
                case Step.Grade1:
                    return FrameworkNs.Framework.I18nMgr.GetText("创建一次教学计划，指定一年级班级");
                case Step.AllGrades:
                    return FrameworkNs.Framework.I18nMgr.GetText("创建一次教学计划，指定一二三年级班级");
                case Step.Complete:
                    return FrameworkNs.Framework.I18nMgr.GetText("创建一次完整的教学计划");
                default:
                    return "";
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            switch(step)
            {
                case Step.Grade1:
                case Step.AllGrades:
                    // Grade1 and AllGrades share one handler, and OnSetClass tells them apart by
                    // step.
                    FrameworkNs.Module<ProjectSchoolNs.TeachingPipelineModule>.Instance.onSetClass += OnSetClass;
                    break;
                case Step.Complete:
                    FrameworkNs.Module<ProjectSchoolNs.TeachingPipelineModule>.Instance.onPipelineComplete += Complete;
                    break;
            }
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            switch(step)
            {
                case Step.Grade1:
                case Step.AllGrades:
                    // This switch must mirror the one in OnStart; otherwise a handler would stay
                    // attached to the module after the node ends.
                    FrameworkNs.Module<ProjectSchoolNs.TeachingPipelineModule>.Instance.onSetClass -= OnSetClass;
                    break;
                case Step.Complete:
                    FrameworkNs.Module<ProjectSchoolNs.TeachingPipelineModule>.Instance.onPipelineComplete -= Complete;
                    break;
            }
        }

        private void OnSetClass(ProjectSchoolNs.TeachingPipeline pipeline, int grade)
        {
            switch(step)
            {
                case Step.Grade1:
                    // Only assigning a grade-1 class counts; for example, setting a grade-2 class
                    // leaves progress unchanged.
                    if(grade == 1) Complete();
                    break;
                case Step.AllGrades:
                    // classes[0..2] hold grades 1-3; each grade must have at least one class.
                    if(pipeline.classes.All(g => g.Any(c => c)))
                        Complete();
                    break;
                default:
                    Complete();
                    break;
            }
        }

        void Complete()
        {
            // Setting CurrentValue to TargetValue marks the step fully done in one go, whatever
            // the target is, before the completion check runs.
            CurrentValue = TargetValue;
            CheckIsCompleted();
        }
    }
}
