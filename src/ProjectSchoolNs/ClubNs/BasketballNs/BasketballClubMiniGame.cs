/*
 * Runs one basketball session on a court described by a BasketballGameSceneConfig. Base-class
 * hooks set it up in stages. OnInitTeams builds team A and, when a second team config exists, team
 * B, and links them as rivals with opposite shouldWin. OnPrepare spawns the ball above the court,
 * OnStartGame starts the teams, and OnEndGame ends them and removes the ball. Each update
 * refreshes rival pairings for the side defending against the holder, updates both teams, and
 * pulls the ball back inside the court bounds. Players share the ball, its BallItem behaviour and
 * the state config lookup kept here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActorFinder;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using FrameworkNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Random = UnityEngine.Random;
namespace ProjectSchoolNs.ClubNs.BasketballNs
{
    public class BasketballClubMiniGame : ClubMiniGameByEC
    {
        [NonSerialized] public BasketballTeam teamA;
        [NonSerialized] public BasketballTeam teamB;

        public override IClubMiniGameTeam TeamA=> teamA;
        public override IClubMiniGameTeam TeamB=> teamB;

        [NonSerialized] public GameItemInstance ball;
        [NonSerialized] public BallItem ballItem;
        /// <summary>
        /// Maps characters to their players; when the holding character is not in it, ballHolder is
        /// null.
        /// </summary>
        [NonSerialized] public readonly Dictionary<CharacterEntity, BasketballPlayer> playerDict = 
            new Dictionary<CharacterEntity, BasketballPlayer>();
        /// <summary>
        /// Filled once in the constructor; a later entry for the same state overwrites an earlier
        /// one, and a state with no entry makes the player's state setter throw.
        /// </summary>
        [NonSerialized] public readonly Dictionary<BasketballPlayer.State, BasketballGameConfig.StateConfig> stateConfigDict =
            new Dictionary<BasketballPlayer.State, BasketballGameConfig.StateConfig>();
        private readonly BasketballGameSceneConfig sceneConfig;
        public BasketballGameConfig Config => club.MiniGameConfig as BasketballGameConfig;

        /// <summary>
        /// Null when there is no ball or nobody is attached to it.
        /// </summary>
        public CharacterEntity ballHolderCharacter =>
            ball != null && ball.TryGetAttachCharacter(out var character) ? character : null;

        public BasketballPlayer ballHolder =>
            ballHolderCharacter != null && playerDict.TryGetValue(ballHolderCharacter, out var player) ? player : null;

        public bool willEndSoon => MatchTimeLeft < 15f;

        /// <summary>
        /// Y of the court root; Move pins every player's static position to this height.
        /// </summary>
        public float height => sceneConfig.transform.position.y;
        
        public BasketballClubMiniGame(ClubBase club, BasketballGameSceneConfig sceneConfig) : base(club, sceneConfig.ec)
        {
            this.sceneConfig = sceneConfig;
            foreach (var state in Config.states)
            {
                stateConfigDict[state.state] = state;
            }
        }
        protected override void OnUpdateGame(float dt)
        {
            var ballHolder = this.ballHolder;
            // The rival of the holder's team is the defending side, and its pairings are refreshed
            // before the teams update.
            var team = ballHolder?.team.rivalTeam;
            if (team != null) team.RefreshRivalPlayers();
            teamA?.Update(dt);
            teamB?.Update(dt);
            // The bounds are in the court transform's local space, so the ball is moved into local
            // space, clamped with ClosestPoint, then moved back to world space.
            if (!sceneConfig.bound.Contains(sceneConfig.transform.worldToLocalMatrix.MultiplyPoint(ball.GetPosition())))
            {
                ball.position = sceneConfig.transform.localToWorldMatrix
                    .MultiplyPoint(sceneConfig.bound
                        .ClosestPoint(sceneConfig.transform.worldToLocalMatrix.MultiplyPoint(ball.position)));
            }
            
        }
        protected override void OnInitCourt()
        {
        }

        protected override void OnInitTeamMembers()
        {
            // In a match, the second team's display config is swapped for the enemy config before
            // the base call creates the members from it.
            if(IsMatch)teamConfigs[1].MassesConfig = Config.EnemyDisplayConfig;
            base.OnInitTeamMembers();
        }

        protected override void OnInitTeams()
        {
            // Cleared so a rebuild of the teams starts from an empty map.
            playerDict.Clear();
            teamA = new BasketballTeam(this, TeamAName, teamConfigs[0],sceneConfig.Abasketry,sceneConfig.APovite);
            // With a single team config, teamB stays null and teamA has no rival; players then
            // fall back to their own team in GetrivalTeam.
            teamB = teamConfigs.Length > 1 ? new BasketballTeam(this,TeamBName, teamConfigs[1],sceneConfig.Bbasketry,sceneConfig.BPovite) : null;
            teamA.shouldWin = shouldWin;
            teamA.rivalTeam = teamB;
            if (teamB != null)
            {
                teamB.shouldWin = !shouldWin;
                teamB.rivalTeam = teamA;
            }
        }

        protected override void OnPrepare()
        {
            base.OnPrepare();
            ball = Module<GameItemModule>.Instance.CreateGameItem(Config.BallItemId,
                sceneConfig.transform.position + Vector3.up, 0, true);
            // The cast expects a BallItem as the ball's first behaviour and throws if it is
            // something else.
            ballItem = (BallItem)ball.behaviourList[0];
            ball.ignfloorCull = true;
            // In matches the ball falls back to unscaled delta time when the frame's dt is zero.
            ballItem.useUnscaledTime = IsMatch;
        }

        protected override void OnStartGame()
        {
            teamA?.Start();
            teamB?.Start();
            //关闭背景名称
            if (clubCourt is IClubTrainCourt trainCourt)
            {
                if (trainCourt.CurrentFurniture != null)
                {
                    // Hides the facility title of the room that owns the court furniture while
                    // play runs.
                    if (trainCourt.CurrentFurniture.Owner is Room room && room.facility!=null) room.facility.hideTitle=true;
                }
            }
        }

        protected override void OnEndGame()
        {
            base.OnEndGame();
            teamA?.End();
            teamB?.End();
            // The ball is removed only after both teams have ended.
            Module<GameItemModule>.Instance.RemoveGameItem(ball);
        }
    }
    
}
