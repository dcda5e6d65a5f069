using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// 社团比赛
    /// </summary>
    public interface IClubMatch
    {
        /// <summary>
        /// 比赛档次
        /// </summary>
        MatchSpot Spot { get; }

        /// <summary>
        /// Club that owns this match.
        /// </summary>
        ClubBase Club { get; }

        /// <summary>
        /// Court on which the match is played.
        /// </summary>
        IClubMatchCourt Court { get; }

        /// <summary>
        /// 对手
        /// </summary>
        ClubMatchSchool Rival { get; set; }
        
        /// <summary>
        /// 概率
        /// </summary>
        float WinRate { get; }

        /// <summary>
        /// 刷新概率
        /// </summary>
        void CalculateWinRate();

        /// <summary>
        /// 开始比赛
        /// </summary>
        void Start();

    }
}
