namespace ProjectSchoolNs.FocusNs
{
    public enum CrossLevelNavSelectMode
    {
        /// <summary>
        /// 自动，有保存按保存的，无保存按下方向
        /// </summary>
        Auto,
        /// <summary>
        /// 第一个元素
        /// </summary>
        First,
        /// <summary>
        /// 最后一个元素
        /// </summary>
        Last,
        /// <summary>
        /// 用户自定义
        /// </summary>
        Custom,
    }
}
