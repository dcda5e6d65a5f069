/*
 * Training-court contracts: a mini-game team exposes name, pivot, score and strategy runtime, and
 * a training court adds its current furniture, club setup, and start and end of training driven by
 * team infos.
 */
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public interface IClubMiniGameTeam
    {
        string TeamName { get; }
        Transform Pivot { get; }
        int Score { get; }

        IClubStrategyRuntime StrategyRuntime { get; }
    }

    public interface IClubTrainCourt : IClubCourt
    {
        //当前家具
        FurnitureInstance CurrentFurniture { get; }
        void InitClub(ClubBase club);

        void StartTrain(MiniGameTeamInfo[] miniGameTeamConfigs);

        void EndTrain();
    }
}
