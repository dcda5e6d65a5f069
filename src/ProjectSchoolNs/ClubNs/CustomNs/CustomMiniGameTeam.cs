/*
 * Holds one mini-game team's fixed data: its team info, a score set at construction, and
 * optionally a name and pivot. The two-argument form leaves TeamName and Pivot null and is used by
 * the custom match game. The four-argument form is used by the training game, which looks up
 * actors by TeamName.
 */
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 小游戏队伍
    /// </summary>
    public class CustomMiniGameTeam : IClubMiniGameTeam
    {
        private MiniGameTeamInfo team;
        private string teamName;
        private Transform pivot;
        private int score;

        public string TeamName => teamName;
        public Transform Pivot => pivot;
        public int Score => score;
        public IClubStrategyRuntime StrategyRuntime => team.StrategyRuntime;

        public CustomMiniGameTeam(MiniGameTeamInfo team, int score)
        {
            this.team = team;
            this.score = score;
        }

        public CustomMiniGameTeam(string teamName, MiniGameTeamInfo team, Transform pivot, int score)
        {
            this.team = team;
            this.teamName = teamName;
            this.pivot = pivot;
            this.score = score;
        }
    }
}
