/*
 * Simulates lesson gains on a throwaway copy of students' knowledge without touching the real
 * Student data. CreatePreviewClass takes a pooled PreviewClass, snapshots each student's knowledge
 * per course id, and returns a Scope whose Dispose sends the class and its preview students back
 * to their static pools. In between, AddLesson picks the first unfinished course of a slot's
 * category by averaged progress, checks the teacher and place requirements, and adds one step of
 * knowledge to each preview student. The out instance must not be used after the Scope is
 * disposed.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    internal class PreviewClass : IPoolObject
    {
        /// <summary>
        /// Pooled per-student snapshot. OnTake clears the copied progress and OnRecycle drops the
        /// Student reference, so a reused instance never carries an earlier student's data.
        /// </summary>
        private class PreviewStudent : IPoolObject
        {
            public Student Student;
            public readonly Dictionary<long, float> SubjectProgresses = new();

            void IPoolObject.OnTake()
            {
                SubjectProgresses.Clear();
            }

            void IPoolObject.OnRecycle()
            {
                Student = null;
            }
        }

        private readonly List<PreviewStudent> previewStudents = new();

        private PreviewClass() { }

        /// <summary>
        /// Set by GetCategoryCourseByClass to the index just after the last finished course it
        /// passed, and reset to 0 on recycle.
        /// </summary>
        public int StartIndex;

        void IPoolObject.OnTake()
        {
        }

        void IPoolObject.OnRecycle()
        {
            StartIndex = 0;
            // Preview students go back to studentPool before the list is cleared, so they are not
            // lost when the class itself is pooled.
            foreach (var previewStudent in previewStudents)
            {
                studentPool.Recycle(previewStudent);
            }

            previewStudents.Clear();
        }

        public struct Scope : System.IDisposable
        {
            private PreviewClass previewClass;

            internal Scope(PreviewClass previewClass)
            {
                this.previewClass = previewClass;
            }

            public void Dispose()
            {
                classPool.Recycle(previewClass);
                previewClass = null;
            }
        }

        /// <summary>
        /// Static pools are shared by all previews, so instances are reused across calls.
        /// </summary>
        private static readonly ObjectPool<PreviewClass> classPool = new(() => new PreviewClass());
        private static readonly ObjectPool<PreviewStudent> studentPool = new(() => new PreviewStudent());

        public static Scope CreatePreviewClass(IReadOnlyList<CharacterEntity> characterEntities,
            out PreviewClass previewClass)
        {
            previewClass = classPool.TakeOne();

            for (int i = 0, len = characterEntities.Count; i < len; ++i)
            {
                // Entities whose Job is not a Student are skipped, so the preview holds only
                // students.
                if (characterEntities[i].Job is not Student student) continue;
                var previewStudent = studentPool.TakeOne();
                previewStudent.Student = student;
                foreach (var (courseId, subjectProgress) in student.Knowledge)
                {
                    // Only the float value is copied, so later AddLesson calls change the snapshot
                    // and not the student's SubjectProgress.
                    previewStudent.SubjectProgresses[courseId] = subjectProgress.KnowledgeValue;
                }

                previewClass.previewStudents.Add(previewStudent);
            }

            return new Scope(previewClass);
        }

        public void AddLesson(LessonSlot.Layer lessonSlotLayer)
        {
            // Only set layers of category type are simulated; other layers add nothing.
            if (!lessonSlotLayer.IsSet || !lessonSlotLayer.IsCategory) return;
            var course = GetCategoryCourseByClass(lessonSlotLayer.CategoryType);
            // course is null when the category has no courses or every one of them already
            // averages full progress.
            if (course == null || !CheckCanSart(lessonSlotLayer, course))
            {
                return;
            }

            var teacher = lessonSlotLayer.GetTeacher();
            var facility = lessonSlotLayer.GetFacility();
            AddLesson(teacher, course, facility);
        }

        public void AddLesson(CharacterEntity teacher, Course course, MapFacility mapFacility)
        {
            if (teacher == null) return;
            if (mapFacility == null) return;

            var knowledgePerSecond = GameMathTools.CalculateKnowledgePerSecondT1(
                GameMathTools.GetTeacherAbility(teacher.Job as Teacher, course), 60, mapFacility.Owner.efficiency);
            foreach (var previewStudent in previewStudents)
            {
                //学生天赋
                var ability = GameMathTools.GetStudentAbility(previewStudent.Student.CharacterEntity, course);

                // One AddLesson adds knowledgePerSecond times the student's ability. For example,
                // 2 per second with ability 1.5 adds 3 to that course.
                var addValuePerSeconds = knowledgePerSecond * ability;

                float knowledg;
                // A missing course leaves knowledg at 0, so the first lesson starts the entry from
                // zero.
                previewStudent.SubjectProgresses.TryGetValue(course.Id, out knowledg);
                knowledg += addValuePerSeconds;
                previewStudent.SubjectProgresses[course.Id] = knowledg;
            }
        }

        /// <summary>
        /// 是否能开始
        /// </summary>
        public bool CheckCanSart(LessonSlot.Layer lessonSlotLayer, Course course)
        {
            var courseTeacherType = course.courseTeacherType;
            // The pattern binds before &&, so courses taught by a teacher or class dean fail only
            // when the slot has no teacher.
            if (courseTeacherType is CourseTeacherType.teacher or CourseTeacherType.classDean &&
                lessonSlotLayer.GetTeacher() == null)
            {
                return false;
            }

            switch (course.placeType)
            {
                case CoursePlaceType.mainClassRoom:
                {
                    if (!lessonSlotLayer.LessonSlot.CurClass.isEnable)
                    {
                        return false;
                    }

                    break;
                }
                case CoursePlaceType.facility:
                {
                    // When the slot lacks a facility, the best one found is written into the real
                    // lesson slot, so this check can change slot state.
                    var facility = lessonSlotLayer.GetFacility(course);
                    if (facility == null)
                    {
                        facility = Module<LessonModule>.Instance
                            .FindBestFacilityByLessonSlot(lessonSlotLayer, course);
                        if (facility != null)
                        {
                            lessonSlotLayer.SetFacility(facility, true);
                        }
                    }

                    if (facility == null || facility.Owner == null || !facility.Owner.isEnable)
                    {
                        return false;
                    }

                    break;
                }
            }

            return true;
        }

        public Course GetCategoryCourseByClass(LessonSlot.Layer lessonSlotLayer)
        {
            return GetCategoryCourseByClass(lessonSlotLayer.CategoryType);
        }

        public Course
            GetCategoryCourseByClass(CategoryType categoryType)
        {
            var courseList = Module<LessonModule>.Instance.GetCourseListFromCatgory(categoryType);
            if (courseList == null || courseList.Count == 0) return null;
            StartIndex = 0;
            if (StartIndex >= courseList.Count)
            {
                return null;
            }

            //找到还没学习完的

            for (var i = 0; i < courseList.Count; i++)
            {
                var course = courseList[i];
                // Courses are taken in list order. For example, averages of 1, 1 and 0.4 return
                // the third course with StartIndex 2.
                var courseProgress = GetCourseProgress(course);
                if (courseProgress >= 1)
                {
                    StartIndex = i + 1;
                }
                else
                {
                    return courseList[i];
                }
            }

            return null;
        }

        public float GetCourseProgress(Course course)
        {
            // Infinite-knowledge courses always report 0, so they are never treated as finished
            // and always end the search.
            if (course == null || course.IsInifiniteKnowledge) return 0;
            var layers = previewStudents;
            var count = layers.Count;
            if (count <= 0)
            {
                return 0;
            }

            var sum = 0F;
            for (var i = 0; i < count; i++)
            {

                // A student without an entry adds nothing but still counts in the divisor. With
                // capacity 100, one student at 50 and one missing gives 0.25.
                if (layers[i].SubjectProgresses.TryGetValue(course.Id, out var value))
                {
                    // Clamping each student to at most 1 keeps overshoot from lifting the class
                    // average.
                    sum += Mathf.Clamp01(value / course.GetKnowledgeCapacity());
                }
            }

            sum /= count;
            return sum;
        }
    }
}
