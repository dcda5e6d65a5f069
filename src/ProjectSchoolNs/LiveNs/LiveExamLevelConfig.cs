using System;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 考试奖励档：指定名次、前若干比例，或参与即得；达到的观众加 reward 积分
    /// </summary>
    [Serializable]
    [I18nText]
    public class LiveExamLevelConfig
    {
        public enum Type
        {
            ExactRank,
            ProportionalRank,
            Participation,
        }

        public Type type;

        /// <summary>
        /// ExactRank 的名次（从 1 开始）
        /// </summary>
        public int rank;

        /// <summary>
        /// ProportionalRank 的比例，如 0.1 为前 10%
        /// </summary>
        public float proportion;

        public int reward;
        public I18nText text;
        public Color bgColor = Color.white;
    }
}
