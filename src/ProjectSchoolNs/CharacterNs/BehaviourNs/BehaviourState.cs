namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    public enum BehaviourState
    {
        /// <summary>
        /// 等待开始 
        /// </summary>
        WaitingStart,
        /// <summary>
        /// 进行中
        /// </summary>
        Underway,
        /// <summary>
        /// 暂停状态
        /// </summary>
        Pause,
        /// <summary>
        /// 结束
        /// </summary>
        End,
    }
}
