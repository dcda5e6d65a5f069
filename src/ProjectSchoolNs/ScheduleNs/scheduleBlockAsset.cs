/*
 * Data for one schedule block clip on a ScheduleTrack: enter, exit and decision behaviour groups,
 * with priorities that ScheduleInstance passes along.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Zennerix.ScheduleSystem;
using System;
using CharacterBehaviour;

namespace ProjectSchoolNs.ScheduleNs
{
    [Serializable]
    public class ScheduleBlockAsset : SSPlayableAsset, IScheduleBlockAsset
    {
        /// <summary>
        /// Each defaults to -1 and is passed unchanged as setPriority, or paired with DecisionGroup
        /// in GetCurrentBlock.
        /// </summary>
        public float overwrideEnterP = -1;
        public float overwrideExitP = -1;
        public float overwrideDecisionP = -1;
        public I18nText BlockNameI18n;

        [PostI18nText]
        string IScheduleBlockAsset.BlockName => BlockNameI18n.GetText();
        public CharacterBehaviourGroupV2 EnterGroup;
        public bool RemoveBehaviourOnExit;
        public CharacterBehaviourGroupV2 ExitGroup;
        public CharacterBehaviourGroupV2 DecisionGroup;
        public ScheduleType scheduleType;
        public ScheduleType ScheduleType => scheduleType;
        /// <summary>
        /// Returns an empty playable with no inputs; ScheduleInstance reads this asset's fields
        /// directly from the clip.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            return Playable.Create(graph, 0);
        }
    }
}
