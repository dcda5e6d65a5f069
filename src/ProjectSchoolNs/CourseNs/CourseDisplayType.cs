/*
 * Two course display modes: UseBehaviour at 0 and UseEventCircle at 1.
 */
namespace ProjectSchoolNs.CourseNs
{
    public enum CourseDisplayType
    {
        UseBehaviour,
        UseEventCircle,
    }
}
