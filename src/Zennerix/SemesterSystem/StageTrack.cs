using UnityEngine.Timeline;

namespace Zennerix.SemesterSystem
{
    /// <summary>
    /// 学期时间轴上的一条阶段轨道：每个片段是一个阶段，起止时间为一年中的第几天
    /// </summary>
    [TrackClipType(typeof(SemesterStageAssetBase))]
    public class StageTrack : TrackAsset
    {
    }
}
