/*
 * Ties each challenge level to a mission. The nested Info reuses or opens the configured mission
 * and uses the first condition of its main condition group as the progress source. Setup
 * subscribes to the mission module's closed event and starts the mission unless the info is
 * already completed. Closing the tracked mission counts one completion and restarts it while set
 * up. Level changes stop the mission and start it again, and Shutdown unsubscribes and closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Common;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    /// <summary>限时选课挑战项目</summary>
    [Serializable]
    public class LevelMissionChallenge : LevelChallengeBase<LevelMissionChallenge.Info, LevelMissionChallengeConfig>
    {
        public class Info : LevelInfoBase<LevelMissionChallenge>
        {
            private IMission mission;
            private ConditionNode conditionNode;

            public override ChallengeReward Reward => levelConfig.Reward;
            /// <summary>
            /// Returns an empty name when the mission graph asset is not found.
            /// </summary>
            public override string Name
            {
                get
                {
                    if (Module<MissionModule>.Instance.TryGetMissionGrphAsset(levelConfig.MissionId,
                            out var missionGrph))
                    {
                        return missionGrph.GetMissionName();
                    }

                    return "";
                }
            }

            protected override void OnSetup()
            {
                // An already completed info neither subscribes nor starts a mission, yet IsSetup
                // still becomes true.
                if (IsCompleted)
                    return;
                Module<MissionModule>.Instance.OnMissionClosed += OnMissionClosed;
                StartMission();
            }

            protected override void OnSetLevel()
            {
                base.OnSetLevel();
                // Closes the previous level's mission before opening the one for the new level.
                StopMission();
                StartMission();
            }

            private void StartMission()
            {
                // Reuses a mission already open with this id; otherwise opens a new graph mission.
                if (!Module<MissionModule>.Instance.TryGetOpenedMissionById(levelConfig.MissionId, out mission))
                {
                    mission = Module<MissionModule>.Instance
                        .OpenGraphMission(levelConfig.MissionId, (DynamicPorperty)null);
                }

                if (mission is MissionGrph missionGrph)
                {
                    ConditionGroupNode mainConditionGroup = null;
                    // An empty MainConditionGroup takes the first group in the dictionary. A named
                    // group that is not found leaves conditionNode unset.
                    if (string.IsNullOrEmpty(levelConfig.MainConditionGroup))
                    {
                        mainConditionGroup = missionGrph.ConditionGroupDic.Values.FirstOrDefault();
                    }
                    else
                    {
                        missionGrph.ConditionGroupDic.TryGetValue(levelConfig.MainConditionGroup, out mainConditionGroup);
                    }

                    if (mainConditionGroup)
                    {
                        using (var conditions = CollectionPool.GetCollectionScope<List<ConditionNode>>())
                        {
                            mainConditionGroup.GetConditions(conditions.Collection);
                            // Only the group's first condition drives progress.
                            conditionNode = conditions.Collection.FirstOrDefault();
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
                    Module<MissionModule>.Instance.CloseMissionByInstanceId(mission.InstanceId);
                    mission = null;
                }

                // With both fields cleared, OnGetProgressRange falls back to its default range.
                conditionNode = null;
            }

            protected override Vector2Int OnGetProgressRange()
            {
                // A completed info shows (1,1), which is full. With no condition node it shows
                // (0,1), which is empty.
                if (IsCompleted)
                    return Vector2Int.one;
                if (conditionNode)
                    return conditionNode.GetMinMaxProgress();
                return Vector2Int.up;
            }

            private void OnMissionClosed(IMission mission)
            {
                // Only the mission this info opened or reused counts.
                if (this.mission != mission)
                    return;
                Completed(1);
                // A new mission is opened only while this info is still set up.
                if (IsSetup)
                {
                    StopMission();
                    StartMission();
                }
            }
        }
    }
}
