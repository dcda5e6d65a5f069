/*
 * Runs a paid tutoring session as a process widget with one teacher and a list of students.
 * Entering the process state gives each of them a behaviour group linked to the facility, the
 * category and each other, and any other state removes those groups. StartProcess picks a course
 * for each student and deducts the cost. UpdateProcess then advances progress over duration and
 * finishes at 1. After deserialization, old Guid behaviour ids are converted to the long ids.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// 专项补习活动
    /// </summary>
    public class SpecialTuitionWidget : ProcesserWidget, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Same time unit as deltaTime in UpdateProcess; with 60, a deltaTime of 0.5 adds about
        /// 0.0083 to normalizeProgress.
        /// </summary>
        public float duration = 60f;
        /// <summary>
        /// Deducted once per StartProcess as a Salary expense.
        /// </summary>
        public int cost = 500;
        public int maxStudentCount = 5;

        /// <summary>
        /// Kept serialized only so OnAfterDeserialize can convert them into the long id fields.
        /// </summary>
        [Obsolete("废弃")]
        [HideInInspector][SerializeField] private Guid teacherBehaviour;
        [Obsolete("废弃")]
        [HideInInspector][SerializeField] private Guid studentBehaviour;
        /// <summary>
        /// Used both to add and to remove the teacher's behaviour group; 0 means unset and allows
        /// migration from the old Guid.
        /// </summary>
        [CharacterBehaviourSelecter]
        public long TeacherBehaviourId;
        [CharacterBehaviourSelecter]
        public long StudentBehaviourId;

        public CharacterEntity teacher;
        public List<CharacterEntity> students;
        public CategoryType categoryType;
        /// <summary>
        /// Rebuilt on each StartProcess; if the category has no courses, the previous map is left
        /// unchanged.
        /// </summary>
        public Dictionary<CharacterEntity,Course> coursedic;

        [PostI18nText]public override string barTitle { get { return Framework.I18nMgr.GetText("设置专项补习"); } }

        [PostI18nText] 
        public override string PorcessingStateName { get { return Framework.I18nMgr.GetText("补习中"); } }

        public override bool manualReset => false;

        public override bool autoStart => false;

        [UIPrefabAsset(typeof(UI_ProcessWidgetBar))]
        public override string barPath
        {
            get { return "UI_SpecialTuitionWidgetBar"; }
        }

        [UIPrefabAsset(typeof(UI_ProcessWidgetDetialPanel))]
        public override string detialInspectorPath
        {
            get { return "UI_SpecialTuitionWidgetDetialPanel"; }
        }

        protected override void OnStart()
        {
            base.OnStart();
            
            // Saved references may point to destroyed characters, so they are dropped before the
            // session can use them.
            if (teacher != null && teacher.isDestroy)
                teacher = null;

            if (students == null)
                students = new List<CharacterEntity>();

            // Iterates backwards so removing an entry does not skip the one after it.
            for (int i = students.Count -  1; i >= 0; i--)
            {
                if (students[i].isDestroy)
                    students.Remove(students[i]);
            }
            
            // From here on every state change adds or removes the behaviour groups.
            this.onStateChanged += CheckBehaviour;
        }

        private void CheckBehaviour(State state)
        {
            if (state == State.process)
            {
                // A single array is shared by the teacher and all students; only the CurID entry
                // changes between calls.
                CharacterBehaviour.MemoryLink[] links = new CharacterBehaviour.MemoryLink[]
                {
                    new CharacterBehaviour.MemoryLink(organization.MapFacility, "ClassPlace"),
                    new CharacterBehaviour.MemoryLink(teacher, "teacher"),
                    new CharacterBehaviour.MemoryLink(students, "students"),
                    new CharacterBehaviour.MemoryLink(categoryType, "categoryType"),
                    new CharacterBehaviour.MemoryLink(0, "CurID"),
                };
                
                teacher.AddBehaviourGroupById(TeacherBehaviourId, links);

                int a = 0;
                foreach (var student in students)
                {
                    // Students get CurID 0, 1, 2… in list order, and the teacher keeps 0.
                    links[4].memory = a;                    
                    student.AddBehaviourGroupById(StudentBehaviourId,links);
                    a++;
                }
            }
            else
            {
                // Every state other than process removes the groups, whether or not they were
                // added.
                teacher.RemoveBehaviourById(TeacherBehaviourId);
                int a = 0;
                foreach (var student in students)
                {
                    student.RemoveBehaviourById(StudentBehaviourId);
                    a++;
                }
            }
        }

        public override void StartProcess()
        {
            base.StartProcess();
             // Courses are chosen before the money is deducted.
             CalculateCourseDic();
            Module<SchoolModule>.Instance.AddMoney(-cost, MoneyUseType.Salary);
        }

        private void CalculateCourseDic()
        {
            var courseList = Module<LessonModule>.Instance.GetCourseListFromCatgory(categoryType);
            if (courseList == null || courseList.Count <= 0)
                return;
            coursedic = new Dictionary<CharacterEntity, Course>();
            foreach (var student in students)
            {
                // Starts at the first course and moves forward while the current course's progress
                // is at least 1 and the next course is unlocked. Example: courses A, B, C, with A
                // at 1, B unlocked and at 0.4, gives B.
                var j = courseList[0];
                int i = 0;
                foreach (var course in courseList)
                {
                    var progress = 0f;
                    if (student.TryGetKnowledgeProgress(course.Id, out var subjectProgress))
                    {
                        progress = subjectProgress.Progress;
                    }

                    var nextIndex = i + 1;
                    // On the last course there is nothing further to move to, so j stays.
                    if (nextIndex >= courseList.Count)
                        break;
                    var c = courseList[nextIndex];
                    if (progress >= 1 && Module<LessonModule>.Instance.CheckCourseIsUnlock(c))
                    {
                        j = c;
                    }
                    else
                    {
                        break;
                    }

                    i++;
                }

                coursedic.Add(student, j);
            }
        }

        public override void UpdateProcess(float deltaTime)
        {
            // Progress grows linearly, and remaining time is derived from it rather than tracked
            // separately.
            normalizeProgress += deltaTime / duration;
            remingTime = (1-normalizeProgress) * duration;
            CalculateKnowdgeGain(deltaTime);
            
            // Finishes on the first update that reaches 1; overshoot is not clamped here.
            if (normalizeProgress >= 1)
            {
                FinishProcess();
            }
        }

        private void CalculateKnowdgeGain(float deltaTime)
        {
        }

        public override void ResetProcess()
        {
            base.ResetProcess();
            // Clears the participants so the next session starts with none assigned.
            teacher = null;
            students = new List<CharacterEntity>();
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<UI_DataPageNull>("DataPageNull", 2));
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Converts only when the new id is still 0 and an old Guid exists, so ids that are
            // already set are never overwritten.
            if (TeacherBehaviourId == 0 && teacherBehaviour != Guid.Empty)
                TeacherBehaviourId = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(teacherBehaviour);

            if (StudentBehaviourId == 0 && studentBehaviour != Guid.Empty)
                StudentBehaviourId = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(studentBehaviour);
        }
    }
}
