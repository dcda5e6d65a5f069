/*
 * Timeline clip asset that carries a DispatchEventV2 reference; the playable it creates is empty,
 * so the clip adds no behaviour during playback.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 日程轨道上的片段：片段期间开放的派遣事件
    /// </summary>
    public class DispatchEventPlayable : PlayableAsset
    {
        public DispatchEventV2 dispatch;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Create(graph);
        }
    }
}
