/// <summary>
/// 有固定判断的家具类型 ID（FurnitureTypeSelector.FurnitureTypeID）；
/// 12、13 为两种门（寻路与设施连通处的“单门”“对门”），14 与 13 一样按墙生成，为窗
/// </summary>
public enum FurnitureTypeName
{
    透明玻璃门 = 12,
    不透明门 = 13,
    窗 = 14,
    灯,
    简易折形楼梯,
    进阶折形楼梯,
}
