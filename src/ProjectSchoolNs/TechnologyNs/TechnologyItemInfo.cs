/*
 * Runtime record for one technology node. It pairs the node and its graph with mutable unlock
 * state, research state, progress and a purchase flag, while Id and Stage are read straight from
 * the node.
 */
using System.Collections.Generic;
using Zennerix.School.Subject;

namespace ProjectSchoolNs.TechnologyNs
{
    public class TechnologyItemInfo : IReadOnlyTechnologyItemInfo
    {
        private TechnologyGraph graph;
        private TechnologyNode data;
        private bool isStage; //阶段性技术树

        public long Id => data.Id;
        public TechnologyGraph Graph => graph;
        public TechnologyNode Data => data;
        public bool IsStage => isStage;
        public int Stage => data.LevelNeeded;

        public TechnologyItemUnlockState UnlockState { get; set; }
        public TechnologyItemResearchState ResearchState { get; set; }
        public float Progress { get; set; }
        public bool HasBeenPurchased { get; set; }

        public TechnologyItemInfo(TechnologyGraph graph, TechnologyNode data, bool isStage)
        {
            this.graph = graph;
            this.data = data;
            this.isStage = isStage;
            // Replaces the node's AttachContent with a new empty list, so any entries already
            // attached to that node are discarded whenever another info is built for it.
            this.data.AttachContent = new List<(I_GameContentSources, UnlockDataContent)>();
        }
    }
}
