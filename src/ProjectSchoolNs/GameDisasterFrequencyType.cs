namespace ProjectSchoolNs
{
    public enum GameDisasterFrequencyType
    {
        /// <summary>
        /// 低频次
        /// </summary>
        Low,

        /// <summary>
        /// 正常频次
        /// </summary>
        Normal,

        /// <summary>
        /// 高频次
        /// </summary>
        Hight
    }
}
