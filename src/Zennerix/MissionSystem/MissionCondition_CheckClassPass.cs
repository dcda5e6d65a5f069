/*
 * Checks the first class in the class list. It compares the number of students whose predicted
 * course progress is at least 0.6 with a target: either the counted class members or passCount. It
 * rechecks whenever lesson schedules change.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using XNode;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;

namespace Zennerix.MissionSystem
{
    public class MissionCondition_CheckClassPass : ConditionNode
    {
        /// <summary>
        /// When true, the target is the class member count minus students flagged ignoreInTutorial.
        /// When false, the target is passCount.
        /// </summary>
        public bool passAll;

        public int passCount;

        protected override string OnGetMissionText()
        {
            // Shows TargetValue, which CheckIsTrue sets, so the text reflects the most recent
            // check.
            return Framework.I18nMgr.GetFormartText("任务项：考试预计状态", "安排课程，使{0}个学生的预计考试状态达标", TargetValue);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<LessonModule>.Instance.OnLessonSchedulesChanged += CheckCondition;
            CheckCondition();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<LessonModule>.Instance.OnLessonSchedulesChanged -= CheckCondition;
        }

        public override bool CheckIsTrue()
        {
            //找到第一个班级
            Class first = Module<OrganizationModule>.Instance.ClassSubModule.ClassList.FirstOrDefault();
            //找不到班级或者班级没有课程计划
            if (!first || !Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(first, out var plan))
            {
                // With no class or no lesson plan, the progress reads 0 of 1 instead of keeping
                // stale numbers.
                CurrentValue = 0;
                TargetValue = 1;
                return false;
            }

            //需要统计不算在内的学生
            int indolenceCount =
                first.ClassMember.GetMembers().Count(m => (m.Job as Student).studentSource.ignoreInTutorial);

            //班级学生数量
            TargetValue = passAll
                ? first.ClassMember.MemberCount - indolenceCount
                : passCount;
            //预计及格学生数量
            CurrentValue = plan.CourseState.CharacterCourseStates.Count(pair => pair.Value.Progress >= 0.6f);
            // For example, 10 members with 2 ignored and passAll set gives a target of 8. Eight
            // course states at 0.6 or above then make this true.
            return CurrentValue >= TargetValue;
        }
    }
}
