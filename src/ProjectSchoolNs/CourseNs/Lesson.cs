/*
 * Runs one scheduled lesson of a course for a class at an optional facility. The constructor picks
 * a display config and freezes the behaviour ids. StartCourse then either gives behaviours to the
 * teacher and students or starts an event circle, according to DisplayType. While the lesson runs,
 * GiveKnowledge is called repeatedly to apply study effects and refresh the class-wide progress.
 * EndCourse undoes the display, runs end events and applies currency and teacher effects.
 * ChangeTeacher swaps the teacher mid-lesson through the same display path, so it relies on
 * StartCourse having run first.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.ClubNs;
using FrameworkNs.TempNs.Helper;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using System;
using System.Collections.Generic;
using ProjectSchoolNs.Core.CharacterSystem;

namespace ProjectSchoolNs.CourseNs
{
    /// <summary>
    /// Also acts as the facility's override state while the lesson runs: StartCourse hands it to
    /// classPlace.SetOverrideState, and GetName and Getprogress feed that display.
    /// </summary>
    public class Lesson : IFacilityState
    {
        public const string LessonKey = "CurrentLesson";

        /// <summary>
        /// Starts at -1 and is reset to the day time in StartCourse; GiveKnowledge passes it by
        /// reference to SharedTools.Delta to get the time since the previous tick.
        /// </summary>
        private float LastWordTime = -1f;

        float deltaTime;

        /// <summary>
        /// Students who counted as studying on at least one GiveKnowledge tick. It is only added to
        /// here, so it gathers every such student across the lesson and is read by course events.
        /// </summary>
        public HashSet<CharacterEntity> StudyStudent = new HashSet<CharacterEntity>();
        readonly LessonSlot.Layer lessonSlotLayer;
        private Course course;
        private Class curclass;
        private CharacterEntity teacher;
        private MapFacility classPlace;
        public List<CharacterEntity> Student;
        public float StartTime;
        public bool isInCourse;
        public bool isEnd;
        public bool IsNormalEnd;
        public float progress;

        public CourseDisplayConfig CourseDisplayConfig;

        public EventCircle.EventCircleInstanceV2 CourseEventCircleInstance;

        private long usedTeacherBehaviourId;
        private long usedStudentBehaviourId;
        private string debugString = "";
        public Lesson(Course subject, Class curclass, CharacterEntity teacher, MapFacility facility,
            List<CharacterEntity> student, LessonSlot.Layer lessonSlotLayer)
        {
            course = subject;
            this.curclass = curclass;
            this.teacher = teacher;
            this.lessonSlotLayer = lessonSlotLayer;
            classPlace = facility;
            CourseDisplayConfig = subject.CourseDisplayConfig;
            // Starts from the course's own display config. It is replaced only by the first
            // facility config that opts into OverrideDisplay and matches the facility type and any
            // furniture requirement.
            if (facility != null && subject.FacilityConfigs != null &&
                subject.FacilityConfigs.Length > 0)
            {
                for (int i = 0; i < subject.FacilityConfigs.Length; i++)
                {
                    CourseFacilityConfig cfg = subject.FacilityConfigs[i];
                    if (!cfg.OverrideDisplay)
                    {
                        continue;
                    }

                    if (facility.Facility.facilityType.FacilityTypeID != cfg.FacilityType.FacilityTypeID)
                    {
                        continue;
                    }

                    // When UseFurnitureId is set, the facility needs both the furniture with that
                    // id and furniture of FurnitureType; without it, only the type check applies.
                    if (cfg.NeedFurniture)
                    {
                        if (cfg.UseFurnitureId)
                        {
                            if (!facility.ContainsFurnitureWithId(cfg.FurnitureId))
                            {
                                continue;
                            }
                        }

                        if (!facility.ContainsFurnitureWithType(cfg.FurnitureType))
                        {
                            continue;
                        }
                    }

                    // The first matching config wins and the loop stops, so the order of
                    // FacilityConfigs sets priority.
                    CourseDisplayConfig = cfg.CourseDisplayConfig;
                    break;
                }
            }

            Student = student;
            StartTime = UnityEngine.Time.time;
            isInCourse = false;
            isEnd = false;

            // Must run after CourseDisplayConfig is final, because both id properties fall back to
            // it. The ids are frozen here so later removals target the same behaviour that was
            // added.
            usedStudentBehaviourId = studentBehaviourId;
            usedTeacherBehaviourId = teacherBehaviourId;
        }

        public LessonSlot LessonSlot => lessonSlotLayer.LessonSlot;
        public LessonSlot.Layer LessonSlotLayer => lessonSlotLayer;

        public Class CurClass => curclass;

        public MapFacility MapFacility => classPlace;

        public Course Course => course;

        public CharacterEntity Teacher => teacher;

        /// <summary>
        /// When the facility's organization has a Wonder with a teacher behaviour, that behaviour
        /// is used; otherwise, and always when there is no facility, the display config's teacher
        /// behaviour id is used.
        /// </summary>
        private long teacherBehaviourId
        {
            get
            {
                if (MapFacility == null)
                {
                    return CourseDisplayConfig.TeacherSubjectBeaviourId;
                }

                if (MapModule.Instance.wonderSubModule.orgDict.TryGetValue(MapFacility.organization.Id,
                    out Wonder wonder))
                {
                    if (wonder.config.teacherBehaviour != null)
                    {
                        return wonder.config.teacherBehaviour.Id;
                    }
                }

                return CourseDisplayConfig.TeacherSubjectBeaviourId;
            }
        }

        /// <summary>
        /// Same lookup as the teacher id, using the Wonder's student behaviour.
        /// </summary>
        private long studentBehaviourId
        {
            get
            {
                if (MapFacility == null)
                {
                    return CourseDisplayConfig.StudentSubjectBeaviourId;
                }

                if (MapModule.Instance.wonderSubModule.orgDict.TryGetValue(MapFacility.organization.Id,
                    out Wonder wonder))
                {
                    if (wonder.config.studentBehaviour != null)
                    {
                        return wonder.config.studentBehaviour.Id;
                    }
                }

                return CourseDisplayConfig.StudentSubjectBeaviourId;
            }
        }

        public int Index => lessonSlotLayer.LessonSlot.Index;

        /// <summary>
        /// Runs every check instead of stopping at the first failure, so the optional reason set
        /// receives every localized problem found.
        /// </summary>
        public bool CheckCanSart(HashSet<string> reason = null)
        {
            bool pass = true;
            switch (course.courseTeacherType)
            {
                case CourseTeacherType.teacher:
                    if (teacher == null)
                    {
                        pass = false;
                        reason?.Add(FrameworkNs.Framework.I18nMgr.GetText("没有配置任课教师!"));
                    }

                    break;
                case CourseTeacherType.classDean:
                    if (teacher == null)
                    {
                        pass = false;
                        reason?.Add(FrameworkNs.Framework.I18nMgr.GetText("没有配置班主任!"));
                    }

                    break;
            }


            // Only mainClassRoom and facility courses have place requirements; a facility course
            // fails if no facility is assigned or its owner is not enabled.
            switch (course.placeType)
            {
                case CoursePlaceType.mainClassRoom:
                    if (!curclass.isEnable)
                    {
                        pass = false;
                        reason?.Add(FrameworkNs.Framework.I18nMgr.GetText("班级教室未开启!"));
                    }

                    break;
                case CoursePlaceType.facility:
                    if (classPlace == null)
                    {
                        pass = false;
                        reason?.Add(FrameworkNs.Framework.I18nMgr.GetText("没有指定授课的设施!"));
                    }
                    else if (!classPlace.Owner.isEnable)
                    {
                        pass = false;
                        reason?.Add(FrameworkNs.Framework.I18nMgr.GetText("授课设施未开启!"));
                    }

                    break;
                case CoursePlaceType.outside:
                    break;
                case CoursePlaceType.any:
                    break;
            }

            return pass;
        }

        /// <summary>
        /// One study tick. It picks the students who currently count as attending and applies the
        /// base course effect to them. It then fires the finish callback if the class's progress
        /// for this course reached 1, and finally recomputes the lesson's average progress.
        /// </summary>
        public void GiveKnowledge()
        {
            if (!isInCourse)
            {
                isInCourse = true;
            }

            deltaTime = SharedTools.Delta(ref LastWordTime);

            using var scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>();
            foreach (var student in Student)
            {
                // A student counts if dispatched, or if running this lesson's frozen student
                // behaviour. In event-circle mode every listed student counts, because they carry
                // no such behaviour.
                if (student.IsInDispatch || student.currentBehaviour != null && student.currentBehaviour.Id == usedStudentBehaviourId ||
                    CourseDisplayConfig.DisplayType == CourseDisplayType.UseEventCircle)
                {
                    scope.Collection.Add(student);
                    StudyStudent.Add(student);
                }
            }

            // Only BaseCourse lessons with at least one attending student apply the effect; the
            // finish check runs only when ModifyLessonEffect reports true.
            if (scope.HasItem && course.courseType == CourseType.BaseCourse)
            {
                if (GameMathTools.ModifyLessonEffect(lessonSlotLayer, scope.Collection, teacher, deltaTime, classPlace))
                {
                    if (curclass.GetCourseProgress(course) >= 1f)
                    {
                        Module<LessonModule>.Instance.OnLessonfinish?.Invoke(curclass, course);
                    }
                }
            }

            Module<LessonModule>.Instance.onGiveKnowledge?.Invoke(this);

            RefreshCourseProgress();
        }

        /// <summary>
        /// Averages each class student's progress in this course over the whole class, with missing
        /// progress counted as 0. For example, 0.6, 0.3 and one student without progress give 0.9 /
        /// 3 = 0.3; an empty class gives 0.
        /// </summary>
        private void RefreshCourseProgress()
        {
            if (curclass == null)
            {
                return;
            }

            List<CharacterEntity> students = curclass.GetAllStudents();
            if (students.Count == 0)
            {
                this.progress = 0;
                return;
            }

            float progress = 0f;
            foreach (var student in students)
            {
                if (student.TryGetKnowledgeProgress(course.Id, out SubjectProgress subjectProgress))
                {
                    progress += subjectProgress.Progress;
                }
            }

            this.progress = progress / students.Count;
        }

        /// <summary>
        /// The old teacher loses the frozen teacher behaviour first. In event-circle mode the
        /// circle created by StartCourse must already exist, because its "teacher" actor slot is
        /// emptied and refilled.
        /// </summary>
        public void ChangeTeacher(CharacterEntity obj)
        {
            if (teacher != null)
            {
                RemoveTeacherBehaviour(teacher);
            }

            teacher = obj;
            switch (CourseDisplayConfig.DisplayType)
            {
                case CourseDisplayType.UseBehaviour:
                    AddTeacherBehaviour();
                    break;
                case CourseDisplayType.UseEventCircle:
                    CourseEventCircleInstance.ActorsDic["teacher"].RelaseAllAgent();
                    CourseEventCircleInstance.AddActor("teacher", teacher);
                    break;
            }
        }

        /// <summary>
        /// Picks the display path, registers the lesson as the facility's override state with fresh
        /// progress, and runs start events. LastWordTime is set last, so the first GiveKnowledge
        /// delta is measured from the course start.
        /// </summary>
        public void StartCourse()
        {
            isEnd = false;
            if (course != null)
            {
                switch (CourseDisplayConfig.DisplayType)
                {
                    case CourseDisplayType.UseBehaviour:
                        AddBehaviour();
                        break;
                    case CourseDisplayType.UseEventCircle:
                        AddEventCircle();
                        break;
                }

                if (classPlace != null)
                {
                    RefreshCourseProgress();
                    classPlace.SetOverrideState(this);
                }

                if (!CollectionUtility.IsNullOrEmpty(course.StartCourseEvents))
                {
                    for (int i = 0; i < course.StartCourseEvents.Length; i++)
                    {
                        course.StartCourseEvents[i].Invoke(this);
                    }
                }
            }

            // Activity courses also open a club lesson, and EndCourse closes it.
            if (course.courseType == CourseType.Activities)
            {
                ClubModule.Instance.StartClubLesson();
            }

            LastWordTime = TimeModule.Instance.DayTime;
        }

        /// <summary>
        /// Each student receives its position in the Student list as CurID, 0, 1, 2 and so on; the
        /// teacher's behaviour always gets CurID 0.
        /// </summary>
        private void AddBehaviour()
        {
            AddTeacherBehaviour();
            int ID = 0;
            foreach (var Student in Student)
            {
                AddStudentBehaviour(Student, ID);
                ID++;
            }
        }

        /// <summary>
        /// The circle's actor keys "teacher" and "student" are the ones ChangeTeacher later reuses.
        /// The shared memory links mirror the behaviour parameters, so either display path can read
        /// the same lesson data.
        /// </summary>
        private void AddEventCircle()
        {
            Dictionary<string, List<CharacterEntity>> characters = new();
            CharacterBehaviour.MemoryLink[] memorys = new[]
            {
                new CharacterBehaviour.MemoryLink(this, LessonKey),
                new CharacterBehaviour.MemoryLink(classPlace, "ClassPlace"),
                new CharacterBehaviour.MemoryLink(0, "CurID"),
                new CharacterBehaviour.MemoryLink(teacher, "ClassDean"),
                new CharacterBehaviour.MemoryLink(Student, "ClassMember")
            };
            characters.Add("teacher", new List<CharacterEntity>() { teacher });
            characters.Add("student", Student);
            CourseEventCircleInstance =
                Module<EventCircleModule>.Instance.CreateEventCircleFromCharacterList(
                    CourseDisplayConfig.CourseEventCircleId, characters, memorys);
            if (classPlace != null)
            {
                CourseEventCircleInstance.transform.position = classPlace.GetPosition();
            }
        }

        public void AddTeacherBehaviour()
        {
            CharacterBehaviour.MemoryLink[] parames = new[]
            {
                new CharacterBehaviour.MemoryLink(this, LessonKey),
                new CharacterBehaviour.MemoryLink(classPlace, "ClassPlace"),
                new CharacterBehaviour.MemoryLink(0, "CurID"),
                new CharacterBehaviour.MemoryLink(teacher, "ClassDean"),
                new CharacterBehaviour.MemoryLink(Student, "ClassMember")
            };
            if (course.needTeacher)
            {
                // The teacher behaviour is added only when the course needs a teacher, a teacher
                // is set, and the course offer condition is either absent or met by that teacher.
                if (teacher != null && (course.OfferCondition.Condition == null ||
                                        course.OfferCondition.Condition.CheckCondition(teacher).Item1))
                {
                    teacher.AddBehaviourGroupById(usedTeacherBehaviourId, parames, -1, -1);
                }
                else
                {
                    // A tip is shown only when a teacher exists but fails the condition; with no
                    // teacher the method silently adds nothing.
                    if (teacher != null)
                    {
                        string str = FrameworkNs.Framework.I18nMgr.GetFormartText("教师未满足课程要求",
                            "老师：{0}未满足课程{1}的要求，无法上课", teacher?.Name, course.GetCourseName());
                        Singleton<UIManager>.Instance.ShowTips(str);
                    }
                }
            }
        }

        public void RemoveTeacherBehaviour(CharacterEntity teacher)
        {
            teacher.RemoveBehaviourById(usedTeacherBehaviourId);
        }

        /// <summary>
        /// Adds the same links as the teacher plus the course itself. CurID is the student's index,
        /// and ClassMember is the full student list, not the single student.
        /// </summary>
        public void AddStudentBehaviour(CharacterEntity Student, int ID)
        {
            CharacterBehaviour.MemoryLink[] parames = new[]
            {
                new CharacterBehaviour.MemoryLink(this, LessonKey),
                new CharacterBehaviour.MemoryLink(classPlace, "ClassPlace"),
                new CharacterBehaviour.MemoryLink(ID, "CurID"),
                new CharacterBehaviour.MemoryLink(teacher, "ClassDean"),
                new CharacterBehaviour.MemoryLink(this.Student, "ClassMember"),
                new CharacterBehaviour.MemoryLink(course, "Course")
            };

            Student.AddBehaviourGroupById(usedStudentBehaviourId, parames, -1, -1);
        }

        public void RemoveStudentBehaviour(CharacterEntity Student)
        {
            Student.RemoveBehaviourById(usedStudentBehaviourId);
        }

        /// <summary>
        /// Tears down the same display path StartCourse used, then runs end events, charges
        /// currency, closes club lessons and applies teacher end effects, in that order.
        /// </summary>
        public void EndCourse(bool normalEnd)
        {
            // Set first so end events can read whether the lesson ended normally.
            IsNormalEnd = normalEnd;
            switch (CourseDisplayConfig.DisplayType)
            {
                case CourseDisplayType.UseBehaviour:
                    if (teacher != null)
                    {
                        RemoveTeacherBehaviour(teacher);
                    }

                    foreach (var VARIABLE in Student)
                    {
                        RemoveStudentBehaviour(VARIABLE);
                    }

                    break;
                case CourseDisplayType.UseEventCircle:
                    if (CourseEventCircleInstance != null)
                    {
                        CourseEventCircleInstance.Stop();
                    }

                    break;
            }

            if (!CollectionUtility.IsNullOrEmpty(course.EndCourseEvents))
            {
                for (int i = 0; i < course.EndCourseEvents.Length; i++)
                {
                    course.EndCourseEvents[i].Invoke(this);
                }
            }

            // Currency is applied only for a normal end of a course that costs currency; the
            // packet is passed to ModifyCurrency as is.
            if (IsNormalEnd && course.CostCurrency)
            {
                Module<SchoolModule>.Instance.ModifyCurrency(course.CurrencyPacket, MoneyUseType.other);
            }

            // Set after the end events have run, so those events still see isEnd as false.
            isEnd = true;

            if (course.courseType == CourseType.Activities)
            {
                ClubModule.Instance.EndClubLesson();
            }

            // Each of the teacher job's lesson effects is applied to every listed student, not
            // just those in StudyStudent.
            if (teacher?.Job is Teacher teacherJob)
            {
                foreach (var line in teacherJob.giveLessonEffects)
                {
                    foreach (var VARIABLE in Student)
                    {
                        line.OnEndLesson(VARIABLE);
                    }
                }
            }
        }

        /// <summary>
        /// The label is built once and cached, so a later change to the course name is not
        /// reflected.
        /// </summary>
        public string GetName()
        {
            if (string.IsNullOrEmpty(debugString))
            {
                debugString = FrameworkNs.Framework.I18nMgr.GetText("授课中：") + FrameworkNs.Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", course.GetCourseName());
            }

            return debugString;
        }

        public float Getprogress()
        {
            return progress;
        }
    }
}
