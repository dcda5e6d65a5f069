/*
 * Runs a custom club match. It builds a court from the club's highest-power court, then, when the
 * battle triggers, gives the court's mini-game two teams: the player side and the rival. Only the
 * player team gets its character entities filled in from the court's first team.
 */
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 自定义社团的比赛
    /// </summary>
    public class CustomClubMatch : ClubMatch
    {
        public CustomClubMatch(ClubBase club, MatchSpot spot, bool showGame)
            : base(club, spot, showGame)
        {
        }

        protected override void OnStartPlanInitCourt()
        {
            var clubCourt = club.ClubWidget.MaxPowerCourt;
            // The order matters: the court is initialised, bound to the club, and only then copies
            // the source court's state.
            var court = new CustomClubCourt(clubCourt);
            court.InitCourt();
            court.InitClub(club);
            court.CopyFrom(clubCourt);
            Court = court;
        }

        protected override void TriggerBattle()
        {
            base.TriggerBattle();
            Court.StartMatch(club);

            MiniGameTeamInfo[] teamInfos = new MiniGameTeamInfo[]
            {
                new MiniGameTeamInfo
                (
                    club.player,
                    Court.Config.ClubMemberCount,
                    Court.StrategyCategoryRuntime.GetStrategyRuntime()
                ),
                new MiniGameTeamInfo
                (
                    rival,
                    Court.Config.ClubMemberCount,
                    rival.StrategyRuntime
                ),
            };

            // Fills entities slot by slot from team 0's students; an empty student slot leaves a
            // null entity. The rival team's entities are not set here.
            var students = Court.Teams[0].students;
            for (int i = 0; i < students.Length; i++)
            {
                teamInfos[0].Entities[i] = students[i]?.CharacterEntity;
            }

            Court.Game.Prepare(IClubMiniGame.GameType.Match, teamInfos, shouldWin);
        }
    }
}
