/*
 * Contract for a club court: its club, config and match flag; viewing-point scale, offset, anchor
 * and position overrides; teams; the current strategy category runtime with a change event and
 * setter; initialization, member clearing and the running mini-game.
 */
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public interface IClubCourt
    {
        long ClubId { get; }
        ClubCourtConfig Config { get; }
        bool IsMatch { get; }
        ClubBase Club { get; }

        //球场观赏点缩放比例
        float PointScale { get; }
        Vector3 PointOffset { get; }
        Transform[] PositionsOverwrite { get; }
        Transform PointAnchor { get; }

        ClubTeam[] Teams { get; }

        IClubStrategyCategoryRuntime StrategyCategoryRuntime { get; }
        event System.Action<IClubStrategyCategoryRuntime> OnStrategyCategoryRuntimeChange;

        //玩法
        void SetStrategyCategoryRuntime(IClubStrategyCategoryRuntime strategyRuntimeCategory);

        void InitCourt();
        void ClearMembers();

        bool HasMember { get; }
        IClubMiniGame Game { get; }
    }
}
