/*
 * Plain data filled by SemesterStage.CalculateStageReward and handed to the stage end panel.
 */
using System;

namespace Zennerix.SemesterSystem
{
    /// <summary>
    /// 学期阶段结束时的结算：金钱、声望和评级
    /// </summary>
    [Serializable]
    public class StageReward
    {
        public int money;
        public int reputation;
        public LevelRank level;
    }
}
