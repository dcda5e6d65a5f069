/*
 * Serializable exam tier for a student source that pairs a pass-rate lower bound for triggering
 * with a relation value reward.
 */
using System;
using UnityEngine;
using ProjectSchoolNs;

namespace ProjectSchoolNs
{
    [Serializable]
    public struct StudentSourceExamLevel
    {
        /// <summary>
        /// 通过率触发区间下限
        /// </summary>
        public float minPassRate;

        /// <summary>
        /// 关系值奖励
        /// </summary>
        public float relationReward;

    }
}
