namespace Zennerix.GameItemSystem
{
    /// <summary>
    /// 物品自用效果的组合掩码
    /// </summary>
    public static class GameItemType
    {
        /// <summary>
        /// 背包里撑起来使用的物品（雨伞），室外下雨时角色用它切换到打伞动作
        /// </summary>
        public const GameItemSelfUseFuncationType BagItemType = GameItemSelfUseFuncationType.umbrella;
    }
}
