/*
 * Runs one music mini-game team. It places each event-circle actor at its strategy position
 * relative to the team pivot and gives each a member slot set up for that position's job. It wraps
 * each actor in a MusicTeamPlayer and forwards start, update and end to all of them. In matches
 * the shown score climbs toward the target score over time, and ending snaps it to the target.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    /// <summary>
    /// 小游戏队伍
    /// </summary>
    public class MusicMiniGameTeam : IClubMiniGameTeam
    {
        private MiniGameTeamInfo team;
        private MusicClubMiniGame game;
        private string teamName;
        private Transform povit;
        /// <summary>
        /// The fractional running score; score holds its rounded value.
        /// </summary>
        private float scoref;
        private int score;
        private int targetScore;
        private List<MusicTeamPlayer> teamPlayers = new();

        public string TeamName => teamName;
        public Transform Pivot => povit;
        public int Score => score;
        public IClubStrategyRuntime StrategyRuntime => team.StrategyRuntime;

        public MusicMiniGameTeam(string teamName, MusicClubMiniGame game, MiniGameTeamInfo team, Transform povit, int score)
        {
            this.game = game;
            this.team = team;
            this.teamName = teamName;
            this.povit = povit;
            // The given score becomes the target, and Score starts at 0.
            this.targetScore = score;
        }

        /// <summary>
        /// 初始化成员槽位
        /// </summary>
        public void InitMemberSlots(ref SimpleElementContainer<MemberSlot>.InitElementScope scope)
        {
            // Cleared first, so re-initialising never keeps players from an earlier game.
            teamPlayers.Clear();
            if (!game.EC.ActorsDic.TryGetValue(teamName, out var actor))
            {
                return;
            }

            for (int i = 0; i < actor.agentList.Count; i++)
            {
                //获取演员
                var actorAgent = actor.agentList[i];
                // Agents without a character are skipped, but i still indexes both the agent list
                // and the strategy positions, so position i stays tied to agent i.
                if (actorAgent.Character != null)
                {
                    //设置扮演位置
                    actorAgent.StaticPosition = team.StrategyRuntime.GetPositionPoint(i, game.ClubCourt, povit.localToWorldMatrix);
                    actorAgent.StaticRotation = actorAgent.rotationY;
                    actorAgent.useStaticTransform = true;

                    MemberSlot slot = scope.TakeOne();
                    slot.transform.position = actorAgent.StaticPosition;
                    var position = team.StrategyRuntime.Positions[i];
                    // The position's jobIndex indexes the club config's job definitions, and the
                    // slot shows that job.
                    var jobDefinition = game.Club.ClubConfig.jobDefinitions[position.jobIndex];
                    slot.SetData(jobDefinition);
                    teamPlayers.Add(new MusicTeamPlayer(game, this, actorAgent, slot));
                }
            }
        }

        /// <summary>
        /// 开始演奏
        /// </summary>
        public void StartGame()
        {
            foreach (var teamPlayer in teamPlayers)
            {
                teamPlayer.Start();
            }
        }

        public void Update(float dt)
        {
            foreach (var teamPlayer in teamPlayers)
            {
                teamPlayer.Update(dt);
            }

            // Only matches animate the score; in training Score stays 0 until EndGame sets it to
            // the target.
            if (game.Type == IClubMiniGame.GameType.Match)
            {
                //在比赛结束前5秒达到目标分数
                float duration = Mathf.Max(game.Club.ClubConfig.matchDuration - 5f, 5f);
                // Uses unscaled delta time rather than dt. With matchDuration 65, duration is 60
                // and the rate is 100/60 ≈ 1.67 points per second, reaching 100 after 60 seconds.
                // With matchDuration 8, duration is max(3, 5) = 5.
                scoref = Mathf.MoveTowards(scoref, targetScore, 100f / duration * Time.unscaledDeltaTime);
                score = Mathf.RoundToInt(scoref);
            }
        }

        public void EndGame()
        {
            // The score jumps to the target whether or not the animated value had reached it.
            score = targetScore;
            foreach (var teamPlayer in teamPlayers)
            {
                teamPlayer.End();
            }
        }
    }
}
