/*
 * Match court contract: a club court that also exposes the rival school badge point, copies setup
 * from a training court, and starts and ends a match.
 */
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{

    public interface IClubMatchCourt : IClubCourt
    {
        /// <summary>
        /// 指向敌方学校徽章点位
        /// </summary>
        GameObject TargetSchoolBadgePoint { get; }

        void CopyFrom(IClubTrainCourt clubCourt);

        void StartMatch(ClubBase club);
        
        void EndMatch();
    }
}
