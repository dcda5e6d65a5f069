/*
 * Stall sale categories as single-bit values 1, 2, 4 and 8, with None at 0, so they can be
 * combined bitwise.
 */
using ProjectSchoolNs;

namespace Zennerix.GameItemSystem
{
    [EnumLabel("商品销售类型--摊位枚举")]
    public enum GameItemSaleType
    {
        None = 0,
        [EnumLabel("食物")] Food = 1 << 0,
        [EnumLabel("饮料")] Drink = 1 << 1,  
        [EnumLabel("教育")] Education = 1 << 2,
        [EnumLabel("娱乐")] Fun = 1 << 3,
    }
}
