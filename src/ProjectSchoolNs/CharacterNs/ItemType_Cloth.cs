/*
 * Bag reuses the item system's bag value, so a bitwise test against an item type matches it
 * directly. Shoe and hat are bits 12 and 13, which are 4096 and 8192.
 */
using Zennerix.GameItemSystem;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色身上穿戴类物品的标志位，与物品模板的 type 按位比较；背包即物品的“背”位，
    /// 鞋和帽子用其后未占用的位
    /// </summary>
    [System.Flags]
    public enum ItemType_Cloth
    {
        ItemType_Cloth_Bag = GameItemSelfUseFuncationType.bag,
        ItemType_Cloth_Shoe = 1 << 12,
        ItemType_Cloth_Hat = 1 << 13,
    }
}
