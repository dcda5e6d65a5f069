/*
 * Shows a class's lesson-plan summary: efficiency, member, abnormal and normal counts, target
 * majors ranked by student count, one study-status row per student plus empty seats up to
 * capacity, and the teacher view. AfterChangeData and BeforeChangeData attach and detach refresh
 * handlers on the plan's course state and class membership, while OnEnable and OnDisable do the
 * same for the lesson module's events. When a course is configured into a slot, OnConfigCourse
 * runs two frames later and flies category icons from the slot block to the status rows of
 * students who need that category. It relies on RefreshUI having cached the schedule UI and
 * created those rows.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UtilitiesNs;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class ClassLessonPlanSettingsUIV2 : DataUIBase<ClassLessonPlan>
    {
        [SerializeField] AmbitionUIElement ambitionUIElementPrefab;
        [SerializeField] Transform ambitionUIElementRoot;
        [SerializeField] GameObject emptyAmbitionUIElementGo;
        [SerializeField] GameObject ambitionUIElementRoottGo;
        [SerializeField] TMP_Text studentCountTxt;

        [SerializeField] TMP_Text abnormalCountTxt;
        [SerializeField] TMP_Text normalCountTxt;

        [SerializeField] StudentStudyStatusUIElement studentStudyStatuesUIElementPrefab;
        [SerializeField] Transform studentStudyStatuesUIElementRoot;

        [SerializeField] TMP_Text efficiencyTxt;
        [SerializeField] RedPointDisplay unPassRedPointDisplay;

        /// <summary>
        /// Rows are created in RefreshUI; OnConfigCourse addresses them by position in the class's
        /// student order.
        /// </summary>
        [NonSerialized] public SimpleElementContainer<StudentStudyStatusUIElement> studentStudyStatuesUIElements;

        SimpleElementContainer<AmbitionUIElement> ambitionUIElements;
        Class curClass;
        ClassLessonPlanUI planUI;

        [SerializeField] ClassCategoryTeacherView teacherViews;
        /// <summary>
        /// Orders (major, count) pairs by count ascending; RefreshTargetMajorList walks the sorted
        /// list from the end, so the largest group comes first.
        /// </summary>
        static readonly Comparison<(TargetMajorItem field1, int)> targetMajorItemComparison = ComparerUtil.CreateComparison<(TargetMajorItem field1, int), int>(t => t.Item2);
        protected override void OnEnable()
        {
            base.OnEnable();
            // Paired with the removals in OnDisable, so an inactive panel is taken off the
            // module's events.
            Module<LessonModule>.Instance.OnLessonSchedulesChanged += RefreshUI;
            Module<LessonModule>.Instance.OnConfigCourse += DelayConfigCourse;
        }

        protected override void OnDisable()
        {
            Module<LessonModule>.Instance.OnLessonSchedulesChanged -= RefreshUI;
            Module<LessonModule>.Instance.OnConfigCourse -= DelayConfigCourse;
            base.OnDisable();
        }
        protected override void BeforeChangeData(ClassLessonPlan oldData)
        {
            base.BeforeChangeData(oldData);

            if (oldData is null) return;
            // Cleared here; AfterChangeData sets the name again only when the new plan has a
            // class.
            unPassRedPointDisplay.FullName = null;
            if (oldData.CourseState != null)
            {
                oldData.CourseState.OnRefresh -= RefreshUI;
            }
            if (oldData.CurClass != null && oldData.CurClass.ClassMember != null)
            {
                oldData.CurClass.ClassMember.OnMemberChanged -= RefreshUI;
            }
        }

        void DelayConfigCourse(CategoryType categoryType, int index)
        {
            // Defers the work by two frames under a scope tied to game destruction; the block and
            // its course are read when the call fires, not now.
            Singleton<FrameworkNs.TimerManager>.Instance.AddDelayFrameCall(2, () => OnConfigCourse(categoryType, index),
                TimerScope.OnGameDestroy);
        }
        void OnConfigCourse(CategoryType categoryType, int index)
        {
            if (GenericData is null || planUI == null) return;
            // The index from the event is a position in the schedule's slot blocks.
            var block = planUI.LessonSlotBlocks[index];
            var course = block.LessonSlot.ActiveLayer.GetPreviewOrCourse();
            if (course == null) return;
            if (!FrameworkNs.Module<LessonModule>.Instance.CheckCourseIsUnlock(course)) return;
            var iconEmitter = ObjectTable.GetUIDataInstanceComponment<FlyIconEmitter>(
                "CourseFlyEmitter", UILayer.MiddleUI);
            // The emitter holds one child per category, named after the enum value; that child is
            // the prefab for every icon.
            var childGo = iconEmitter.transform.Find(categoryType.ToString());

            using (CollectionPool.GetCollectionScope<List<FlyIconEmitter.FlyIconTemplate>>(out var templates))
            {
                // curIndex advances for each student before the value test, so a skipped student
                // still uses up a position in the status-row list.
                int curIndex = -1;
                foreach (var character in curClass.ClassMember.Characters)
                {
                    if (character == null) continue;
                    if (character.Job is not Student student) continue;
                    var nextSmoothLevel = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
                    // Example: a requirement of 4 for the category with a next smooth level of 3
                    // gives 4 * (3 / 3.0) = 4, so an icon flies; a requirement of 0 gives 0 and
                    // the student is skipped.
                    var value = student.TargetMajor.FinalrequirementStruct.GetValueFromType(categoryType) *
                        (nextSmoothLevel / 3.0f);
                    curIndex++;
                    if (value <= 0)
                    {
                        continue;
                    }
                    templates.Add(new FlyIconEmitter.FlyIconTemplate
                    {
                        alpha = 1,
                        value = 1,
                        prefab = childGo.gameObject,
                        to = studentStudyStatuesUIElements.Elements[curIndex].transform
                    });
                }
                // ToArray copies the templates out before the pooled list is returned at the end
                // of the using block.
                iconEmitter.templates = templates.ToArray();
                iconEmitter.from = block.transform;
                // Every icon is emitted with a value of 1, one value per template.
                var values = new float[templates.Count];
                Array.Fill(values, 1);
                iconEmitter.Emit(values);
                // The emitter was created for this flight and is destroyed once the flight
                // completes.
                iconEmitter.OnFlyCompleted += () => Destroy(iconEmitter.gameObject);
            }
        }

        protected override void AfterChangeData(ClassLessonPlan newData)
        {
            base.AfterChangeData(newData);
            if (newData is null) return;
            if (newData.CurClass != null)
            {
                unPassRedPointDisplay.FullName = $"ClassSchedule.S.{newData.CurClass.Id}.UnPassExam";
            }
            if (newData.CourseState != null)
            {
                // Removing before adding keeps a single subscription when the same plan is set
                // again.
                newData.CourseState.OnRefresh -= RefreshUI;
                newData.CourseState.OnRefresh += RefreshUI;
            }
            if (newData.CurClass != null && newData.CurClass.ClassMember != null)
            {
                newData.CurClass.ClassMember.OnMemberChanged -= RefreshUI;
                newData.CurClass.ClassMember.OnMemberChanged += RefreshUI;
            }
        }

        protected override void RefreshUI(ClassLessonPlan data)
        {
            if (data is null) return;
            // Cached for OnConfigCourse and the teacher view.
            planUI = UI_Main.Instance.CoursePanel.ClassScheduleUI.ClassLessonPlanUI;
            curClass = data.CurClass;
            if (curClass is null) return;
            var courseState = data.CourseState;
            if (courseState is null) return;
            int count = courseState.MemberCount;
            int maxCount = courseState.MaxMemberCount;

            RefreshTargetMajorList(curClass);
            //平均单日效率
            float efficiency = curClass.efficiency;
            efficiencyTxt.text = TextUtil.Percent(efficiency);

            studentCountTxt.text = count.ToString();

            abnormalCountTxt.text = courseState.AbnormalCount.ToString();
            // Normal is the member count minus the abnormal count, e.g. 30 members with 4 abnormal
            // shows 26.
            normalCountTxt.text = (count - courseState.AbnormalCount).ToString();
            studentStudyStatuesUIElements ??= new SimpleElementContainer<StudentStudyStatusUIElement>(OnCreateStudentStudyStatusUIElement);
            using (var scope = studentStudyStatuesUIElements.InitVisibleElementByScope())
            {
                // When no leading major is found, every seat up to capacity is shown empty and the
                // student rows and teacher view are skipped; the return is inside the using, so
                // the scope is still disposed.
                if (!Module<LessonModule>.Instance.TryGetMaxMajor(data.CurClass.ClassMember.Characters, out CharacterEntity maxStudent, out TargetMajorItem targetMajorItem))
                {
                    for (int i = 0; i < maxCount; i++)
                    {
                        var uiElement = scope.TakeOne(false);
                        uiElement.SetEmpty();
                        uiElement.gameObject.SetActive(true);
                    }
                    return;
                }
                RefreshMajorInfo();

                foreach (var character in curClass.ClassMember.Characters)
                {
                    // Only characters with an entry in the course state get a row.
                    if (courseState.CharacterCourseStates.TryGetValue(character.Id, out var cs))
                    {
                        var uiElement = scope.TakeOne(false);
                        uiElement.SetData(character.Job as Student, cs);
                        uiElement.gameObject.SetActive(true);
                    }
                }
                // Empty seats start at the course state's member count, e.g. 28 members out of 30
                // adds two empty rows.
                for (int i = count; i < maxCount; i++)
                {
                    var uiElement = scope.TakeOne(false);
                    uiElement.SetEmpty();
                    uiElement.gameObject.SetActive(true);
                }
            }
        }

        void RefreshTargetMajorList(Class curClass)
        {
            if (ambitionUIElements is null)
            {
                ambitionUIElements = new SimpleElementContainer<AmbitionUIElement>(ambitionUIElementPrefab, ambitionUIElementRoot);
            }
            // A using declaration, so the scope is also disposed on every early return below.
            using var scope = ambitionUIElements.InitVisibleElementByScope();
            // An empty class shows the placeholder instead of the list.
            if (curClass.ClassMember.Characters.Count <= 0)
            {
                emptyAmbitionUIElementGo.SetActive(true);
                ambitionUIElementRoottGo.SetActive(false);
                return;
            }
            using (CollectionPool.GetCollectionScope<List<(TargetMajorItem, int)>>(out var list))
            {
                using (CollectionPool.GetCollectionScope(out Dictionary<TargetMajorItem, int> targetDict))
                {
                    foreach (var character in curClass.ClassMember.Characters)
                    {
                        if (character.Job is Student student)
                        {
                            var target = student.TargetMajor;
                            // A missing key leaves studentCount at 0, so the first student of a major
                            // stores 1.
                            targetDict.TryGetValue(target, out var studentCount);
                            targetDict[target] = studentCount + 1;
                        }
                    }
                    foreach (var (key, studentCount) in targetDict)
                    {
                        list.Add((key, studentCount));
                    }
                }

                // Members exist but none has a student job, so the placeholder is shown as it is
                // for an empty class.
                if (list.Count <= 0)
                {
                    emptyAmbitionUIElementGo.SetActive(true);
                    ambitionUIElementRoottGo.SetActive(false);
                    return;
                }
                if (list.Count > 1)
                    list.Sort(targetMajorItemComparison);
                if (emptyAmbitionUIElementGo.activeSelf)
                {
                    emptyAmbitionUIElementGo.SetActive(false);
                }
                if (!ambitionUIElementRoottGo.activeSelf)
                {
                    ambitionUIElementRoottGo.SetActive(true);
                }
                // Example: counts A 3, B 1, C 2 sort to B, C, A; rows are taken in the order A, C,
                // B, and only B, at index 0 with the fewest students, gets the flag.
                for (int index = list.Count - 1; index >= 0; index--)
                {
                    var (majorItem, studentCount) = list[index];
                    var ambitionUIElement = scope.TakeOne(false);
                    ambitionUIElement.SetTargetMajor(majorItem, studentCount, index == 0);
                    ambitionUIElement.parent = this;
                    ambitionUIElement.gameObject.SetActive(true);
                }
            }
        }

        void RefreshMajorInfo()
        {
            if (!curClass)
            {
                return;
            }
            // The plan is looked up again from the class rather than taken from the data being
            // refreshed.
            if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(curClass, out var plan))
            {
                return;
            }

            teacherViews.SetData(plan, planUI);
        }

        StudentStudyStatusUIElement OnCreateStudentStudyStatusUIElement()
        {
            // Factory for the status-row container; each row receives the tip callbacks when it is
            // created.
            var element = Instantiate(studentStudyStatuesUIElementPrefab, studentStudyStatuesUIElementRoot);
            element.OnGetTipsDataWithContent = OnGetStudentTips;
            element.OnRecycleGetTipsData = OnRecycleGetTipsData;
            return element;
        }

        void OnRecycleGetTipsData(GameObject obj)
        {
            // Hides the tip object handed back by OnGetStudentTips.
            obj.SetActive(false);
        }

        GameObject OnGetStudentTips(StudentStudyStatusUIElement arg)
        {
            // Only a student with a character entity gets a tip; otherwise null is returned.
            if (arg.Student is { CharacterEntity: { } characterGo })
            {
                // The tip is a shared singleton: it is refilled with this student and the current
                // plan each time and returned as the object to display.
                CharacterTips.Instance.SetData(characterGo);
                CharacterTips.Instance.gameObject.SetActive(true);
                CharacterTips.Instance.characterUIInfoHq.greenTips.SetData(GenericData, arg.Student);
                CharacterTips.Instance.characterUIInfoHq.greenTips.gameObject.SetActive(true);
                return CharacterTips.Instance.gameObject;
            }
            return null;
        }
    }
}
