/*
 * Where a course takes place; six kinds numbered 0 to 5.
 */
namespace ProjectSchoolNs.CourseNs
{
    /// <summary>
    /// 上课地点类型
    /// </summary>
    public enum CoursePlaceType
    {
        mainClassRoom,
        facility,
        outside,
        any,
        club,
        Rally,
    }
}
