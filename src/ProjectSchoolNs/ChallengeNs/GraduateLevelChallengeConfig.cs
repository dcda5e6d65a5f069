/*
 * Per-level graduate target, with an optional filter on major difficulty.
 */
using System;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class GraduateLevelChallengeConfig : CommonLevelChallengeConfig
    {
        public bool CompletedMajor;
        public int MajorLevel;
        public Comparision Comparision;
    }
}
