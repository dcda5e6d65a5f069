/*
 * Stage reward configuration. The type picks money or reputation and the weight sets its chance.
 * The amount comes from a default milestone or, when useProgress is set, from milestone arrays
 * that map progress to amounts, within ranges for each type.
 */
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.SemesterSystem
{
    public struct StageRewardConfig
    {
        [EnumLabel("类型")]
        public RewardType type;
        [EnumLabel("是否使用进度奖励")]
        public bool useProgress;
        [EnumLabel("权重/概率")]
        public float weight;
        [EnumLabel("默认数值作为奖励")]
        public StageRewardMilestone_money DefaultStageRewardMilestone_money; // 默认数值作为奖励
        public StageRewardMilestone_reputation DefaultStageRewardMilestone_reputation; // 默认数值作为奖励
         [EnumLabel("根据进度换算数值作为奖励")]
        public StageRewardMilestone_money[] stageRewardMilestone_money; // 根据进度换算数值作为奖励
        public StageRewardMilestone_reputation[] stageRewardMilestone_reputation; // 根据进度换算数值作为奖励
        [EnumLabel("声望上下限")]
        public Vector2Int reputationRange; // 声望上下限
        [EnumLabel("金钱上下限")]
        public Vector2Int moneyRange; // 金钱上下限

        /// <summary>
        /// money is 0 and reputation is 1, so a zero-initialized config defaults to a money reward.
        /// </summary>
        public enum RewardType
        {
            money,
            reputation,
        }
    }

    /// <summary>
    /// Pairs a progress value with a money amount; the reputation milestone below has the same
    /// shape.
    /// </summary>
    public struct StageRewardMilestone_money
    {
        public float progress;
        public int money;
    }

    public struct StageRewardMilestone_reputation
    {
        public float progress;
        public int reputation;
    }
}
