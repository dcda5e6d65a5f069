
/*
 * Lesson states; Unknown is 0, the default for an unset value.
 */
namespace ProjectSchoolNs.CourseNs
{
    public enum LessonState
    {
        Unknown,
        NormalLesson,
        NoStudent,
        NoCourse,
        NoFacility,
        FacilityNotOpen,
    }
}
