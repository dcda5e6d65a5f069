/*
 * Mission graph for one semester stage. Building its UI block marks it as a semester mission and
 * asks the mission window for a stage block. CalculateStageReward collects every condition of the
 * enabled groups, sums their money and reputation rewards, turns their mean progress into a rank
 * and shows the end panel. The start and end days are kept out of serialization, so they are not
 * saved with the asset.
 */
using System;
using System.Collections.Generic;
using MissionSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Zennerix.MissionSystem;

namespace Zennerix.SemesterSystem
{
    /// <summary>
    /// 学期阶段任务：在阶段开始日打开，显示在任务窗口的阶段栏；阶段结束时按各条件的进度结算奖励
    /// </summary>
    public class SemesterStage : MissionGrph
    {
        /// <summary>
        /// 阶段起止（一年中的第几天）
        /// </summary>
        [NonSerialized]
        public int stageStartTime;

        [NonSerialized]
        public int stageEndTime;

        protected override MissionUIBlock CreateUIBlock()
        {
            isSemesterMission = true;
            return MissionWindow.Instance.CreateStageUIBlock(this);
        }

        /// <summary>
        /// 汇总启用的条件组中各条件的奖励，评级按平均进度，并打开结算面板
        /// </summary>
        public StageReward CalculateStageReward()
        {
            var reward = new StageReward();
            var conditions = new List<ConditionNode>();
            foreach (var group in ConditionGroupDic.Values)
            {
                if (group.Enable)
                {
                    group.GetConditions(conditions);
                }
            }

            float progress = 0;
            foreach (var condition in conditions)
            {
                var result = condition.CalculateCiditionReward();
                // Each condition adds only the part of its result that matches its configured
                // reward type, so a money condition never adds reputation.
                reward.money += condition.stageReward.type == StageRewardConfig.RewardType.money ? result.money : 0;
                reward.reputation += condition.stageReward.type == StageRewardConfig.RewardType.reputation ? result.reputation : 0;
                progress += condition.GetProgress();
            }

            if (conditions.Count > 0)
            {
                // With no conditions the mean stays 0, which gives the lowest rank.
                progress /= conditions.Count;
            }

            var levels = Enum.GetValues(typeof(LevelRank)).Length;
            // Example: with four ranks, a mean progress of 0.6 gives floor(2.4), index 2; a
            // progress of 1 gives 4, which is clamped to 3; the index is cast straight to
            // LevelRank.
            reward.level = (LevelRank)Mathf.Clamp(Mathf.FloorToInt(progress * levels), 0, levels - 1);

            var panel = ObjectTable.GetUIDataInstanceComponment<StageEndPanel>(nameof(StageEndPanel), UILayer.TopUI);
            // If no panel comes back, the reward is still returned but not shown.
            if (panel)
            {
                panel.SetData(this, reward);
            }

            return reward;
        }
    }
}
