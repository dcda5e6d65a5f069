/*
 * Runs a club minigame on top of an event circle instance, using a small state machine and hooks
 * that subclasses fill in. The expected order is InitCourt, Prepare, StartGame, then UpdateGame
 * every frame, and finally EndGame. UpdateGame calls MatchTimeup when a match's time runs out with
 * unequal scores. Prepare generates any unnamed members and registers every entity as an actor
 * under the team A or B name, then binds and starts the circle. EndGame releases all agents and
 * stops the circle. Matches run on unscaled real time, while training follows the game time
 * module.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ProjectSchoolNs.TimeNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using FrameworkNs;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// minigame的基类
    /// </summary>
    public abstract class ClubMiniGameByEC : IInteractableClubMiniGame
    {
        public abstract IClubMiniGameTeam TeamA { get; }
        public abstract IClubMiniGameTeam TeamB { get; }

        /// <summary>
        /// Actor group names in the event circle: teamConfigs index 0 uses TeamAName and every
        /// other index uses TeamBName.
        /// </summary>
        public const string TeamAName = "A队";
        public const string TeamBName = "B队";

        protected ClubBase club;
        protected IClubCourt clubCourt;

        protected IClubMiniGame.GameState gameState = IClubMiniGame.GameState.Idle;
        protected IClubMiniGame.GameType gameType;

        /// <summary>
        /// Unscaled time at which a match began playing; only set for matches, and combined with
        /// matchDuration to compute matchTimeLeft.
        /// </summary>
        protected float matchStartTime = 0;
        protected float matchTimeLeft = 0;

        /// <summary>
        /// Stored by Prepare for subclasses to read; this base class does not use it itself.
        /// </summary>
        protected bool shouldWin;
        public event Action OnMatchTimeupEvent;

        protected ClubConfig clubConfig;

        protected MiniGameTeamInfo[] teamConfigs;

        /// <summary>
        /// 临时生成的角色实例列表
        /// </summary>
        protected List<CharacterEntity> tempCharacterEntity = new();

        /// <summary>
        /// Ambience sound created at the end of StartGame and disposed by both EndGame and
        /// MatchTimeup.
        /// </summary>
        protected ClubAudioEventPlayer ambiencePlayer;

        public IClubCourt ClubCourt => clubCourt;

        public ClubBase Club => club;

        public IClubMiniGame.GameState State => gameState;

        public IClubMiniGame.GameType Type => gameType;

        public EventCircle.EventCircleInstanceV2 EC => ec;

        protected readonly EventCircle.EventCircleInstanceV2 ec;

        protected ClubMiniGameByEC(ClubBase club, EventCircle.EventCircleInstanceV2 ec)
        {
            this.club = club;
            this.ec = ec;
        }

        /// <summary>
        /// Returns null when the club is not of the requested type.
        /// </summary>
        public TClub GetClub<TClub>() where TClub : ClubBase
        {
            return club as TClub;
        }

        public float MatchTimeLeft => matchTimeLeft;

        public bool IsMatch => gameType == IClubMiniGame.GameType.Match;
        public bool IsPlaying => gameState == IClubMiniGame.GameState.Playing;

        /// <summary>
        /// Resets the state to Idle and clears the remaining time before the subclass hook runs, so
        /// a court can be reused for a new game.
        /// </summary>
        public void InitCourt(IClubCourt clubCourt)
        {
            this.clubCourt = clubCourt;
            gameState = IClubMiniGame.GameState.Idle;
            matchTimeLeft = 0;

            OnInitCourt();
        }

        #region 生命周期

        protected abstract void OnInitCourt();

        /// <summary>
        /// Stores the game type, teams and club config before any hook runs, because the hooks read
        /// them. The hooks then run in a fixed order: before-prepare, team members, teams, prepare.
        /// matchTimeLeft starts at the full duration even for training.
        /// </summary>
        public void Prepare(IClubMiniGame.GameType gameType, MiniGameTeamInfo[] teamConfigs, bool shouldWin)
        {
            this.gameType = gameType;
            this.teamConfigs = teamConfigs;
            this.shouldWin = shouldWin;
            this.clubConfig = club.ClubConfig;

            matchTimeLeft = clubConfig.matchDuration;
            this.gameState = IClubMiniGame.GameState.Prepare;

            OnBeforePrepare();
            OnInitTeamMembers();
            OnInitTeams();
            OnPrepare();
        }

        protected virtual void OnBeforePrepare()
        {
        }

        /// <summary>
        /// 一切都准备完毕，可以开始游戏了
        /// </summary>
        public void StartGame()
        {
            // A second call while playing is ignored, so the start time and the ambience player
            // are not set up twice.
            if (gameState == IClubMiniGame.GameState.Playing) return;

            gameState = IClubMiniGame.GameState.Playing;
            switch (gameType)
            {
                case IClubMiniGame.GameType.Match:
                    // Only matches record a start time, because training has no countdown.
                    matchStartTime = Time.unscaledTime;
                    break;
            }

            OnStartGame();

            // Created after OnStartGame from the club's minigame ambience event and played at the
            // event circle's position.
            ambiencePlayer = CreateAudioPlayer(club.MiniGameConfig.AmbienceEvent);
            ambiencePlayer.Play(ec.transform.position);
        }

        /// <summary>
        /// 初始化队伍
        /// </summary>
        protected abstract void OnInitTeams();

        protected abstract void OnStartGame();

        /// <summary>
        /// 每帧大更新！！你无需关注或调用任何东西
        /// </summary>
        public void OnUpdateGame()
        {
            // Matches advance with real frame time, unaffected by the game's time scale; training
            // uses the game time module's delta. A zero or negative delta, as when game time is
            // stopped, skips the subclass update for that frame.
            var dt = IsMatch ? Time.unscaledDeltaTime : FrameworkNs.Module<TimeModule>.Instance.GameDeltaTime;
            if (dt <= 0)
            {
                return;
            }

            OnUpdateGame(dt);
        }

        protected abstract void OnUpdateGame(float dt);

        public void EndGame()
        {
            // The ambience is released before the state check, so it is let go even when the call
            // returns early below.
            ambiencePlayer.Dispose();
            ambiencePlayer = default;

            // Only a playing or timed-out game is ended. After a timeout, OnEndPlay has already
            // run inside MatchTimeup, so it is not run again here.
            if (gameState != IClubMiniGame.GameState.Playing && gameState != IClubMiniGame.GameState.Timeup) return;
            if (gameState != IClubMiniGame.GameState.Timeup)
            {
                OnEndPlay();
            }

            gameState = IClubMiniGame.GameState.Idle;

            // On a training court, the title of the room facility holding the court's furniture is
            // shown again once the game ends.
            if (clubCourt is IClubTrainCourt trainCourt)
            {
                var furniture = trainCourt.CurrentFurniture;
                if (furniture != null)
                {
                    if (furniture.Owner is Room room)
                    {
                        if (room.facility != null)
                        {
                            room.facility.hideTitle = false;
                        }
                    }
                }
            }

            OnEndGame();
        }

        /// <summary>
        /// Moves to Timeup, runs the end-of-play hook and raises the timeup event. The game stays
        /// in Timeup until EndGame returns it to Idle and runs OnEndGame.
        /// </summary>
        public void MatchTimeup()
        {
            ambiencePlayer.Dispose();
            ambiencePlayer = default;

            gameState = IClubMiniGame.GameState.Timeup;
            OnEndPlay();
            OnMatchTimeupEvent?.Invoke();
        }

        public void UpdateGame()
        {
            switch (gameState)
            {
                case IClubMiniGame.GameState.Idle:
                case IClubMiniGame.GameState.Prepare:
                    break;
                case IClubMiniGame.GameState.Playing:
                    // 更新比赛状态
                    if (IsMatch)
                    {
                        // Recomputed every frame from real elapsed time; for example, a 60 second
                        // duration with 45 seconds elapsed leaves 15.
                        matchTimeLeft = clubConfig.matchDuration - (Time.unscaledTime - matchStartTime);
                        if (matchTimeLeft <= 0)
                        {
                            // A tie at zero does not end the match: play continues, with
                            // matchTimeLeft going negative, until the scores differ.
                            if (TeamA.Score != TeamB.Score)
                            {
                                MatchTimeup();
                                return;
                            }
                        }
                    }

                    // The parameterless overload picks the delta and drops frames whose delta is
                    // not positive.
                    OnUpdateGame();
                    break;
            }
        }

        #endregion

        #region audio功能

        /// <summary>
        /// 创建一个音频播放器
        /// </summary>
        public ClubAudioEventPlayer CreateAudioPlayer(string eventPath) => new ClubAudioEventPlayer(eventPath, IsMatch);
        
        /// <summary>
        /// 创建一个音频播放器
        /// </summary>
        public ClubAudioEventPlayer CreateAudioPlayer(ClubAudioEvent clubAudioEvent) => new ClubAudioEventPlayer(clubAudioEvent, IsMatch);

        /// <summary>
        /// 播放声音一次
        /// </summary>
        public void PlayAudio(string eventPath, Vector3 pos)
        {
            // Plays once without keeping a reference to the player.
            new ClubAudioEventPlayer(eventPath, IsMatch).PlayOneShot(pos);
        }

        /// <summary>
        /// 游戏时播放的声音（如果你在训练不会播）
        /// </summary>
        public void PlayMatchAudio(string eventPath, Vector3 pos)
        {
            // Training minigames skip these sounds.
            if (IsMatch)
            {
                new ClubAudioEventPlayer(eventPath, IsMatch).PlayOneShot(pos);
            }
        }

        #endregion

        /// <summary>
        /// An entity counts as in this game while its current event circle is this game's instance.
        /// </summary>
        public virtual bool InGame(CharacterEntity characterEntity)
        {
            return characterEntity.currentEventCircle == ec;
        }

        /// <summary>
        /// 初始化团队中的学生
        /// </summary>
        protected virtual void OnInitTeamMembers()
        {
            // Entries with a masses config get every entity slot replaced by a newly generated
            // character, and each one is recorded in tempCharacterEntity.
            foreach (var info in teamConfigs)
            {
                if (info.MassesConfig) //初始化无名队员
                {
                    for (int i = 0; i < info.Entities.Length; i++)
                    {
                        var character = Module<CharacterModule>.Instance.MassesSubModule.GenerateMasses(info.MassesConfig);
                        var entity = Module<CharacterModule>.Instance.AddCharacterInstance(character);
                        info.Entities[i] = entity;
                        tempCharacterEntity.Add(entity);
                    }
                }
            }

            // Every entity, whether generated or supplied, is then added as an actor under the
            // team name for its index.
            for (int teamIndex = 0; teamIndex < teamConfigs.Length; teamIndex++)
            {
                var miniGameTeamConfig = teamConfigs[teamIndex];
                var teamName = teamIndex == 0 ? TeamAName : TeamBName;
                for (int j = 0; j < miniGameTeamConfig.Entities.Length; j++)
                {
                    var student = miniGameTeamConfig.Entities[j];
                    ec.AddActor(teamName, student, -1);
                }
            }
        }

        protected virtual void OnPrepare()
        {
            // 在这里绑定角色
            ec.BindingActor();

            // 设置球员的坐标
            for (int teamIndex = 0; teamIndex < teamConfigs.Length; teamIndex++)
            {
                var teamName = teamIndex == 0 ? TeamAName : TeamBName;
                // Each agent that has a character is pinned to its current position and yaw as a
                // static transform, so later placement starts from where binding put it.
                if (ec.ActorsDic.TryGetValue(teamName, out var actor))
                {
                    for (int i = 0; i < actor.agentList.Count; i++)
                    {
                        var agent = actor.agentList[i];
                        if (agent.Character != null)
                        {
                            agent.StaticPosition = agent.position;
                            agent.StaticRotation = agent.rotationY;
                            agent.useStaticTransform = true;
                        }
                    }
                }
            }


            // The circle is started, but Play is called only if it reports it is ready to play.
            ec.Start();

            if (ec.PrepareToPlay)
            {
                ec.Play();
            }
        }


        protected virtual void OnEndPlay()
        {
        }

        protected virtual void OnEndGame()
        {
            // By default, ending the game stops the event circle.
            StopEC();
        }

        /// <summary>
        /// 终止EC事件环（释放所有agent）
        /// </summary>
        public void StopEC()
        {
            // Agents are released from every actor before the circle itself is stopped.
            foreach (var actor in ec.Actors)
            {
                actor.RelaseAllAgent();
            }

            ec.Stop();
        }

        /// <summary>
        /// Moves a team's agents onto its strategy's formation points in the team pivot's world
        /// space. Only the smaller of the agent count and the position count is moved; for example,
        /// 6 agents and 5 positions moves the first 5. With useAgentRot set, each agent's current
        /// yaw is passed to the rotation lookup.
        /// </summary>
        public void ResetTeamPosition(IClubMiniGameTeam team, bool useAgentRot)
        {
            // A null team, or a team name with no actor group, leaves every agent where it is.
            if (team == null) return;

            if (!ec.ActorsDic.TryGetValue(team.TeamName, out var actor)) return;

            var count = Mathf.Min(actor.agentList.Count, team.StrategyRuntime.Positions.Length);

            for (int i = 0; i < count; i++)
            {
                var agent = actor.agentList[i];
                agent.StaticPosition =
                    team.StrategyRuntime.GetPositionPoint(i, clubCourt, team.Pivot.localToWorldMatrix, false);

                if (useAgentRot)
                {
                    agent.StaticRotation = team.StrategyRuntime.GeRotationPoint(i, clubCourt, team.Pivot.localToWorldMatrix,
                            agent.rotationY);
                }
                else
                {
                    agent.StaticRotation = team.StrategyRuntime.GeRotationPoint(i, clubCourt, team.Pivot.localToWorldMatrix);
                }

                agent.useStaticTransform = true;
            }
        }
    }
}
