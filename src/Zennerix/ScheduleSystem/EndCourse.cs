/*
 * Timeline event that acts only when fired for a Class, passing that class and CourseIndex to
 * EndLesson on the LessonModule instance; any other organisation, or none, has no effect.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Timeline;

namespace Zennerix.ScheduleSystem
{
    /// <summary>
    /// 班级日程中上课块的结束：当天第 CourseIndex 节课正常下课
    /// </summary>
    [Serializable]
    public class EndCourse : OrganizationEvent
    {
        public int CourseIndex;

        public override void InvokEvent(Organization organization, TimelineClip clip)
        {
            if (organization is Class curClass)
            {
                Module<LessonModule>.Instance.EndLesson(curClass, CourseIndex);
            }
        }
    }
}
