namespace ProjectSchoolNs
{
    public enum GameDifficultyType
    {
        /// <summary>
        /// 简单
        /// </summary>
        Simple,

        /// <summary>
        /// 标准
        /// </summary>
        Normal,

        /// <summary>
        /// 困难
        /// </summary>
        Difficulty,

        /// <summary>
        /// 自定义
        /// </summary>
        Custom
    }
}
