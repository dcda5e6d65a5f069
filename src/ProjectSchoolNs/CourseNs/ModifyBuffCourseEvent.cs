/*
 * Two course events run on a lesson's students. One adds or removes a tag, the other adds or
 * removes a buff. AllStudent chooses between every listed student and only those collected in
 * StudyStudent.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    [Serializable]
    public class ModifyTagCourseEvent : CourseEvent
    {
        public bool AllStudent;

        public bool Add = true;

        [TagSelecter]
        public long TagId;

        protected override void OnInvoke(Lesson lesson)
        {
            // StudyStudent holds only students who counted as studying during GiveKnowledge, so
            // before the first tick it can be empty.
            IEnumerable<CharacterEntity> students = AllStudent ? lesson.Student : lesson.StudyStudent;
            foreach (var student in students)
            {
                if (Add)
                {
                    student.AddTag(TagId);
                }
                else
                {
                    student.RemoveTag(TagId);
                }
            }
        }
    }

    [Serializable]
    public class ModifyBuffCourseEvent : CourseEvent
    {
        public bool AllStudent;

        public bool Add = true;

        [BuffSelecter]
        public long BuffId;

        public float OverwrideTime = -1f;

        protected override void OnInvoke(Lesson lesson)
        {
            // Any non-positive override collapses to -1, for example 0 gives -1 and 5 gives 5,
            // before being passed to AddBuff; removal ignores the time.
            var customTime = OverwrideTime <= 0f ? -1f : OverwrideTime;
            IEnumerable<CharacterEntity> students = AllStudent ? lesson.Student : lesson.StudyStudent;
            foreach (var student in students)
            {
                if (Add)
                {
                    student.AddBuff(BuffId, customTime, true);
                }
                else
                {
                    student.RemoveBuff(BuffId);
                }
            }
        }
    }
}
