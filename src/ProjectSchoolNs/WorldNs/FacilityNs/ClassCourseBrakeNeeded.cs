/*
 * Facility condition for a class's room that fails when the class's current lesson cannot start.
 * It also fails when the course has reached full progress and the next course in the same category
 * list is still locked. It is re-checked when the lesson module gives knowledge or ends a lesson
 * for a base course in this facility. The message, icon and tip builders repeat the same lookups
 * but only answer while the class is in a normal lesson state, whereas CheckCondition looks at any
 * lesson context. Each failed check also raises the static OnCouresBlock event with the facility
 * owner.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class ClassCourseBrakeNeeded : FacilityOpenConditions
    {
        /// <summary>
        /// Static, so subscribers hear about blocked courses from every instance of this condition.
        /// </summary>
        public static Action<Organization> OnCouresBlock;

        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.ClassCourseBrakeNeeded;

        public override void OnStart()
        {
            base.OnStart();
            Module<LessonModule>.Instance.onGiveKnowledge += CheckLesson;
            Module<LessonModule>.Instance.OnEndLesson += CheckLesson;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            Module<LessonModule>.Instance.onGiveKnowledge -= CheckLesson;
            Module<LessonModule>.Instance.OnEndLesson -= CheckLesson;
        }

        /// <summary>
        /// Ignores lessons from other facilities and lessons without a base course.
        /// </summary>
        private void CheckLesson(Lesson lesson)
        {
            if (lesson.CurClass.MapFacility != currentFacility)
            {
                return;
            }
            if (lesson.Course != null && lesson.Course.courseType == CourseType.BaseCourse)
            {
                Check();
            }
        }

        /// <summary>
        /// Gives no message while the condition holds, when the facility does not belong to a
        /// class, or when the class is not in a normal lesson. Start errors collected by
        /// CheckCanSart are listed one per line, each prefixed with a dash. Example for the
        /// locked-course branch: with courses A, B, C in the category, a lesson on A at progress 1
        /// with B locked returns the unlock prompt, while a lesson on C never does because 2 + 1 is
        /// not below 3.
        /// </summary>
        protected override string OnGetMessage()
        {
            if (IsTrue)
            {
                return null;
            }

            if (!(currentFacility?.organization is Class cls))
            {
                return null;
            }

            if (!Module<LessonModule>.Instance.TryGetLessonStataContextByClass(cls, out var context) || context.State is not LessonState.NormalLesson)
            {
                return null;
            }

            var lesson = context.Lesson;
            string errorMsg = null;
            HashSet<string> errorInfos = new();
            if (!lesson.CheckCanSart(errorInfos))
            {
                errorMsg = I18nMgr.GetText("当前课程无法进行：") + "\n";
                foreach (string ei in errorInfos)
                {
                    errorMsg += "- " + ei + "\n";
                }
                return errorMsg;
            }

            var courseList = Module<LessonModule>.Instance.GetCourseListFromCatgory(lesson.Course.categoryType);
            var lessonIndex = courseList.IndexOf(lesson.Course);
            if (lesson.progress >= 1 && lessonIndex + 1 < courseList.Count && !Module<LessonModule>.Instance.CheckCourseIsUnlock(courseList[lessonIndex + 1]))
            {
                if (lesson.progress >= 1)
                {
                    return I18nMgr.GetText("现有课程已经全部上完，请解锁新的课程");
                }
                else
                {
                    return I18nMgr.GetText("课程进度达到授课方针，请解锁新的课程");
                }
            }

            return null;
        }

        /// <summary>
        /// Same gating as the message but without the IsTrue check: a block icon when the lesson
        /// cannot start, a finish icon when the next course is locked after full progress.
        /// </summary>
        protected override Sprite OnGetIcon()
        {
            if (!(currentFacility?.organization is Class cls))
            {
                return null;
            }

            if (!Module<LessonModule>.Instance.TryGetLessonStataContextByClass(cls, out var context) || context.State is not LessonState.NormalLesson)
            {
                return null;
            }

            var lesson = context.Lesson;
            if (!lesson.CheckCanSart())
            {
                return SpriteTable.GetSprite("I_icon_CourseBlock");
            }

            var courseList = Module<LessonModule>.Instance.GetCourseListFromCatgory(lesson.Course.categoryType);
            var lessonIndex = courseList.IndexOf(lesson.Course);
            if (lesson.progress >= 1 && lessonIndex + 1 < courseList.Count && !Module<LessonModule>.Instance.CheckCourseIsUnlock(courseList[lessonIndex + 1]))
            {
                if (lesson.progress >= 1)
                {
                    return SpriteTable.GetSprite("I_icon_CourseFinish");
                }
                else
                {
                    return SpriteTable.GetSprite("I_icon_CourseBlock");
                }
            }

            return null;
        }

        /// <summary>
        /// Tip counterpart of OnGetMessage with its own texts; unlike the message, it does not
        /// check IsTrue first.
        /// </summary>
        protected override string OnGetTips()
        {
            if (!(currentFacility?.organization is Class cls))
            {
                return null;
            }

            if (!Module<LessonModule>.Instance.TryGetLessonStataContextByClass(cls, out var context) || context.State is not LessonState.NormalLesson)
            {
                return null;
            }

            var lesson = context.Lesson;
            HashSet<string> errorInfos = new();
            if (!lesson.CheckCanSart(errorInfos))
            {
                string errorMsg = I18nMgr.GetText("当前课程无法进行：") + "\n";
                foreach (string ei in errorInfos)
                {
                    errorMsg += "- " + ei + "\n";
                }
                return errorMsg;
            }

            var courseList = Module<LessonModule>.Instance.GetCourseListFromCatgory(lesson.Course.categoryType);
            var lessonIndex = courseList.IndexOf(lesson.Course);
            if (lesson.progress >= 1 && lessonIndex + 1 < courseList.Count && !Module<LessonModule>.Instance.CheckCourseIsUnlock(courseList[lessonIndex + 1]))
            {
                if (lesson.progress >= 1)
                {
                    return I18nMgr.GetText("没有更多课程可以进行，请解锁新的课程");
                }
                else
                {
                    return I18nMgr.GetText("出现了课程进度卡顿，还没有解锁更多可以进行的该类型课程");
                }
            }

            return null;
        }

        /// <summary>
        /// Passes whenever an input is missing: no class, no lesson context, no lesson or course,
        /// or an empty course list.
        /// </summary>
        protected override CheckConditionResult CheckCondition()
        {
            if (!(currentFacility?.organization is Class cls))
            {
                return new CheckConditionResult(true, Vector2Int.one);
            }

            if (!Module<LessonModule>.Instance.TryGetLessonStataContextByClass(cls, out var context))
            {
                return new CheckConditionResult(true, Vector2Int.one);
            }

            var lesson = context.Lesson;
            if (lesson == null || lesson.Course == null)
            {
                return new CheckConditionResult(true, Vector2Int.one);
            }

            bool result = true;
            Vector2Int advice = new Vector2Int(1, 1);
            var courseList = Module<LessonModule>.Instance.GetCourseListFromCatgory(lesson.Course.categoryType);
            if (courseList == null || courseList.Count <= 0)
            {
                return new CheckConditionResult(true, Vector2Int.one);
            }

            // A course absent from the list gives index -1, so the next-course check below then
            // looks at the first course in the list.
            var lessonIndex = courseList.IndexOf(lesson.Course);
            if (!lesson.CheckCanSart())
            {
                // A start failure advises (1, 1) and a locked next course advises (0, 1); both
                // notify OnCouresBlock on every failing check.
                result = false;
                advice = new Vector2Int(1, 1);
                OnCouresBlock?.Invoke(currentFacility.Owner);
            }
            else if (lesson.progress >= 1 && lessonIndex + 1 < courseList.Count && !Module<LessonModule>.Instance.CheckCourseIsUnlock(courseList[lessonIndex + 1]))
            {
                result = false;
                advice = new Vector2Int(0, 1);
                OnCouresBlock?.Invoke(currentFacility.Owner);
            }

            lesson = null;

            return new CheckConditionResult(result, advice);
        }

        /// <summary>
        /// Selects the facility owner on the map and opens the inspector's data page.
        /// </summary>
        public override void OnUIClick()
        {
            Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(currentFacility.Owner);
            UINs.ObjectInspectorPanel.Instance.organizationInspector.SelectPage(UINs.OrganizationInspector.DataPageIndex);
        }
    }
}
