/*
 * Subject kinds numbered 0 to 12, from generalCulture to comprehensive; values are implicit, so
 * inserting a member shifts later ones.
 */
namespace ProjectSchoolNs.CourseNs
{
    public enum SubjectType
    {
        generalCulture,
        literature,
        international,
        moral,
        generalScience,
        physics,
        math,
        chemistry,
        music,
        painting,
        athletics,
        ballSports,
        comprehensive,
    }
}
