namespace Zennerix.MissionSystem
{
    public enum NodeStateType
    {
        /// <summary>
        /// 等待运行
        /// </summary>
        WaitRun,
        /// <summary>
        /// 正在运行
        /// </summary>
        Running,
        /// <summary>
        /// 已完成
        /// </summary>
        Completed,
    }

}
