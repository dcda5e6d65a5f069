/*
 * Clip asset for stage tracks that only carries a stage mission graph; GetStage is virtual for
 * subclasses, and the playable it creates is empty.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Zennerix.SemesterSystem
{
    /// <summary>
    /// 阶段轨道上的片段：给出这个阶段的任务图
    /// </summary>
    public class SemesterStageAssetBase : PlayableAsset
    {
        public SemesterStage stage;

        public virtual SemesterStage GetStage => stage;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Create(graph);
        }
    }
}
