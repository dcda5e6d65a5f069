using  Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs
{
    public struct CourseTipsContext
    {
        /// <summary>
        /// 主语班级
        /// </summary>
        public Class CurClass;
        /// <summary>
        /// 主语课程
        /// </summary>
        public Course Course;
        /// <summary>
        /// 主语教师
        /// </summary>
        public CharacterEntity Teacher;
        /// <summary>
        /// 主语课程槽
        /// </summary>
        public LessonSlot.Layer LessonSlotLayer;
    }
}
