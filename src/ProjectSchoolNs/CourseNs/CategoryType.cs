/*
 * Course category kinds; max equals 5, the number of entries before it.
 */
namespace ProjectSchoolNs.CourseNs
{
    public enum CategoryType
    {
        science,
        culture,
        sports,
        arts,
        other,
        max,
    }
}
