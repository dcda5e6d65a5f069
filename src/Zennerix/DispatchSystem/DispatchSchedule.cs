using UnityEngine;
using UnityEngine.Timeline;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 派遣日程表：每条 DispatchTrack 是一个循环的日程（1 秒 = 24 小时），片段期间开放其派遣事件
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MiniGame/Dispatch/DispatchSchedule", fileName = "DispatchSchedule")]
    public class DispatchSchedule : TimelineAsset
    {
    }
}
