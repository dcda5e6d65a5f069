/*
 * Measures how much of a class timetable the player has filled in for any one class, and reports
 * the best class as progress. With allSchedule it counts filled normal lesson slots across the
 * whole plan against 20. Otherwise it counts filled normal slots on day index against 4. Every
 * lesson-schedule change re-runs CheckCondition, and the OnCheckCondition override recomputes both
 * CurrentValue and the fraction that GetProgress returns.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_PlaneClassSchedule : ConditionNode
    {
        /// <summary>
        /// Best class's filled count divided by the target, recomputed on each check and returned
        /// by the GetProgress override.
        /// </summary>
        private float progress;

        public bool allSchedule;
        
        /// <summary>
        /// 1-based day number; it is shifted to a 0-based day when slots are fetched.
        /// </summary>
        [Range(1,6)]
        public int index;
        public override bool ShowProgressText
        {
            get
            {
                // Progress text is shown only for the whole-week goal.
                return allSchedule;
            }
        }

        protected override string OnGetMissionText()
        {
            var classes = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            // With no classes yet, the text asks the player to build a class first.
            if (classes.Count > 0)
            {
                if (allSchedule)
                {
                    return Framework.I18nMgr.GetText("任务项：安排一周课程", "为任意班级安排一周课程");
                }
                else
                {
                    return Framework.I18nMgr.GetFormartText("任务项：安排某一天课程", "为任意班级安排第{0}天课程",index);
                }
            }
            else
            {
                return Framework.I18nMgr.GetText("建造班级并安排课程");
            }
        }

        protected override void OnTrace() {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UIPanelsCollecter.GetPanel("课程编排面板V2"));
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(0.1f, true, () =>
            {
                CommonUIToolKit.AddPromptBox("日程按钮");
            });
            
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<LessonModule>.Instance.OnLessonSchedulesChanged += CheckCondition;
            // These targets match the caps and divisors used in OnCheckCondition.
            TargetValue = allSchedule ? 20 : 4;
            CheckCondition();
        }
        
        protected override void OnEnd() {
            base.OnEnd();
            Module<LessonModule>.Instance.OnLessonSchedulesChanged -= CheckCondition;
        }

        public override float GetProgress()
        {
            return this.progress;
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            
            // Both values are reset first, so an empty class list reports 0 instead of a stale
            // result.
            this.progress = 0;
            
            this.CurrentValue = 0;

            if (Module<OrganizationModule>.Instance.ClassSubModule.ClassList.Count == 0)
            {
                return;
            }
            var classes = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;

            if (allSchedule)
            {
                // Keeps the highest count across classes and stops early once a class reaches 20.
                // Example: classes with 12 and 20 filled slots give CurrentValue 20 and progress
                // 1.0.
                int max = -1;
                for (var i = 0; i < classes.Count; i++)
                {
                    var classX = classes[i];
                    var count = GetClassLessonScheduleProgress(classX);
                    if (count > max)
                    {
                        max = count;
                        if(max >= 20) break;
                    }
                }

                this.progress = max / 20f;
                this.CurrentValue = max;
            }
            else
            {
                int max = -1;
                for (var i = 0; i < classes.Count; i++)
                {
                    var classX = classes[i];
                    var count = GetClassLessonScheduleProgressByDay(classX);
                    if (count > max)
                    {
                        max = count;
                        if(max >= 4) break;;
                    }
                }
                // Example: if the best class has 3 filled slots on the chosen day, CurrentValue is
                // 3 and progress is 0.75.
                this.progress = max / 4f;
                this.CurrentValue = max;
            }
            

        }

        private int GetClassLessonScheduleProgressByDay(Class curClass)
        {
            // A class without a lesson plan counts as 0 filled slots.
            if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(curClass, out var plan))
            {
                return 0;
            }

            // index is 1-based, so index 1 reads day 0.
            var lessonSlotsByDay = plan.GetLessonSlotsByDay(index - 1);
            int count = 0;
            for (var j = 0; j < lessonSlotsByDay.Length; j++)
            {
                var slot = lessonSlotsByDay[j];
                // Only slots of type Normal whose active layer is set are counted; other slot
                // types are skipped.
                if (slot.SlotType == ClassLessonSlotMask.Normal && slot.ActiveLayer.IsSet)
                {
                    count++;
                }
            }

            return count;
            
        }
        private int GetClassLessonScheduleProgress(Class curClass)
        {
            if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(curClass, out var plan))
            {
                return 0;
            }

            var lessonSlots = plan.LessonSlots;
            int count = 0;
            for (var j = 0; j < lessonSlots.Length; j++)
            {
                if (lessonSlots[j].SlotType == ClassLessonSlotMask.Normal &&
                    lessonSlots[j].ActiveLayer.IsSet)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
