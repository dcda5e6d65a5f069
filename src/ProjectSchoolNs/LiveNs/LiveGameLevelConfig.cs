/*
 * One row per school level, keyed by SchoolLevel as a plain int and listed in
 * LiveGamePlayModuleConfig.LiveGameLevelConfigs.
 */
using System;
using ProjectSchoolNs.MajorNs;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 各学校等级下的直播玩法设置：同时等待加入的观众上限，观众学生的目标专业
    /// </summary>
    [Serializable]
    public class LiveGameLevelConfig
    {
        public int SchoolLevel;
        public int MaxWaitUserCount;
        public TargetMajorSelector TargetMajor;
    }
}
