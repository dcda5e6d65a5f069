/*
 * Defines the shared base for a club court: its teams, its strategy category, and how it runs a
 * training or match mini-game. Call InitCourt first to build one ClubTeam per configured team,
 * then InitClub to bind the club. Training runs from StartTrain to EndTrain. If team 0's score
 * rose, EndTrain animates a floating counter from the old score up to the new one. A match runs
 * from StartMatch to EndMatch: the court switches to a single team copied from the club's
 * MaxPowerCourt, and the camera moves to the court and is later restored.
 */
using System;
using System.Linq;

using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public abstract class ClubCourtBase : IClubCourt, IClubMatchCourt, IClubTrainCourt
    {
        protected readonly ClubCourtConfig clubCourtConfig;
        protected readonly FurnitureInstance furnitureInstance;
        public long ClubId => clubCourtConfig.ClubId;
        public ClubCourtConfig Config => clubCourtConfig;
        public bool IsMatch { get; protected set; }
        public abstract float PointScale { get; }
        public abstract Vector3 PointOffset { get; }
        public abstract Transform[] PositionsOverwrite { get; }
        public abstract Transform PointAnchor { get; }
        public abstract GameObject TargetSchoolBadgePoint { get; }
        public ClubBase Club { get; private set; }
        public ClubTeam[] Teams { get; private set; }
        /// <summary>
        /// 社团的策略分类
        /// </summary>
        public IClubStrategyCategoryRuntime StrategyCategoryRuntime { get; protected set; }
        /// <summary>
        /// False until InitCourt has created Teams. Teams whose students array is null are skipped,
        /// so it is true only if some team holds at least one non-null student.
        /// </summary>
        public bool HasMember
        {
            get
            {
                if (Teams != null)
                {
                    return Teams.Where(t => t.students != null).SelectMany(t => t.students).Any(t => t != null);
                }

                return false;
            }
        }
        public IClubMiniGame Game { get; protected set; }

        protected ClubCourtBase(FurnitureInstance furnitureInstance, ClubCourtConfig clubCourtConfig)
        {
            this.clubCourtConfig = clubCourtConfig;
            this.furnitureInstance = furnitureInstance;
        }

        /// <summary>
        /// InitClub, StartTrain and ClearMembers all read Teams, so this must run before them.
        /// </summary>
        public void InitCourt()
        {
            CreateTeams();
        }
        private void CreateTeams()
        {
            // TeamCount is 2 unless the config says otherwise. A count of 0 gives an empty array.
            Teams = new ClubTeam[clubCourtConfig.TeamCount];
            for (int i = 0; i < clubCourtConfig.TeamCount; i++)
            {
                Teams[i] = new ClubTeam(this);
            }
        }

        /// <summary>
        /// Only this setter raises OnStrategyCategoryRuntimeChange. InitStrategyCategoryRuntime and
        /// CopyFrom assign the property without notifying listeners.
        /// </summary>
        public void SetStrategyCategoryRuntime(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            StrategyCategoryRuntime = strategyCategoryRuntime;
            OnStrategyCategoryRuntimeChange?.Invoke(strategyCategoryRuntime);
        }


        /// <summary>
        /// Empties every slot of team 0 only. Other teams keep their members.
        /// </summary>
        public void ClearMembers()
        {
            for (int i = 0; i < Teams[0].students.Length; i++)
            {
                Teams[0].RemoveMember(i);
            }
        }

        public FurnitureInstance CurrentFurniture => furnitureInstance;


        public void InitClub(ClubBase club)
        {
            Club = club;
            // Club is assigned first because the default strategy runtime is read from Club.
            InitStrategyCategoryRuntime();
            foreach (ClubTeam team in Teams)
            {
                team.SetClub(club.ClubWidget);
            }
        }
        /// <summary>
        /// Fills in the club's default only when no runtime was set, so a runtime given earlier
        /// through SetStrategyCategoryRuntime is kept.
        /// </summary>
        protected virtual void InitStrategyCategoryRuntime()
        {
            if (StrategyCategoryRuntime == null)
            {
                StrategyCategoryRuntime = Club.DefaultStrategyCategoryRuntime;
            }
        }
        public event Action<IClubStrategyCategoryRuntime> OnStrategyCategoryRuntimeChange;

        protected abstract void InitGame(IClubMiniGame.GameType gameType);
        protected abstract void ReleaseGame();

        public void StartTrain(MiniGameTeamInfo[] miniGameTeamConfigs)
        {
            // The score before training is stored so that EndTrain can tell how much the training
            // added.
            oldScore = Teams[0].GetScore();
            InitGame(IClubMiniGame.GameType.Train);
            Game.Prepare(IClubMiniGame.GameType.Train, miniGameTeamConfigs);
            Game.StartGame();
        }
        public void EndTrain()
        {
            // Calling this with no game, or with a game that has already ended, does nothing, so
            // repeated calls are harmless.
            if (Game == null) return;
            if (!Game.IsPlaying) return;

            Game.EndGame();
            ReleaseGame();

            var newScore = Teams[0].GetScore();
            // The counter shows only gains. For example, with oldScore 10 and newScore 13, the
            // icon shows 10, 11, 12 and 13, one step per changeInterval. At 13 it stops being
            // infinite and fades after startEndWaitTime.y.
            if (newScore - oldScore > 0)
            {
                var parameters = Module<ClubModule>.Instance.config.powerSceneIconParameters;

                var displayedScore = oldScore;
                var iconName = parameters.iconName;
                var icon = SceneIconElementGroup.CreateIconCount(iconName,
                    displayedScore,
                    CurrentFurniture,
                    Singleton<AudioManager>.Instance.AudioConfig.SecondPropertyGetAudioEffect,
                    _ => ColorPlatteUtil.GlobalTable.CourseColor_comprehensive, isInfiniteKeep: true);

                // The lambda is declared as null first so it can schedule itself again through the
                // timer.
                Action updateIcon = null;
                updateIcon = () =>
                {
                    SceneIconElementGroup.UpdateIconCount(icon,
                        iconName,
                        displayedScore,
                        _ => ColorPlatteUtil.GlobalTable.CourseColor_comprehensive, showSign:false);

                    if (displayedScore < newScore)
                    {
                        displayedScore++;
                        Singleton<TimerManager>.Instance.AddDelayCall(parameters.changeInterval, callback: updateIcon);
                    }
                    else
                    {
                        icon.isInfiniteKeep = false;
                        icon.keepTime = parameters.startEndWaitTime.y;
                    }

                };
                // The first update waits startEndWaitTime.x, and each later step waits
                // changeInterval.
                Singleton<TimerManager>.Instance.AddDelayCall(parameters.startEndWaitTime.x, callback: updateIcon);
            }
        }

        public void StartMatch(ClubBase club)
        {
            Club = club;
            // The game is created before Teams is replaced by the single match team, which is then
            // filled from the club's strongest training court.
            InitGame(IClubMiniGame.GameType.Match);

            IsMatch = true;
            Teams = new ClubTeam[1];
            Teams[0] = new ClubTeam(this);
            Teams[0].SetClub(club.ClubWidget);
            CopyFrom(club.ClubWidget.MaxPowerCourt);
            // Unity's bool conversion on the Transform, so a missing or destroyed anchor skips the
            // camera move. EndMatch makes the same check before restoring the camera.
            if (PointAnchor)
            {
                originalCameraPos = Module<CameraNs.CameraModule>.Instance.MainControl.Transform.position;
                orginalCameraZoom = Module<CameraNs.CameraModule>.Instance.MainControl.Zoom;
                Module<CameraNs.CameraModule>.Instance.MainControl.MoveTo(PointAnchor.position);
                Module<CameraNs.CameraModule>.Instance.MainControl.SetOptions(club.ClubConfig.CameraOptions);
            }
        }
        public void EndMatch()
        {
            ReleaseGame();
            if (PointAnchor)
            {
                // If the camera module or its main control is already gone, the camera is left as
                // it is.
                if (Module<CameraNs.CameraModule>.Instance?.MainControl == null) return;
                Module<CameraNs.CameraModule>.Instance.MainControl.MoveTo(originalCameraPos);
                Module<CameraNs.CameraModule>.Instance.MainControl.Zoom = orginalCameraZoom;
            }
        }

        private int oldScore;
        private int orginalCameraZoom;
        private Vector3 originalCameraPos;

        /// <summary>
        /// A null source leaves this court unchanged. Only team 0 is copied. Each slot of the
        /// source is cleared here first and then refilled only if the source slot has a student
        /// with a clubMember. Slots beyond the source array's length keep their members.
        /// </summary>
        public void CopyFrom(IClubTrainCourt clubCourt)
        {
            if (clubCourt == null) return;

            StrategyCategoryRuntime = clubCourt.StrategyCategoryRuntime;
            var team0 = Teams[0];
            if (clubCourt.Teams[0].students != null)
            {
                for (var i = 0; i < clubCourt.Teams[0].students.Length; i++)
                {
                    team0.RemoveMember(i);
                    var student = clubCourt.Teams[0].students[i];
                    if (student != null)
                    {
                        if (student.clubMember == null) continue;
                        team0.SetMember(student.clubMember, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-court settings stored by Unity serialization. InternalClubCourt also builds one from
    /// scene values, with FurnitureId -1.
    /// </summary>
    [Serializable]
    public class ClubCourtConfig
    {
        public long ClubId;
        public long FurnitureId;
        public ClubType ClubType;
        public int TeamCount = 2;
        public float AbilityTrainEffect;
        public float StrategyTrainProficiencyFactor;
        public int ClubMemberCount;
    }
}
