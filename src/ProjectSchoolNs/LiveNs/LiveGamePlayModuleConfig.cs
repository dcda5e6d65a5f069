/*
 * Gathers every live-stream play setting in one data asset, grouped under inspector headers for
 * commands, viewers and score.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 直播玩法配置：弹幕指令、各平台设定、各学校等级的设定、考试奖励档和观众学生的生源点
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/LiveGamePlayModuleConfig")]
    public class LiveGamePlayModuleConfig : ScriptableObject, IConfig
    {
        [Header("指令")]
        public CommandParamParsePart[] CommandParamParseParts = new CommandParamParsePart[0];
        /// <summary>
        /// SerializeReference lets the list hold different CommandConfig subclasses, each
        /// serialized with its own fields.
        /// </summary>
        [SerializeReference]
        public List<CommandConfig> CommandConfigs = new List<CommandConfig>();
        /// <summary>
        /// 积分不足时观众角色头顶的提示
        /// </summary>
        public I18nText NotEnoughScoreMsg;

        [Header("观众")]
        public LiveGamePlatformConfig[] LiveGamePlatformConfigs = new LiveGamePlatformConfig[0];
        public LiveGameLevelConfig[] LiveGameLevelConfigs = new LiveGameLevelConfig[0];
        public StudentSourceConfigV2 StudentSourceConfig;

        /// <summary>
        /// InitScore is unsigned, matching the ulong score fields in LiveUserScore.
        /// </summary>
        [Header("积分")]
        public ulong InitScore;
        /// <summary>
        /// 考试后学生奖励折算观众积分的系数
        /// </summary>
        public float ScoreFactor = 1;
        /// <summary>
        /// The exam reward tiers; LiveStudentExamResult.level points at one of these.
        /// </summary>
        public List<LiveExamLevelConfig> examLevelConfigs = new List<LiveExamLevelConfig>();
    }
}
