/*
 * Per-level settings: the reward, and in the common variant the value that completes the level
 * once.
 */
using System;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class LevelChallengeConfig
    {
        public ChallengeReward Reward;
    }
    [Serializable]
    public class CommonLevelChallengeConfig : LevelChallengeConfig
    {
        public int TargetValue;
    }
}
