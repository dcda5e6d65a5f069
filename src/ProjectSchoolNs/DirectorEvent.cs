using System;
using ProjectSchoolNs.MissionNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 导演系统的一个事件：排队 Delay 秒（游戏时间）后开启任务 MissionId；
    /// 等待中发生了 CancelOn 中的任一事件（如“招募学生”）则取消
    /// </summary>
    [Serializable]
    public class DirectorEvent
    {
        public string DebugName;
        [MissionSelector]
        public long MissionId;
        public float Delay;
        public string[] CancelOn = Array.Empty<string>();
    }
}
