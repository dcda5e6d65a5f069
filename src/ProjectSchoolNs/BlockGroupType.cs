/*
 * Labelled categories for grouping blocks (currency, students, teachers, items, furniture), plus a
 * separate enum that picks a cell or vertical layout.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs
{
    [EnumLabel("分类种类")]
    public enum BlockGroupType
    {
        [EnumLabel("货币")]
        currency,
        [EnumLabel("学生")]
        student,
        [EnumLabel("老师")]
        teacher,
        [EnumLabel("物品")]
        item,
        [EnumLabel("家具")]
        furniture,
    }

    public enum BlockUIType
    {
        cell,
        vertical
    }
}
