/*
 * Plays a music club mini-game staged in a scene's event circle. The scene config supplies team
 * pivots, audio anchors and member slots. At start each team lays out member slots and starts its
 * players. Team A then plays a music score if the club has one for its strategy, and otherwise its
 * strategy's audio event. Team B always uses its audio event. Each frame both teams advance, and
 * either end path releases the score player and disposes both audio players. The strategy category
 * runtime below builds one runtime per strategy, and assigns each position a job from the
 * instrument in the matching score track.
 */
using System.Collections.Generic;
using ProjectSchoolNs.MusicEditorNs;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    /// <summary>
    /// 音乐社小游戏
    /// </summary>
    public sealed class MusicClubMiniGame : ClubMiniGameByEC
    {
        /// <summary>
        /// Shared with the scene; the audio players created here are stored on it, so its OnDestroy
        /// can dispose them too.
        /// </summary>
        private readonly MusicGameSceneConfig musicGameSceneConfig;
        private MusicMiniGameTeam teamA;
        private MusicMiniGameTeam teamB;
        /// <summary>
        /// At most one score player is held; any previous one is released before a new one is
        /// created, and it is released again at either end path.
        /// </summary>
        private MusicScorePlayer musicScorePlayer;

        public override IClubMiniGameTeam TeamA => teamA;
        public override IClubMiniGameTeam TeamB => teamB;
        public CutSceneV2 JugementEC => musicGameSceneConfig.jugementEC;

        public MusicClubMiniGame(ClubBase club, MusicGameSceneConfig musicGameSceneConfig)
            : base(club, musicGameSceneConfig.ec)
        {
            this.musicGameSceneConfig = musicGameSceneConfig;
        }

        protected override void OnInitCourt() { }
        protected override void OnInitTeams()
        {
            // 创建队伍
            IClubMiniGame.GenScoreAB(IsMatch, shouldWin, 100, out int a, out int b);
            // Team A stands at the scene's aPovit and team B at bPovit; the generated scores
            // become each team's target score.
            this.teamA = new MusicMiniGameTeam(TeamAName, this, teamConfigs[0], musicGameSceneConfig.aPovit, a);
            // teamB is null when there is only one team config, so every later team call uses the
            // null-conditional.
            this.teamB = (teamConfigs.Length <= 1) ? null : new MusicMiniGameTeam
            (
                TeamBName,
                this,
                teamConfigs[1],
                musicGameSceneConfig.bPovit,
                b
            );
        }

        protected override void OnPrepare()
        {
            ResetTeamPosition(teamA, true);
            ResetTeamPosition(teamB, true);
            base.OnPrepare();
        }

        protected override void OnStartGame()
        {
            // 摆设社员位置
            SimpleElementContainer<MemberSlot>.InitElementScope scope = musicGameSceneConfig
                .MemberSlotsPreset.Container.InitVisibleElementByScope();
            // Both teams draw slots from one scope passed by ref, A first and then B. The scope is
            // disposed only after both have drawn, and players start only after their slots exist.
            teamA?.InitMemberSlots(ref scope);
            teamB?.InitMemberSlots(ref scope);
            scope.Dispose();
            teamA?.StartGame();
            teamB?.StartGame();

            // The Unity truth test skips team A's audio when the anchor is unset or destroyed.
            if (teamConfigs.Length > 0 && musicGameSceneConfig.audioAPovit)
            {
                // Passes !IsMatch as the player option, so training and matches create the player
                // differently.
                if (GetClub<MusicClub>().TryGetMusicScore(teamConfigs[0].StrategyRuntime, out MusicScore musicScore))
                {
                    Module<MusicEditorModule>.Instance.ReleaseMusicPlayer(ref musicScorePlayer);
                    musicScorePlayer = Module<MusicEditorModule>.Instance.CreateMusicScorePlayer(musicScore, !IsMatch);
                    musicScorePlayer.SetPlayPos(musicGameSceneConfig.audioAPovit.position);
                    musicScorePlayer.Play(true);
                }
                else
                {
                    // Fallback: requires team A's strategy runtime to be a ClubStrategyRuntime
                    // whose Strategy is a MusicClubStrategy.
                    musicGameSceneConfig.AudioA = CreateAudioPlayer(
                    ((teamConfigs[0].StrategyRuntime as ClubStrategyRuntime)
                    .Strategy as MusicClubStrategy).ClubAudioEvent);
                    musicGameSceneConfig.AudioA.Play(musicGameSceneConfig.audioAPovit.position);
                }
            }

            // Team B never looks up a music score; it always plays its strategy's audio event at
            // audioBPovit.
            if (teamConfigs.Length > 1 && musicGameSceneConfig.audioBPovit)
            {
                musicGameSceneConfig.AudioB = CreateAudioPlayer(
                    ((teamConfigs[1].StrategyRuntime as ClubStrategyRuntime)
                    .Strategy as MusicClubStrategy).ClubAudioEvent);
                musicGameSceneConfig.AudioB.Play(musicGameSceneConfig.audioBPovit.position);
            }
        }

        /// <summary>
        /// Forwards the frame time to each existing team, which advances its players and, in
        /// matches, its shown score.
        /// </summary>
        protected override void OnUpdateGame(float dt)
        {
            // 更新A组
            teamA?.Update(dt);
            // 更新B组
            teamB?.Update(dt);
        }

        protected override void OnEndPlay()
        {
            // Does the same audio cleanup as OnEndGame after the base call, and resets both audio
            // fields to default after disposing them.
            base.OnEndPlay();
            Module<MusicEditorModule>.Instance.ReleaseMusicPlayer(ref musicScorePlayer);
            musicGameSceneConfig.AudioA.Dispose();
            musicGameSceneConfig.AudioB.Dispose();
            musicGameSceneConfig.AudioA = default;
            musicGameSceneConfig.AudioB = default;
        }

        protected override void OnEndGame()
        {
            Module<MusicEditorModule>.Instance.ReleaseMusicPlayer(ref musicScorePlayer);
            musicGameSceneConfig.AudioA.Dispose();
            musicGameSceneConfig.AudioB.Dispose();
            musicGameSceneConfig.AudioA = default;
            musicGameSceneConfig.AudioB = default;
            // Teams end before the slots are hidden, so scores snap to target and held items are
            // removed; the base end runs last.
            teamA?.EndGame();
            teamB?.EndGame();
            musicGameSceneConfig.MemberSlotsPreset.Container.HideAll();
            base.OnEndGame();
        }
    }

    /// <summary>
    /// 音乐社阵营
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Club/MusicClubStrategy")]
    public class MusicClubStrategy : ClubStrategy
    {
        /// <summary>
        /// Played by the fallback path when no music score exists for the strategy.
        /// </summary>
        public ClubAudioEvent ClubAudioEvent;
    }

    /// <summary>
    /// 乐器类型的一个阵法类型
    /// </summary>
    public class MusicClubStrategyCategoryRuntime : IClubStrategyCategoryRuntime
    {
        private readonly ClubBase club;
        private readonly MusicEditorNs.MusicScore musicScore;
        private readonly ClubStrategyCategory strategyCategory;
        private readonly MusicClubStrategyRuntime[] strategyRuntimes;

        public ClubStrategyCategory StrategyCategory => strategyCategory;

        /// <summary>
        /// Id and Name come from the music score, while Icon and BetterThan come from the strategy
        /// category asset.
        /// </summary>
        public long Id => musicScore.Id;
        public string Name => musicScore.MusicName;
        public Sprite Icon => strategyCategory.Icon;
        public ClubBase Club => club;
        public long BetterThanId
        {
            get
            {
                // Returns -1 when the category's BetterThan is unset or destroyed.
                if (!strategyCategory.BetterThan)
                {
                    return -1;
                }

                return strategyCategory.BetterThan.Id;
            }
        }

        public float Proficiency { get; set; }

        public MusicScore MusicScore => musicScore;

        public IEnumerable<IClubStrategyRuntime> StrategyRuntimes => strategyRuntimes;

        public MusicClubStrategyCategoryRuntime(MusicClub musicClub, MusicScore musicScore, ClubStrategyCategory strategyCategory)
        {
            this.club = musicClub;
            this.musicScore = musicScore;
            this.strategyCategory = strategyCategory;

            // Builds one runtime per strategy in the category, in the same order as the category's
            // strategy array.
            strategyRuntimes = new MusicClubStrategyRuntime[strategyCategory.Strategies.Length];
            for (int i = 0; i < strategyRuntimes.Length; i++)
            {
                var strategyRuntime = new MusicClubStrategyRuntime(
                    musicClub,
                    this,
                    strategyCategory.Strategies[i] as MusicClubStrategy
                );
                strategyRuntimes[i] = strategyRuntime;

                // Score tracks map to positions in order, with the counter restarting for each
                // strategy. The index advances even when no position is found, so track i always
                // pairs with position i.
                int positionIndex = 0;
                foreach (InstrumentalScore instrumentalScore in musicScore.MusicScoreData)
                {
                    var instrumentalConfig = Module<MusicEditorModule>.Instance.GetInstrument(
                        instrumentalScore.InstrumentId);

                    if (strategyRuntime.Positions.TryGetValue(positionIndex++, out var strategyPosition))
                    {
                        // The first map entry whose InstrumentalTypes equals the instrument's type
                        // sets the job, picked from its JobIndexs by the strategy's UnlockLevel;
                        // with no match, the position keeps its current job.
                        foreach (var item in musicClub.MusicGameConfig.JobInstrumentalTypeMap)
                        {
                            if (item.InstrumentalTypes == instrumentalConfig.type)
                            {
                                strategyPosition.jobIndex = item.JobIndexs.GetClamped(strategyRuntime.UnlockLevel);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 音乐社阵法运行时
    /// </summary>
    public class MusicClubStrategyRuntime : IClubStrategyRuntime
    {
        private readonly MusicClub club;
        private readonly MusicClubStrategy strategy;
        private readonly MusicClubStrategyCategoryRuntime strategyCategoryRuntime;
        private readonly StrategyPosition[] positions;
        private (MemberJobDefinition, int)[] jobs;

        public MusicClubStrategyRuntime(
            MusicClub club,
            MusicClubStrategyCategoryRuntime strategyCategoryRuntime,
            MusicClubStrategy strategy)
        {
            this.club = club;
            this.strategyCategoryRuntime = strategyCategoryRuntime;
            this.strategy = strategy;

            // Each asset position is copied into a new StrategyPosition, so job changes made by
            // the category runtime leave the strategy asset untouched.
            positions = new StrategyPosition[strategy.Positions.Length];

            for (int i = 0; i < positions.Length; i++)
            {
                var position = strategy.Positions[i];
                positions[i] = new StrategyPosition
                {
                    point = position.point,
                    jobIndex = position.jobIndex,
                };
            }
        }

        /// <summary>
        /// The name comes from the category, which is the music score's name, while icons and
        /// unlock level come from the strategy asset.
        /// </summary>
        public string Name => strategyCategoryRuntime.Name;
        public Sprite Icon => strategy.Icon;
        public Sprite PreviewIcon => strategy.PreviewIcon;
        public int UnlockLevel => strategy.UnlockLevel;
        public StrategyPosition[] Positions => positions;
        public IClubStrategyCategoryRuntime Category => strategyCategoryRuntime;
        /// <summary>
        /// Built from this runtime's positions on first access, then cached.
        /// </summary>
        public (MemberJobDefinition, int)[] Jobs => jobs ?? (jobs = IClubStrategyRuntime.CreateJobs(club, this));
    }
}
