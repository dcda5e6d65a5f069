/*
 * Course warning kinds; None is 0, followed by seven specific warnings.
 */
namespace ProjectSchoolNs.CourseNs
{
    public enum CourseWarningType
    {
        None,
        UnsetCourse,
        UnPassExam,
        InsufficientTeacherAbility,
        NoPosition,
        UnFacility,
        UnTeacher,
        LockCourse,
    }
}
