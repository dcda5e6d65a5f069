/*
 * Two serializable pairs tie a float value to a course id or to a category, and a game event that,
 * when invoked, relocks or unlocks each listed course through the lesson module.
 */
using System;

using FrameworkNs;
using FrameworkNs.UtilitiesNs;

using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    [Serializable]
    public struct CourseIdValuePair
    {
        [CourseSelector]
        public long CourseId;

        public float Value;

        public CourseIdValuePair(long courseId, float value)
        {
            this.CourseId = courseId;
            this.Value = value;
        }
    }

    [Serializable]
    public struct CategoryTypeValuePair
    {
        public CategoryType CategoryType;

        public float Value;

        public CategoryTypeValuePair(CategoryType categoryType, float value)
        {
            this.CategoryType = categoryType;
            this.Value = value;
        }
    }

    public class UnlockCourseEvent : GameEvent
    {
        public bool Lock;
        [CourseSelector]
        public long[] CourseIds;

        public override void Invoke()
        {
            // A null or empty id list makes the event do nothing.
            if (this.CourseIds.IsNullOrEmpty())
            {
                return;
            }
            foreach (long courseId in this.CourseIds)
            {
                // Lock is one flag for the whole event, so every id in the array is either
                // relocked or unlocked, never a mix.
                if (this.Lock)
                {
                    Module<LessonModule>.Instance.RelockCourse(courseId);
                }
                else
                {
                    Module<LessonModule>.Instance.UnlockCourse(courseId);
                }
            }
        }
    }
}
