/*
 * Stands in for a match mini-game that has no play of its own. Prepare fixes both teams' scores
 * and records every participating character entity. The state then moves Prepare, Playing, Idle
 * through StartGame and EndGame. InGame tells whether an entity was recorded during Prepare.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 自定义社团在比赛中的小游戏
    /// </summary>
    public sealed class CustomMatchClubMiniGame : IClubMiniGame
    {
        private ClubBase club;
        private IClubMiniGame.GameState gameState;
        public IClubMiniGameTeam TeamA { get; private set; }
        public IClubMiniGameTeam TeamB { get; private set; }
        private List<CharacterEntity> CharacterEntities = new List<CharacterEntity>();

        public CustomMatchClubMiniGame(ClubBase club)
        {
            this.club = club;
        }

        ClubBase IClubMiniGame.Club => club;
        bool IClubMiniGame.IsPlaying => gameState == IClubMiniGame.GameState.Playing;

        void IClubMiniGame.Prepare(IClubMiniGame.GameType gameType, MiniGameTeamInfo[] teamConfigs, bool shouldWin)
        {
            gameState = IClubMiniGame.GameState.Prepare;
            // Passes true as the match flag and 100 as the score scale; a and b become the fixed
            // scores of teams A and B.
            IClubMiniGame.GenScoreAB(true, shouldWin, 100, out int a, out int b);
            TeamA = new CustomMiniGameTeam(teamConfigs[0], a);
            // With only one team config, TeamB stays null.
            TeamB = (teamConfigs.Length <= 1) ? null : new CustomMiniGameTeam(teamConfigs[1], b);

            // Records entities from every team config, including null slots from empty student
            // positions.
            foreach (var item in teamConfigs)
            {
                foreach (var entity in item.Entities)
                {
                    CharacterEntities.Add(entity);
                }
            }
        }

        void IClubMiniGame.StartGame()
        {
            gameState = IClubMiniGame.GameState.Playing;
        }

        void IClubMiniGame.EndGame()
        {
            // EndGame leaves the state unchanged unless the game is Playing or Timeup, so ending
            // from Prepare or Idle has no effect.
            if (gameState == IClubMiniGame.GameState.Playing || gameState == IClubMiniGame.GameState.Timeup)
            {
                gameState = IClubMiniGame.GameState.Idle;
            }
        }

        bool IClubMiniGame.InGame(CharacterEntity characterEntity)
        {
            return CharacterEntities.Contains(characterEntity);
        }
    }
}
