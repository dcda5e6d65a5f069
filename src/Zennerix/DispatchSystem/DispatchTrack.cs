using UnityEngine.Timeline;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 日程轨道：学校等级在 [minLevel, maxLevel] 内时生效；monopolize 时这条轨道开放一个事件后不再检查其他轨道
    /// </summary>
    [TrackClipType(typeof(DispatchEventPlayable))]
    public class DispatchTrack : TrackAsset
    {
        public int minLevel;
        public int maxLevel = 999;
        public bool monopolize;
    }
}
