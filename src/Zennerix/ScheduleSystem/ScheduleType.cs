/*
 * Labelled schedule categories; Research is declared last, at value 3, after work, rest and other.
 */
using ProjectSchoolNs;

namespace Zennerix.ScheduleSystem
{
    /// <summary>
    /// 行程类型
    /// </summary>
    public enum ScheduleType
    {
        [EnumLabel("工作")]
        work,
        [EnumLabel("休息")]
        rest,
        [EnumLabel("其他类型")]
        other,
        [EnumLabel("研究")]
        Research
    }
}
