/*
 * Timeline event that acts only when fired for a Class, passing that class and CourseIndex to
 * StartLesson on the LessonModule instance; any other organisation, or none, has no effect.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Timeline;

namespace Zennerix.ScheduleSystem
{
    /// <summary>
    /// 班级日程中的上课块：开始当天第 CourseIndex 节课
    /// </summary>
    [Serializable]
    public class StartCourse : OrganizationEvent
    {
        public int CourseIndex;

        public override void InvokEvent(Organization organization, TimelineClip clip)
        {
            if (organization is Class curClass)
            {
                Module<LessonModule>.Instance.StartLesson(curClass, CourseIndex);
            }
        }
    }
}
