/*
 * Drives background music through one long-lived FMOD event whose sections are chosen by FMOD
 * global parameters. BGMManager starts that event in Init, switches to loading music whenever
 * loading begins, and writes integer codes to parameters such as MusicIndex and
 * GameplayMusicIndex. Most gameplay states set GameplayMusicIndex and then set MusicIndex to 4.
 * Two locks gate changes: the state lock blocks every parameter write made with checkLock true,
 * while the normal-BGM lock stops the season and influence methods from reselecting their track.
 * The nested BGMTriggerModule reacts to day start and end, archive loads, pause state, and
 * influence-rank changes that last long enough.
 */
using FMOD.Studio;

using FrameworkNs;
using FrameworkNs.ManagerNs;

using FMODUnity;

using UnityEngine;

using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using ProjectSchoolNs.TimeNs;
using System.Collections;

namespace ProjectSchoolNs.AudioNs
{
    /// <summary>
    /// Config asset naming the single FMOD event that carries all background music.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Audio/BGMConfig")]
    public class BGMConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        [EventRef]
        public string BGMEvent;

        public float BGMMinDuration;
        public float BGMMaxDuration;
    }

    public class BGMManager : Singleton<BGMManager>, IManager
    {
        /// <summary>
        /// FMOD global parameter names, looked up by string, so each must match the FMOD project's
        /// spelling exactly.
        /// </summary>
        private const string musicIndexParm = "MusicIndex";
        private const string gameplayMusicIndexParm = "GameplayMusicIndex";
        private const string seasonCondParm = "SaeasonCond";
        private const string impressionParm = "Impression";
        private const string eathquakeParm = "Eathquake";
        private const string fireParm = "Fire_State";
        private const string windParm = "WindState";
        private const string examCompleteParm = "ExamComplete";
        private const string cameraZoomParm = "CameraZoom";
        private const string cutSceneIndexParm = "CutcseneIndex";
        private const string nightStateParm = "NightState";
        private const string playStateParm = "PlayState";
        private const string seasonLoopParm = "SeasonLoop";

        private BGMConfig bgmConfig;

        /// <summary>
        /// The one music instance. It is created and started in Init and never restarted; music
        /// changes only through global parameters.
        /// </summary>
        private FMOD.Studio.EventInstance gameMusic;

        /// <summary>
        /// While any locker is held, SetGlobalParameter drops calls made with checkLock true.
        /// </summary>
        private LogicLock logicLock = new();
        /// <summary>
        /// Checked by PlaySeason, PlayInfluenceLevel and TryPlayInfluenceLevel, so a held lock
        /// keeps them from switching the gameplay track.
        /// </summary>
        private LogicLock normalBgmLock = new();

        void IManager.Dispose()
        {
            Dispose();
        }

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        private void Init()
        {
            bgmConfig = Framework.ConfigMgr.GetConfig<BGMConfig>();
            gameMusic = RuntimeManager.CreateInstance(bgmConfig.BGMEvent);
            gameMusic.start();
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged += OnLoadingStateChanged;
        }

        /// <summary>
        /// Only the start of loading changes music; the end of loading leaves the choice to other
        /// callers.
        /// </summary>
        private void OnLoadingStateChanged(object sender, GameLoadingEventArgs e)
        {
            if (!e.IsLoading)
            {
                return;
            }
            PlayLoading();
        }

        private void Dispose()
        {
            // HasInstance is checked before unsubscribing, so Dispose does not depend on the
            // loading manager still existing.
            if (Singleton<GameLoadingManager>.HasInstance)
            {
                Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
            }
            // Resetting to default after release means a repeated Dispose skips this block.
            if (gameMusic.isValid())
            {
                gameMusic.release();
                gameMusic = default;
            }
        }

        /// <summary>
        /// 设置全局参数
        /// </summary>
        /// <param name="parameterName">fmod全局参数名</param>
        /// <param name="value"></param>
        private void SetGlobalParameter(string parameterName, int value, bool checkLock = true)
        {
            if (checkLock && logicLock.IsLocked)
            {
                return;
            }
            RuntimeManager.StudioSystem.setParameterByName(parameterName, value);
        }

        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        private int GetGlobalParameter(string parameterName)
        {
            RuntimeManager.StudioSystem.getParameterByName(parameterName, out var value);
            // FMOD returns a float, and the cast truncates it to an int.
            return (int)value;
        }

        /// <summary>
        /// 添加锁，锁定后的方法轨道将不再响应除特殊方法外的方法调用，过场动画时添加锁是一个不错的选择
        /// </summary>
        public void AddStateChangeLocker(object locker)
        {
            // Locks are keyed by the locker object, so the same object must be passed to
            // RemoveStateChangeLocker.
            logicLock.Lock(locker);
        }

        /// <summary>
        /// 移除锁，全部的锁都被移除后不再锁定轨道
        /// </summary>
        public bool RemoveStateChangeLocker(object locker)
        {
            // Returns false when nothing was locked. Otherwise it returns true only if this
            // removal left no lockers.
            if (!logicLock.IsLocked)
            {
                return false;
            }
            logicLock.Unlock(locker);
            return !logicLock.IsLocked;
        }

        public void AddNormalBGMChangeLocker(object locker)
        {
            normalBgmLock.Lock(locker);
        }

        public void RemoveNormalBGMChangeLocker(object locker)
        {
            normalBgmLock.Unlock(locker);
        }

        /// <summary>
        /// Maps each season to its FMOD code: Autumn 0, Winter 1, Spring 2, Summer 3. Any other
        /// value falls back to 0, the same as Autumn.
        /// </summary>
        public void SetSeason(Season season)
        {
            int value;
            switch (season)
            {
                case Season.Spring:
                    value = 2;
                    break;
                case Season.Summer:
                    value = 3;
                    break;
                case Season.Autumn:
                    value = 0;
                    break;
                case Season.Winter:
                    value = 1;
                    break;
                default:
                    value = 0;
                    break;
            }
            SetGlobalParameter(seasonCondParm, value);
        }

        public void PlaySeason()
        {
            if (normalBgmLock.IsLocked)
            {
                return;
            }
            // Writes SeasonLoop 0, where PlayInfluenceLevel writes 1, then selects gameplay track
            // 1 under MusicIndex 4.
            SetGlobalParameter(seasonLoopParm, 0);
            SetGlobalParameter(gameplayMusicIndexParm, 1);
            GamePlay();
        }

        /// <summary>
        /// MusicIndex codes used in this class: 0 mute, 1 main menu, 2 create school, 4 gameplay, 5
        /// loading, 6 ending.
        /// </summary>
        public void EndingGame()
        {
            SetGlobalParameter(musicIndexParm, 6);
        }

        public void PlayMute()
        {
            SetGlobalParameter(musicIndexParm, 0);
        }

        public void PlayMainMenu()
        {
            SetGlobalParameter(musicIndexParm, 1);
        }

        public void PlayCreateSchool()
        {
            SetGlobalParameter(musicIndexParm, 2);
        }

        public void PlayLoading()
        {
            SetGlobalParameter(musicIndexParm, 5);
        }

        public void PlayCutScene(int cutScene)
        {
            //归档不播放CG音乐，逻辑回滚
            TryPlayInfluenceLevel();
        }

        public void GamePlay()
        {
            // The gameplay helpers set GameplayMusicIndex first and then call this, so the track
            // is chosen before MusicIndex switches to 4.
            SetGlobalParameter(musicIndexParm, 4);
        }

        public void PlayGamePlayMute()
        {
            SetGlobalParameter(gameplayMusicIndexParm, 0);
            GamePlay();
        }

        public void SetCameraZoom(int zoom)
        {
            // Bypasses the state lock, so zoom keeps reaching FMOD during locked sequences.
            SetGlobalParameter(cameraZoomParm, zoom, false);
        }

        public void Club()
        {
            SetGlobalParameter(gameplayMusicIndexParm, 9);
        }

        public void PlayExamination()
        {
            SetGlobalParameter(gameplayMusicIndexParm, 2);
            GamePlay();
        }

        private void Emergency()
        {
            // Emergency music is gameplay track 3. The earthquake and fire starters set their flag
            // and then call this.
            SetGlobalParameter(gameplayMusicIndexParm, 3);
            GamePlay();
        }

        public void StartEathquakeEmergency()
        {
            SetGlobalParameter(eathquakeParm, 1);
            Emergency();
        }

        public void EndEathquakeEmergency()
        {
            // Clears the flag and then returns to the influence track. If the normal-BGM lock is
            // held, PlayInfluenceLevel does nothing and track 3 stays selected; EndFireEmergency
            // behaves the same way.
            SetGlobalParameter(eathquakeParm, 0);
            PlayInfluenceLevel();
        }

        public void StartFireEmergency()
        {
            SetGlobalParameter(fireParm, 1);
            Emergency();
        }

        public void EndFireEmergency()
        {
            SetGlobalParameter(fireParm, 0);
            PlayInfluenceLevel();
        }

        public void SetRainyDay(bool rainyDay)
        {
            // A rainy day is written to the WindState parameter as 1, and any other day as 0,
            // bypassing the state lock.
            SetGlobalParameter(windParm, rainyDay ? 1 : 0, false);
        }

        public void SetImpression(int value)
        {
            SetGlobalParameter(impressionParm, value, false);
        }

        public void PlayInfluenceLevel()
        {
            if (normalBgmLock.IsLocked)
            {
                return;
            }
            SetGlobalParameter(seasonLoopParm, 1);
            SetGlobalParameter(gameplayMusicIndexParm, 1);
            GamePlay();
        }

        /// <summary>
        /// Differs from PlayInfluenceLevel only by leaving SeasonLoop unchanged.
        /// </summary>
        private void TryPlayInfluenceLevel()
        {
            if (normalBgmLock.IsLocked)
            {
                return;
            }
            SetGlobalParameter(gameplayMusicIndexParm, 1);
            GamePlay();
        }


        private void PlayRest()
        {
            // Night music sets NightState 1 and then MusicIndex 4. It is called at the end of each
            // game day.
            SetGlobalParameter(nightStateParm, 1);
            GamePlay();
        }

        private void EndRest()
        {
            // Casts TimeModule's Month straight to Season, so the result depends on month values
            // lining up with Season members; unmatched values reach SetSeason's default of 0.
            SetSeason((Season)Module<TimeModule>.Instance.Month);
            PlaySeason();
        }

        public void GameOver()
        {
            SetGlobalParameter(gameplayMusicIndexParm, 7);// Game Over
            GamePlay();
        }

        private void SetPlayState(bool isPlay)
        {
            SetGlobalParameter(playStateParm, 1);
        }

        [System.Obsolete("废弃，使用具体的功能")]
        public void SetState(BGMState bgmState)
        {
            // BGMState values not listed here do nothing.
            switch (bgmState)
            {
                case BGMState.Mute:
                    PlayMute();
                    break;
                case BGMState.CutScenes:
                    PlayCutScene(0);
                    break;
                case BGMState.CutScenes_1:
                    PlayCutScene(1);
                    break;
                case BGMState.GamePlay_Mute:
                    PlayGamePlayMute();
                    break;
            }
        }

        /// <summary>
        /// Module active in the Strategy scene that turns time, loading and influence events into
        /// BGMManager calls.
        /// </summary>
        [ModuleScene(SceneId.Strategy)]
        public class BGMTriggerModule : Module<BGMTriggerModule>, IUpdatable
        {
            LevelRank influenceRank;
            LevelRank lastInfluenceRank;

            /// <summary>
            /// When set, this replaces the impression written after a lasting rank change; when
            /// null, rank + 1 is used. OnArchiveLoaded does not read it.
            /// </summary>
            public int? ovwImpression;

            float influenceKeepTime = 20f;
            float influenceTime = 19.98f;

            protected override void OnStart()
            {
                base.OnStart();
                // These subscriptions are removed in OnStop in reverse order.
                Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
                Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
                Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnArchiveLoaded;
            }

            /// <summary>
            /// On archive load, sets the influence track and Impression from the current rank at
            /// once, skipping the 20-second wait.
            /// </summary>
            private void OnArchiveLoaded()
            {
                try
                {
                    Singleton<BGMManager>.Instance.TryPlayInfluenceLevel();
                    Singleton<BGMManager>.Instance.SetImpression((int)Module<InfluenceModule>.Instance.InfluenceRank + 1);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            protected override void OnStop()
            {
                Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= OnArchiveLoaded;
                Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
                Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
                base.OnStop();
            }

            private void OnGameDayEnd(int day)
            {
                // The try blocks in these handlers log any exception instead of throwing it back
                // into the event invocation.
                try
                {
                    Singleton<BGMManager>.Instance.PlayRest();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            private void OnGameDayStart(int day)
            {
                try
                {
                    Singleton<BGMManager>.Instance.EndRest();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            public void OnUpdate(float dt)
            {
                // Ignores dt and passes TimeModule's GameDeltaTime, so the influence wait runs on
                // game time.
                UpdateInfluence(Module<TimeModule>.Instance.GameDeltaTime);
                Singleton<BGMManager>.Instance.SetPlayState(!Module<TimeModule>.Instance.IsTimePause);
            }

            /// <summary>
            /// Debounces rank changes. A new rank resets influenceTime to 0, and the timer advances
            /// only while the rank differs from the last applied one. For example, if the rank
            /// moves from B to C and stays there for 20 game seconds, lastInfluenceRank becomes C
            /// and Impression is set to (int)C + 1. If the rank changes again before then, the
            /// timer restarts. If it returns to the last applied rank, the timer stops counting.
            /// </summary>
            void UpdateInfluence(float dt)
            {
                if (Module<InfluenceModule>.Instance == null)
                {
                    return;
                }
                LevelRank influenceRank = Module<InfluenceModule>.Instance.InfluenceRank;
                if (this.influenceRank != influenceRank)
                {
                    this.influenceRank = influenceRank;
                    influenceTime = 0;
                }
                if (influenceTime < influenceKeepTime && lastInfluenceRank != this.influenceRank)
                {
                    influenceTime += dt;
                    if (influenceTime >= influenceKeepTime)
                    {
                        lastInfluenceRank = this.influenceRank;
                        var impressionValue = (int)influenceRank;
                        if (ovwImpression != null)
                        {
                            Singleton<BGMManager>.Instance.SetImpression(ovwImpression.Value);
                        }
                        else
                        {
                            // The +1 offset matches the one used in OnArchiveLoaded.
                            Singleton<BGMManager>.Instance.SetImpression(impressionValue + 1);
                        }
                    }
                }
            }
        }
    }
}
