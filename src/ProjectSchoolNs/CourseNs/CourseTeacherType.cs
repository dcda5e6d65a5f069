/*
 * Which teacher a course needs; three kinds numbered 0 to 2.
 */
namespace ProjectSchoolNs.CourseNs
{
    /// <summary>
    /// 上课老师类型
    /// </summary>
    public enum CourseTeacherType
    {
        teacher,
        classDean,
        noNeedTeacher,
    }
}
