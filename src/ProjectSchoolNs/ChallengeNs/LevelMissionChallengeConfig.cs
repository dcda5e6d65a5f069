/*
 * Per-level mission settings: which mission to run and which condition group tracks its progress.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.MissionNs;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class LevelMissionChallengeConfig : LevelChallengeConfig
    {
        [MissionSelector] public long MissionId;
        public string MainConditionGroup;
    }
}
