/*
 * Facility condition for a class that fails while the class's lesson plan state is not normal. It
 * listens to the facility's open-state changes and subscribes to lesson-plan changes only while
 * the facility is open and owned by a class. It then re-checks when the changed class is its own.
 * Clicking opens the course panel to edit that class.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class ClassLessonPlanErrorNeeded : FacilityOpenConditions
    {
        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.ClassLessonPlanErrorNeeded;

        public override void OnStart()
        {
            currentFacility.OnOpenStateChanged += OnOpenStateChanged;
        }

        /// <summary>
        /// Reads currentFacility.IsOpen rather than the isOpen argument to decide whether to
        /// subscribe or unsubscribe.
        /// </summary>
        private void OnOpenStateChanged(bool isOpen)
        {
            if (!(currentFacility.organization is Class _cls))
            {
                return;
            }

            if (currentFacility.IsOpen)
            {
                Module<LessonModule>.Instance.OnClassLessonPlanStateChanged += OnClassLessonPlanStateChanged;
            }
            else
            {
                Module<LessonModule>.Instance.OnClassLessonPlanStateChanged -= OnClassLessonPlanStateChanged;
            }
        }

        public override void OnEnd()
        {
            currentFacility.OnOpenStateChanged -= OnOpenStateChanged;

            Module<LessonModule>.Instance.OnClassLessonPlanStateChanged -= OnClassLessonPlanStateChanged;
        }

        private void OnClassLessonPlanStateChanged(Class changedClass)
        {
            if (currentFacility.organization != changedClass)
            {
                return;
            }

            Check();
        }

        /// <summary>
        /// Passes when the facility has no class or the class has no lesson plan; a failing plan
        /// advises (0, 1).
        /// </summary>
        protected override CheckConditionResult CheckCondition()
        {
            bool result = true;
            if (currentFacility.organization is Class cls &&
                Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(cls, out var plan))
            {
                result = plan.ClassLessonPlanState.IsNormal;
            }

            var advice = result ? Vector2Int.one:new Vector2Int(0, 1);
            return new CheckConditionResult(result, advice);
        }

        protected override Sprite OnGetIcon()
        {
            return SpriteTable.GetSprite("I_icon_CourseWarning");
        }

        /// <summary>
        /// Message and tip share the same fixed text, whatever the check result.
        /// </summary>
        protected override string OnGetMessage()
        {
            return I18nMgr.GetText("课程表状态异常");
        }

        protected override string OnGetTips()
        {
            return I18nMgr.GetText("课程表状态异常");
        }

        public override void OnUIClick()
        {
            if (currentFacility.organization is Class cls)
            {
                UI_Main.Instance.CoursePanel.EditClass(cls);
            }
        }
    }
}
