/*
 * A challenge driven by a graph mission. Its info opens the mission on setup, or reuses an already
 * open one, and takes one condition node from it to report progress. Each time that exact mission
 * closes, the info records one completion and, if still set up, restarts the mission. The reward
 * is the fixed config value, and shutdown unsubscribes and closes the mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.MissionNs;
using Zennerix.MissionSystem;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class MissionChallenge : ChallengeBase<MissionChallenge.Info>
    {
        [MissionSelector] public long MissionId;
        public string MainConditionGroup;
        public ChallengeReward Reward;

        public class Info : ChallengeInfo<MissionChallenge>
        {
            private IMission mission;
            private ConditionNode conditionNode;

            /// <summary>
            /// Returns the configured reward unchanged, whatever the completion state.
            /// </summary>
            public override ChallengeReward Reward => GenericChallenge.Reward;
            public override string Name
            {
                get
                {
                    // Looked up on every read; the name is an empty string when no graph asset
                    // exists for the mission id.
                    if (Module<MissionModule>.Instance.TryGetMissionGrphAsset(challenge.MissionId, out var grph))
                    {
                        return grph.GetMissionName();
                    }

                    return "";
                }
            }

            protected override void OnSetup()
            {
                // An already completed info neither subscribes to mission closures nor opens the
                // mission.
                if (IsCompleted) return;
                Module<MissionModule>.Instance.OnMissionClosed += OnMissionClosed;
                StartMission();
            }

            private void StartMission()
            {
                // Reuses an already opened or active mission with this id so a loaded game does not
                // open a second copy.
                if (!Module<MissionModule>.Instance.TryGetOpenedOrActiveMissionById(challenge.MissionId, out mission))
                {
                    mission = Module<MissionModule>.Instance.OpenGraphMission(challenge.MissionId);
                }

                // A condition node is found only when the mission is a MissionGrph; otherwise
                // conditionNode stays null and progress falls back to (0, 1).
                if (mission is MissionGrph missionGrph)
                {
                    ConditionGroupNode conditionGroupNode = null;
                    // With no group name, the first group in dictionary enumeration is used. A
                    // name that is not present leaves the group null, and with it the condition
                    // node.
                    if (string.IsNullOrEmpty(challenge.MainConditionGroup))
                    {
                        conditionGroupNode = missionGrph.ConditionGroupDic.Values.FirstOrDefault();
                    }
                    else
                    {
                        missionGrph.ConditionGroupDic.TryGetValue(challenge.MainConditionGroup, out conditionGroupNode);
                    }

                    if (conditionGroupNode != null)
                    {
                        // The pooled list is returned when the scope ends; only the first
                        // condition node is kept.
                        using (CollectionPool.GetCollectionScope<List<ConditionNode>>(out var listPool))
                        {
                            conditionGroupNode.GetConditions(listPool);
                            conditionNode = listPool.FirstOrDefault();
                        }
                    }
                }
            }

            protected override void OnShutdown()
            {
                Module<MissionModule>.Instance.OnMissionClosed -= OnMissionClosed;
                StopMission();
            }

            private void StopMission()
            {
                if (ObjectUtility.IsNotNull(mission))
                {
                    // The mission is closed by instance id and the reference cleared, so
                    // OnMissionClosed no longer matches it.
                    Module<MissionModule>.Instance.CloseMissionByInstanceId(mission.InstanceId);
                    mission = null;
                }

                conditionNode = null;
            }

            protected override Vector2Int OnGetProgressRange()
            {
                // Completed gives (1, 1), a condition node supplies its own min and max, and
                // otherwise (0, 1) is returned.
                if (IsCompleted) return Vector2Int.one;
                if (conditionNode)
                    return conditionNode.GetMinMaxProgress();
                return Vector2Int.up;
            }

            private void OnMissionClosed(IMission mission)
            {
                // Closures of other missions are ignored; the check compares object references.
                if (this.mission != mission) return;
                // Each closure counts as one completion. While still set up, the mission is closed
                // and reopened so that a new run begins.
                Completed(1);
                if (IsSetup)
                {
                    StopMission();
                    StartMission();
                }
            }
        }
    }
}
