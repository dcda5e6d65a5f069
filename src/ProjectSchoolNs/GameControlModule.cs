/*
 * Game-wide control module that keeps three audio snapshots, the save and autosave locks, a text
 * token parser and per-session cleanup in one place. OnLoad registers the parser and creates a
 * persistent dynamic UI root. OnStart hooks the end of rest to autosave and adds a per-frame
 * update that syncs the pause and build-mode snapshots. OnUnload tears pools, assets and UI back
 * down and silences the snapshots, and OnStop removes the OnStart hooks. The archive save and load
 * hooks hold saveLock from their before callback to their after callback, which blocks CanSave and
 * AutoSave while an archive operation runs.
 */
using System;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Common;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 游戏控制模块
    /// </summary>
    [AfterAll]
    public class GameControlModule : FrameworkNs.Module<GameControlModule>,
        IArchiveBeforeSaveProcessModule, IArchiveAfterLoadProcessModule, IArchiveAfterSaveProcessModule,
        IArchiveBeforeLoadProcessModule
    {
        /// <summary>
        /// Raised by TriggerCustomEvent with the name passed in; nothing happens when there are no
        /// subscribers.
        /// </summary>
        public event Action<string> OnTriggerCustomEvent;
        /// <summary>
        /// The snapshot emitters are static, so their Play state outlives a single module instance;
        /// OnUnload sets all three back to false.
        /// </summary>
        private static AudioNs.SnapshotEmiter timePause = new AudioNs.SnapshotEmiter("snapshot:/GamePause");

        private static AudioNs.SnapshotEmiter building = new AudioNs.SnapshotEmiter("snapshot:/SchoolCreating");

        private static AudioNs.SnapshotEmiter speach = new AudioNs.SnapshotEmiter("snapshot:/Speach");

        public void TriggerCustomEvent(string customEvent)
        {
            OnTriggerCustomEvent?.Invoke(customEvent);
        }

        /// <summary>
        /// Overwritten every frame by OnUpdate from the time module, so an outside assignment lasts
        /// only until the next update.
        /// </summary>
        public bool TimePauseAudio
        {
            get => timePause.Play;
            set => timePause.Play = value;
        }

        /// <summary>
        /// Also rewritten every frame by OnUpdate, from the build-mode panel's flag.
        /// </summary>
        public bool BuildingAudio
        {
            get => building.Play;
            set => building.Play = value;
        }

        /// <summary>
        /// Not driven by OnUpdate; it stays as set until changed or reset in OnUnload.
        /// </summary>
        public bool SpeachAudio
        {
            get => speach.Play;
            set => speach.Play = value;
        }


        private int timeTaskId;

        /// <summary>
        /// The one owner object the archive hooks pass to saveLock, so each before-hook's Lock
        /// pairs with the matching after-hook's Unlock.
        /// </summary>
        private Locker locker = new Locker("存档过程锁");

        /// <summary>
        /// Held through RegisterAutoSaveLocker; it blocks only AutoSave, while saveLock blocks both
        /// CanSave and AutoSave.
        /// </summary>
        private LogicLock autoSaveLock = new LogicLock();

        public bool CanSave()
        {
            return !saveLock.IsLocked;
        }

        /// <summary>
        /// Reports only autoSaveLock; AutoSave also checks saveLock and the autosave-by-day
        /// setting.
        /// </summary>
        public bool CanAutoSave()
        {
            return !autoSaveLock.IsLocked;
        }

        private LogicLock saveLock = new LogicLock();

        /// <summary>
        /// Created in OnStart to supply the per-frame callback that drives OnUpdate, and destroyed
        /// in OnStop.
        /// </summary>
        private MonoProxy monoProxy;

        /// <summary>
        /// Instantiated in OnLoad and released in OnUnload.
        /// </summary>
        private UIRoot dynamicUIRoot;

        private GameTextParser gameTextParser = new GameTextParser();

        protected override void OnStart()
        {
            base.OnStart();
            TimeModule.Instance.OnEndRest += OnEndRest;

            UI_Main.Instance.SetMainUIVisible(true, false);

            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += OnUpdate;
            Framework.I18nMgr.OnLanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
        }

        /// <summary>
        /// Polls state each frame instead of reacting to events, which keeps the pause and building
        /// snapshots in step with time pause and build mode.
        /// </summary>
        private void OnUpdate()
        {
            TimePauseAudio = TimeModule.Instance.IsTimePause;
            BuildingAudio = UI_BuildMode_BasePanel.IsBuildingMode;
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            TextUtility.Register(gameTextParser);
            // The dynamic UI root is cloned from the UI config and marked DontDestroyOnLoad, so it
            // survives scene loads until OnUnload releases it.
            dynamicUIRoot = Object.Instantiate(UIManager.Instance.UIConfig.DynamicUIRoot);
            Object.DontDestroyOnLoad(dynamicUIRoot.gameObject);
            UIManager.Instance.InitDynamicUIRoot(dynamicUIRoot);
        }

        /// <summary>
        /// Undoes OnLoad and clears pooled objects, GPU drawers, and loaded and dynamic assets. The
        /// snapshots are reset so a new session does not start with pause or build audio still
        /// playing, and base.OnUnload runs last, after this module's own cleanup.
        /// </summary>
        protected override void OnUnload()
        {
            TextUtility.Unregister(gameTextParser);
            RedPointManager.Instance.Clean();
            HighlightUtility.Clean();
            UIManager.Instance.ReleaseDynamicUIRoot(dynamicUIRoot);
            CollectionPool.ClearAllPool();

            ObjectPool.Clean();
            GPUInstanceDrawerGroupV3.ClearDrawer();
            GameAssetManager.Instance.CleanLoadedAssets();
            DynamicAssetManager.Instance.ReleaseAllDynamicAssetProvider();
            dynamicUIRoot = null;
            // 重置全局音效状态
            timePause.Play = false;
            speach.Play = false;
            building.Play = false;
            base.OnUnload();
        }

        protected override void OnStop()
        {
            // Removes what OnStart added; FrameSpreadInvokeManager is cleared only when an
            // instance already exists.
            Framework.I18nMgr.OnLanguageChanged -= OnLanguageChanged;
            MonoProxyUtil.Destroy(ref monoProxy);

            SingletonMonoBehaviour<TaskRunner>.Instance.Cleanup();
            TimeModule.Instance.OnEndRest -= OnEndRest;
            if (FrameSpreadInvokeManager.HasInstance)
            {
                FrameSpreadInvokeManager.Instance.Clear();
            }

            base.OnStop();
        }

        /// <summary>
        /// The day argument is ignored; every end of rest attempts an autosave, which AutoSave may
        /// still refuse.
        /// </summary>
        private void OnEndRest(int day)
        {
            AutoSave();
        }
        
        /// <summary>
        /// 重置 Drawer
        /// </summary>
        public static void RefreshDrawer()
        {
            // Does nothing outside play mode.
            if (!Application.isPlaying)
            {
                return;
            }

            // Grass buffers are rebuilt only when the map module and its map data exist. Each
            // refresh step catches and logs its own exception, so one failure does not stop the
            // remaining steps.
            if (FrameworkNs.Module<MapModule>.Instance?.MapData != null)
            {
                try
                {
                    FrameworkNs.Module<MapModule>.Instance.GrassSubModule.InitMapSize(FrameworkNs.Module<MapModule>.Instance.MapSize);
                    FrameworkNs.Module<MapModule>.Instance.GrassSubModule.UpdateBuffers();
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }

            GPUInstanceDrawerGroup.ResetBodyModifyConfig();
            GPUInstanceDrawerGroup.RefreshAll();

            if (TimerManager.Instance != null)
            {
                // Wall, hollow-building and procedural renderers are refreshed two frames later in
                // play-mode scope; without a TimerManager that part is skipped entirely.
                TimerManager.Instance.AddDelayFrameCall(2, () =>
                {
                    if (FrameworkNs.Module<MapModule>.Instance != null)
                    {
                        try
                        {
                            FrameworkNs.Module<MapModule>.Instance.WallSubModule.UpdateAll();
                        }
                        catch(Exception e)
                        {
                            Debug.LogException(e);
                        }

                        try
                        {
                            FrameworkNs.Module<MapModule>.Instance.BuildingSubModule.UpdateHollowRenderer();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    try
                    {
                        Zennerix.Procedural.ProceduralRendererUtility.RefreshAll();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }, TimerScope.PlayMode);
            }
        }

        /// <summary>
        /// Refreshes walls and procedural renderers immediately instead of after a delay; a missing
        /// map module shows up as a logged exception rather than a skipped step.
        /// </summary>
        public static void RefreshWallDrawer()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            try
            {
                FrameworkNs.Module<MapModule>.Instance.WallSubModule.UpdateAll();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                Zennerix.Procedural.ProceduralRendererUtility.RefreshAll();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void PauseGame()
        {
            // No pause panel is shown while the game is in rest.
            if (FrameworkNs.Module<TimeModule>.Instance?.IsRest == true)
                return;
            // The pause panel is pushed onto the main UI state stack and moved to the last
            // sibling, so it draws above its siblings in the top UI layer.
            var ui = Zennerix.ObjectTable.GetUIDataInstanceComponment<PauseUIPanel>("Pause", UILayer.TopUI);
            UI_Main.Instance.PushState(ui);
            ui.transform.SetAsLastSibling();
        }

        /// <summary>
        /// 自动保存
        /// </summary>
        public void AutoSave()
        {
            // Returns silently when either lock is held or the autosave-by-day setting is off;
            // otherwise the actual save is left to GameManagerV2.
            if (autoSaveLock.IsLocked || saveLock.IsLocked)
            {
                return;
            }

            if (!GameSettingManager.Instance.GameSettings.OtherSettings.AutoSaveByDay.RawValue)
            {
                return;
            }

            GameManagerV2.Instance.AutoSaveGame();
        }

        /// <summary>
        /// Release by passing the same object to UnregisterAutoSaveLocker.
        /// </summary>
        public void RegisterAutoSaveLocker(object locker)
        {
            autoSaveLock.Lock(locker);
        }

        public void UnregisterAutoSaveLocker(object locker)
        {
            autoSaveLock.Unlock(locker);
        }

        /// <summary>
        /// A save lock blocks both CanSave and AutoSave; release it through UnregisterSaveLocker
        /// with the same object.
        /// </summary>
        public void RegisterSaveLocker(object locker)
        {
            saveLock.Lock(locker);
        }

        public void UnregisterSaveLocker(object locker)
        {
            saveLock.Unlock(locker);
        }

        void IArchiveBeforeSaveProcessModule.OnBeforeSaveArchive(ArchiveContext archiveContext)
        {
            // Locked here and unlocked in OnAfterSaveArchive, so saving stays blocked for the
            // whole save.
            saveLock.Lock(locker);
        }

        void IArchiveAfterSaveProcessModule.OnAfterSaveArchive(ArchiveContext archiveContext)
        {
            saveLock.Unlock(locker);
        }

        void IArchiveBeforeLoadProcessModule.OnBeforeLoadArchive(ArchiveContext archiveContext)
        {
            // Loading uses the same lock, which is released in OnAfterLoadArchive.
            saveLock.Lock(locker);
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // The start event runs inside try, so an exception is logged and the unlock below
            // still happens instead of leaving saveLock held.
            try
            {
                GameEventManager.Instance.InvokeStartEvent();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            saveLock.Unlock(locker);
        }

        /// <summary>
        /// Resolves text tokens by flag name: a known flag sets repeatString and returns true,
        /// while an unknown flag returns false and leaves it untouched.
        /// </summary>
        private class GameTextParser : TextUtility.ICustomTextParser, GenericParseUtility<DynamicPorperty>.ICustomParser
        {
            public bool TryRepeat(string flag, ParseParmElement parseParmElement, ref DynamicPorperty context, ref string repeatString)
            {
                switch (flag)
                {
                    case "DateTime":
                        // Uses the real local clock time, not game time.
                        repeatString = DateTime.Now.ToLongTimeString();
                        return true;
                    case "PresidentChildCall":
                        repeatString = TextTable.GlobalTable.PresidentChildCall;
                        return true;
                    // playerName resolves to the same text as PresidentCall.
                    case "playerName":
                        repeatString = TextTable.GlobalTable.PresidentCall;
                        return true;
                    case "PresidentCall":
                        repeatString = TextTable.GlobalTable.PresidentCall;
                        return true;
                    case "SchoolName":
                        // Wrapped in a rich-text color tag; when there is no school module, a
                        // literal placeholder is shown in the same color.
                        repeatString = FrameworkNs.Module<SchoolNs.SchoolModule>.Instance == null
                            ? "<color=#5A7800>#SchoolName</color>"
                            : "<color=#5A7800>" + FrameworkNs.Module<SchoolNs.SchoolModule>.Instance.SchoolName + "</color>";
                        return true;
                    case "PresidentName":
                        // Falls back to the same kind of placeholder when either the module or its
                        // president is null.
                        repeatString = FrameworkNs.Module<PresidentModule>.Instance?.President == null
                            ? "<color=#5A7800>#PresidentName</color>"
                            : "<color=#5A7800>" + FrameworkNs.Module<PresidentModule>.Instance.President.Name + "</color>";
                        return true;
                    case "GameperiodName":
                        // Resolved from the loop speed in the game start parameters.
                        repeatString = TextTable.GetGameLoopSpeedTextShot(FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed);
                        return true;
                    case "GameperiodCount":
                        repeatString = FrameworkNs.Module<ExamNs.GameLoopSpeedModule>.Instance.LoopWeek.ToString();
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
