/*
 * Serializable achievement condition that compares a selected statistic against an integer value
 * using a compare type.
 */
using FrameworkNs;
using ProjectSchoolNs.StatisticsNs;
using System;

namespace ProjectSchoolNs.AchievementNs
{
    [Serializable]
    public struct AchievementCondition
    {
        [StatisticsSelector]
        public long StatisticsId;
        public CompareType CompareType;
        public int Value;
    }
}
