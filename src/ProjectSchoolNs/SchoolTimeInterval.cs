/*
 * Day periods of the school loop, as Chinese-named members numbered by declaration order; renaming
 * one keeps its value, but reordering changes the numeric values.
 */
namespace ProjectSchoolNs
{
    /// <summary>
    /// 学校循环中一天分为不同的时间段
    /// </summary>
    public enum SchoolTimeInterval
    {
            课间休息,
            课前,
            班会,
            第一节课,
            第二节课,
            午休,
            第三节课,
            第四节课,
            第五节课,
            放学后,
            夜间,
            周末,
            具体节日,
            考试
    }
}
