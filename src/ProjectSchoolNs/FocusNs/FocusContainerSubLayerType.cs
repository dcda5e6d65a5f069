namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 子容器层级类型（按需求自己加）
    /// </summary>
    public enum FocusContainerSubLayerType
    {
        /// <summary>
        /// 普通，没有壳
        /// </summary>
        None = 0,
        /// <summary>
        /// 底部容器
        /// </summary>
        Bottom = 1,
        /// <summary>
        /// 中间 - 第0层
        /// </summary>
        Middle0 = 2,
        /// <summary>
        /// 中间 - 第1层
        /// </summary>
        Middle1 = 3,
        /// <summary>
        /// 中间 - 第2层
        /// </summary>
        Middle2 = 4,
        /// <summary>
        /// 中间 - 第3层
        /// </summary>
        Middle3 = 5,
        /// <summary>
        /// 覆盖层，如对话框
        /// </summary>
        Overlay = 6,
        /// <summary>
        /// 短暂阻挡层，如过场动画
        /// </summary>
        Block = 7,
    }
}
