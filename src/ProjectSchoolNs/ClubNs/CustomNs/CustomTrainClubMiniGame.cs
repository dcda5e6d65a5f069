/*
 * Runs a custom club training session inside an event circle, with no per-frame logic. Teams are
 * created with the event circle's transform as pivot. During prepare, each team's position is
 * reset and the job animation ids for its strategy positions are written into the event circle's
 * "AnimationIds" property. Both steps run before the base prepare.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 自定义社团的训练小游戏
    /// </summary>
    public class CustomTrainClubMiniGame : ClubMiniGameByEC
    {
        private CustomMiniGameTeam teamA;
        private CustomMiniGameTeam teamB;
        /// <summary>
        /// Key of the event-circle property that receives the animation id array.
        /// </summary>
        private const string PropertyName = "AnimationIds";

        public override IClubMiniGameTeam TeamA => teamA;
        public override IClubMiniGameTeam TeamB => teamB;

        public CustomTrainClubMiniGame(ClubBase club, EventCircle.EventCircleInstanceV2 ec)
            : base(club, ec)
        {
        }

        protected override void OnInitCourt() { }
        protected override void OnInitTeams()
        {
            // 创建队伍
            IClubMiniGame.GenScoreAB(IsMatch, shouldWin, 100, out int a, out int b);
            // Both teams use the event circle's transform as pivot; teamB stays null when only one
            // team config exists.
            this.teamA = new CustomMiniGameTeam(TeamAName, teamConfigs[0], ec.transform, a);
            this.teamB = (teamConfigs.Length <= 1) ? null : new CustomMiniGameTeam
            (
                TeamBName,
                teamConfigs[1],
                ec.transform,
                b
            );
        }

        protected override void OnPrepare()
        {
            // Team resets run before base.OnPrepare; ResetTeamAnimation returns early for a null
            // team.
            ResetTeamPosition(teamA, false);
            ResetTeamPosition(teamB, false);
            ResetTeamAnimation(teamA);
            ResetTeamAnimation(teamB);
            base.OnPrepare();
        }

        protected override void OnStartGame() { }

        protected override void OnUpdateGame(float dt)
        {
        }

        public void ResetTeamAnimation(IClubMiniGameTeam team)
        {
            if (team == null)
            {
                return;
            }

            // Teams are matched to event-circle actors by team name; a team with no actor gets no
            // animation ids.
            if (!ec.ActorsDic.TryGetValue(team.TeamName, out var actor))
            {
                return;
            }

            // Only positions that have an actor agent get an id: 5 agents and 3 positions give 3
            // ids, while 2 agents and 3 positions give 2.
            int count = Mathf.Min(
                actor.agentList.Count,
                team.StrategyRuntime.Positions.Length);
            int[] animationIds = new int[count];
            for (int i = 0; i < count; i++)
            {
                // The club must be a CustomClub; each position's jobIndex is used directly as an
                // index into the mod data's job definitions.
                var club = this.club as CustomClub;
                int jobIndex = team.StrategyRuntime.Positions[i].jobIndex;
                var jobDefinition = club.ClubCompositionModData.Club.MemberJobDefinitionProxies[jobIndex];
                animationIds[i] = jobDefinition.AnimationId;
            }
            // The whole id array is written each time, replacing any earlier value.
            ec.porperty.SetPorperty(PropertyName, animationIds);
        }
    }
}
