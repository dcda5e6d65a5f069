/*
 * Opens and closes term stages as game days pass, using the active semester's timeline track for
 * the current school level. At the start of each day, when no stage is running, it looks for a
 * clip that starts exactly on that year day and opens the clip's stage as a mission through
 * MissionModule. At the end of each day it closes the running stage if that day is the clip's
 * last. The day handlers are attached in OnStart and detached in OnStop.
 */
using System;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.SemesterSystem;
using UnityEngine.Timeline;
using ProjectSchoolNs.TimeNs;
using Zennerix.Common;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.MissionNs;
using Object = UnityEngine.Object;
using UnityEngine;

namespace ProjectSchoolNs.SemesterNs
{
    /// <summary>
    /// Runs term stages from the active semester timeline: a stage opens on the day a clip starts
    /// and ends on its last day. A save keeps the running stage, which a load takes up again.
    /// </summary>
    [After(typeof(MissionModule))]
    public class SemesterModule : Module<SemesterModule>, IArchiveableModule, IArchiveAfterLoadProcessModule
    {
        [Serializable]
        [ArchiveDataIdentity("Semester.SemesterData")]
        class SemesterModuleArchiveData : ArchiveData
        {
            /// <summary>
            /// The running stage's mission instance and its clip's start day; 0 when no stage runs.
            /// </summary>
            public long StageInstanceId;
            public int StageStartDay;
        }

        /// <summary>
        /// Set from the game mode on load; while it is null, no stage is opened, closed or
        /// restored.
        /// </summary>
        public Semester currentActiveConfig;
        public SemesterStage currentStage;
        public SemesterStageAssetBase currentAssetBase;
        public TimelineClip currentClip;
        
        protected override void OnLoad()
        {
            base.OnLoad();
            InitGameModeData();
        }
        
        private void InitGameModeData()
        {
            var gameModeConfig = GameModeModule.Instance.CurGameModeConfig;
            currentActiveConfig = gameModeConfig.ActiveSemester;
        }

        protected override void OnStart()
        {
            base.OnStart();
            TimeModule.Instance.OnGameDayStart += OnGameDayStart;
            TimeModule.Instance.OnGameDayEnd += OnGameDayEnd;
        }
        
        /// <summary>
        /// Exceptions are logged here, so they do not propagate into the code that raises the day
        /// event.
        /// </summary>
        private void OnGameDayStart(int day)
        {
            try
            {
                CheckStageStart();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        private void OnGameDayEnd(int day)
        {
            try
            {
                CheckStageEnd();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnStop()
        {
            TimeModule.Instance.OnGameDayStart -= OnGameDayStart;
            TimeModule.Instance.OnGameDayEnd -= OnGameDayEnd;
            base.OnStop();
        }

        protected override void OnUnload()
        {
            currentActiveConfig = null;
            currentStage = null;
            currentAssetBase = null;
            currentClip = null;
            base.OnUnload();
        }

        private void CheckStageStart()
        {
            if (currentActiveConfig == null)
            {
                return;
            }

            if (currentStage == null)
            {
                // The local deconstruction shadows the fields, which are written only once both
                // the asset and the clip are found.
                var (currentAssetBase,clip) = SampleSemester(currentActiveConfig, TimeModule.Instance.YearDay);
                if(currentAssetBase == null  || clip == null)
                {
                    return;
                }
                this.currentAssetBase = currentAssetBase;
                this.currentClip = clip;
                
                SemesterStage nextStage = currentAssetBase.GetStage;
                if (currentStage != nextStage)
                {
                    // Clip start and end are cast to int, which truncates any fraction; for a clip
                    // from day 10 to day 20 the stage records 10 and 20.
                    NewStage(nextStage, (int)clip.start,(int)clip.end);
                }
            }
        }
        private void CheckStageEnd()
        {
            if (currentActiveConfig == null)
            {
                return;
            }
            
            if (currentClip != null)
            {
                // Closes on the day before the clip's end: for an end of 20.0, RoundToInt gives
                // 20, so the stage ends when day 19 ends.
                if (Mathf.RoundToInt((float)currentClip.end) - 1 == TimeModule.Instance.YearDay)
                {
                    EndStage();
                }
            }
        }

        public (SemesterStageAssetBase asset, TimelineClip clip) SampleSemester(Semester Schedule, int yearDay)
        {
            // The track is chosen by SchoolModule's school level at the moment of sampling.
            StageTrack currentTrack = Schedule.GetSemesterTrack(SchoolModule.Instance.schoolLv);
            return SampleSemesterTrack(currentTrack, yearDay);
        }

        private (SemesterStageAssetBase asset, TimelineClip clip) SampleSemesterTrack(StageTrack currentTrack, int yearDay)
        {
            foreach (var clip in currentTrack.GetClips())
            {
                // Matches only when the clip start equals the year day exactly, and the first such
                // clip on the track wins; with no match, both results are null.
                if (clip.start == yearDay)
                {
                    return ((SemesterStageAssetBase)clip.asset, clip);
                }
            }
            return (null, null);
        }

        private void NewStage(SemesterStage newStage, int startDay, int endDay)
        {
            if (newStage == null)
                return;

            // Only a mission that OpenGraphMission returns as a SemesterStage becomes the current
            // stage; otherwise currentStage stays null.
            if (MissionModule.Instance.OpenGraphMission(newStage.MissionId) is SemesterStage stage)
            {
                currentStage = stage;
                currentStage.stageStartTime = startDay;
                currentStage.stageEndTime = endDay;
            }
        }

        private void EndStage()
        {
            if (currentStage == null)
            {
                return;
            }

            // Rewards are paid only if the stage is still active, but it is closed either way
            // (deactivated first when active), so it leaves the opened missions.
            if (currentStage.IsActive)
            {
                currentStage.CalculateStageReward();
            }

            MissionModule.Instance.CloseMission(currentStage);

            // Clearing these fields lets CheckStageStart sample the timeline again at a later day
            // start.
            currentStage = null;
            currentClip = null;
            currentAssetBase = null;
        }

        /// <summary>
        /// Nothing is read here; the saved stage is taken up in OnAfterLoadArchive.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<SemesterModuleArchiveData>();
            archiveData.StageInstanceId = currentStage != null ? currentStage.InstanceId : 0;
            archiveData.StageStartDay = currentStage != null ? currentStage.stageStartTime : 0;
        }

        /// <summary>
        /// The stage is taken up once the missions are restored: its mission by the saved instance
        /// id, its clip by the saved start day.
        /// </summary>
        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<SemesterModuleArchiveData>();
            // Restoring is skipped when no semester is active, when no opened or active mission
            // has the saved id (as with the 0 saved for no stage), or when that mission is not a
            // SemesterStage.
            if (currentActiveConfig == null
                || !MissionModule.Instance.TryGetOpenedOrActiveMissionByInstanceId(archiveData.StageInstanceId, out var mission)
                || mission is not SemesterStage stage)
            {
                return;
            }

            (currentAssetBase, currentClip) = SampleSemester(currentActiveConfig, archiveData.StageStartDay);
            currentStage = stage;
            // Start and end are taken again from the sampled clip, not from the save.
            currentStage.stageStartTime = (int)currentClip.start;
            currentStage.stageEndTime = (int)currentClip.end;
        }
    }
}
