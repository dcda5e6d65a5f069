/*
 * Tracks how far a course has been taught against the required fraction in Progress. The check
 * uses either the class with classId or the best progress of course across all classes. It stores
 * the ratio in currentProgress for GetProgress, hides the progress text, and sets CurrentValue to
 * 1 once the ratio reaches 1. It rechecks after each finished lesson, and OnTrace selects the
 * class's facility on the map.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using System.Linq;
using UnityEngine;
using XNode;
using ProjectSchoolNs.WorldNs;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidthAttribute(500)]
    public class MissionCondition_CheckClassSubjectFinish : ConditionNode
    {
        /// <summary>
        /// Achieved progress divided by Progress; a value of 1 or more means the condition is met.
        /// </summary>
        private float currentProgress = 0;

        public bool anyclass;

        public long classId;

        /// <summary>
        /// Required fraction. The text multiplies it by 100, so 0.5 shows as 50.
        /// </summary>
        public float Progress;

        public bool anyCourse;

        public Course course;

        public override bool ShowProgressText => false;

        protected override string OnGetMissionText()
        {
            if (anyCourse)
            {
                float maxprogress = -1;
                foreach (Class curClass in Module<OrganizationModule>.Instance.ClassSubModule.ClassList)
                {
                    maxprogress = Mathf.Max(maxprogress, curClass.GetCourseProgress(course));
                }

                // This text shows only the required percentage; it names no class or course.
                return Framework.I18nMgr.GetFormartText("将任意班级的任意课程授课率达到X%", "将任意班级的任意课程授课率达到{0}%",
                    (Progress * 100).ToString());
            }
            else
            {
                if (Module<OrganizationModule>.Instance.TryGetOrgainzation<Class>(classId, out Class curClass))
                {
                    return Framework.I18nMgr.GetFormartText("将X班的X授课率达到X%", "将{0}的{1}授课率达到{2}%",
                        curClass.GetName(), course.GetCourseName(), (Progress * 100).ToString());
                }
                else
                {
                    // Used when the class id resolves to no class; the raw classId is shown in
                    // place of a class name.
                    return Framework.I18nMgr.GetFormartText("将X班的X授课率达到X%", "将{0}的{1}授课率达到{2}%",
                        classId, course.GetCourseName(), (Progress * 100).ToString());
                }
            }
        }

        public override float GetProgress()
        {
            return currentProgress;
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            if (anyCourse)
            {
                // Starting at -1 means that with no classes the ratio comes out negative, or
                // -Infinity when Progress is 0, so the condition is not met.
                float maxprogress = -1;
                foreach (Class curClass in Module<OrganizationModule>.Instance.ClassSubModule.ClassList)
                {
                    maxprogress = Mathf.Max(maxprogress, curClass.GetCourseProgress(course));
                }

                // A zero over zero division would give NaN, so this case is treated as met.
                // Achieved progress above 0 with Progress at 0 gives +Infinity, which is also met.
                if (maxprogress == 0 && Progress == 0)
                {
                    currentProgress = 1;
                }
                else
                {
                    // For example, Progress 0.5 and a best class progress of 0.4 give 0.8, which
                    // is not yet met.
                    currentProgress = maxprogress / Progress;
                }
            }
            else
            {
                if (!Module<OrganizationModule>.Instance.TryGetOrgainzation<Class>(classId, out Class curClass))
                {
                    // An unknown classId counts as no progress.
                    currentProgress = 0;
                }
                else if (curClass.GetCourseProgress(course) == 0 && Progress == 0)
                {
                    currentProgress = 1;
                }
                else
                {
                    currentProgress = curClass.GetCourseProgress(course) / Progress;
                }
            }

            // CurrentValue is only ever raised to 1 here. A lower ratio never sets it back.
            if (currentProgress >= 1)
            {
                CurrentValue = 1;
            }
        }

        protected override void OnTrace()
        {
            // Tracing only applies to a specific class. In anyCourse mode it does nothing.
            if (!anyCourse)
            {
                if (!Module<OrganizationModule>.Instance.TryGetOrgainzation<Class>(classId, out Class curClass))
                {
                    return;
                }

                if (curClass.MapFacility != null)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curClass.MapFacility);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<LessonModule>.Instance.OnLessonfinish += OnLessonfinish;
            CheckCondition();
        }

        protected override void OnEnd()
        {
            Module<LessonModule>.Instance.OnLessonfinish -= OnLessonfinish;
            base.OnEnd();
        }

        /// <summary>
        /// The class and course arguments are ignored, so any finished lesson triggers a full
        /// recheck.
        /// </summary>
        private void OnLessonfinish(Class curClass, Course course)
        {
            CheckCondition();
        }
    }
}
