/*
 * Holds knowledge in one course and reports it as a fraction of the course's knowledge capacity.
 * Finite courses keep the value at or below capacity, both on construction and when adding.
 * Infinite-knowledge courses have no cap and report no progress.
 */
using System;
using System.Runtime.CompilerServices;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    public class SubjectProgress
    {
        public readonly Course Course;
        private float knowledgeValue;

        public float KnowledgeValue
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => knowledgeValue;
        }

        public float Progress
        {
            get
            {
                if (Course.IsInifiniteKnowledge)
                {
                    return 0;
                }

                // For example, 30 knowledge in a 120-capacity course gives 0.25.
                return Mathf.Clamp01(knowledgeValue / Course.GetKnowledgeCapacity());
            }
        }

        public SubjectProgress(long courseId, float knowledgeValue)
        {
            Course = Module<LessonModule>.Instance.GetCourse(courseId);
            if (Course.IsInifiniteKnowledge)
            {
                this.knowledgeValue = knowledgeValue;
            }
            else
            {
                // Values above capacity are cut down to capacity, and the excess is not kept.
                this.knowledgeValue = Mathf.Min(knowledgeValue, Course.GetKnowledgeCapacity());
            }
        }

        public SubjectProgress(Course course, float knowledgeValue)
        {
            Course = course;
            if (course.IsInifiniteKnowledge)
            {
                this.knowledgeValue = knowledgeValue;
            }
            else
            {
                this.knowledgeValue = Mathf.Min(knowledgeValue, course.GetKnowledgeCapacity());
            }
        }

        public float AddKnowledgeValue(float value)
        {
            if (Course.IsInifiniteKnowledge)
            {
                var lastValue = knowledgeValue;
                // Infinite courses only floor the value at 0, and the return is the real increase.
                // Adding -8 to 5 stores 0 and returns 0.
                knowledgeValue = Mathf.Clamp(knowledgeValue + value, 0, float.MaxValue);
                return Mathf.Max(knowledgeValue - lastValue, 0);
            }
            else
            {
                // Overflow is returned. With capacity 100 and value 90, adding 25 stores 100 and
                // returns 15.
                if (knowledgeValue + value > Course.GetKnowledgeCapacity())
                {
                    var reverseKnowledgePoint = knowledgeValue + value - Course.GetKnowledgeCapacity();
                    knowledgeValue = Course.GetKnowledgeCapacity();
                    return reverseKnowledgePoint;
                }
                else
                {
                    knowledgeValue = Mathf.Min(knowledgeValue + value, Course.GetKnowledgeCapacity());
                    // Returns 0 when the whole amount fits.
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Attribute with no members, usable only as a marker.
    /// </summary>
    public class procedureStructureSelector : Attribute
    {
    }
}
