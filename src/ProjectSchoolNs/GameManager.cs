/*
 * Drives the game's top-level flow: main menu, new game, continue, load and the save variants.
 * Each entry point prepares the archive manager, dispatches a before event at once, and asks
 * GameLoadingManager to switch to a module scene index: 0 maps to NewWorld, 1 to Main and 2 to
 * Empty in the loader's name table. The matching after event comes from the load callback. Every
 * save writes module state into the current archive before the archive manager stores it.
 * GameStartParameter carries the new-game settings that travel with the new-game events.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.EventNs;
using FrameworkNs.ManagerNs;
using ProjectSchoolNs.EventNs;
using System;
using System.Collections;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 游戏规则定义对象
    /// </summary>
    [Serializable]
    public class GameStartParameter
    {
        /// <summary>
        /// 模式名字
        /// </summary>
        public string ModeName;
        /// <summary>
        /// 选中地图
        /// </summary>
        public int MapIndex;
        /// <summary>
        /// 选择风格
        /// </summary>
        public int StyleIndex;
        /// <summary>
        /// 游戏流程设置
        /// </summary>
        public GameDifficultyPreset Preset = new GameDifficultyPreset();


        public GameLoopSpeed gameLoopSpeed;
    }

    /// <summary>
    /// Unknown is the default value until a menu or game flow sets a state, and it is set again by
    /// QuitGame.
    /// </summary>
    public enum GameStateV2
    {
        Unknown,
        Gaming,
        MainMenu,
    }

    public class GameManagerV2 : Singleton<GameManagerV2>, IEventSender, IManager
    {
        /// <summary>
        /// Set synchronously when a flow starts, before its load completes, so it shows the
        /// requested state rather than the loaded one. LoadGame reads it to choose between a direct
        /// load and a reload through the empty scene.
        /// </summary>
        public GameStateV2 State { get; private set; }
        /// <summary>
        /// 开始游戏的Tick时间
        /// </summary>
        public long StartGameTime { get; private set; }

        public void MainMenu()
        {
            MainMenu(null);
        }

        public void MainMenu(Action callback)
        {
            // The state changes before the load begins. OnEnterMainMenu and the callback run only
            // after index 1 has finished loading.
            State = GameStateV2.MainMenu;
            this.Dispatch(GameLogicEvent.OnBeforeEnterMainMenu);
            GameLoadingManager.Instance.Load(1, () =>
            {
                this.Dispatch(GameLogicEvent.OnEnterMainMenu);
                callback?.Invoke();

            });
        }

        /// <summary>
        /// 新游戏时调用
        /// </summary>
        public void NewGame(GameStartParameter gameStartParameter)
        {
            // Wall-clock DateTime ticks, in 100-nanosecond units. The loader's StartGameTime, by
            // contrast, counts unscaled seconds since loading ended.
            StartGameTime = DateTime.Now.Ticks;
            State = GameStateV2.Gaming;

            // A fresh archive, named with the localized new-game text, is made current before
            // Load, because the loading sequence saves to and restores from the manager's current
            // archive.
            var newArchvie = FrameworkNs.Framework.ArchiveMgr.CreateNewArchive(FrameworkNs.Framework.I18nMgr.GetText("新游戏"));
            FrameworkNs.Framework.ArchiveMgr.SetLoadedArchive(newArchvie);

            this.Dispatch(GameLogicEvent.OnBeforeNewGame, gameStartParameter);
            GameLoadingManager.Instance.Load(0, () =>
            {
                // NewGame takes no callback, so OnNewGame is the only signal that the world has
                // finished loading.
                this.Dispatch(GameLogicEvent.OnNewGame, gameStartParameter);
            });
        }

        /// <summary>
        /// 读档时旧调用
        /// </summary>
        public void ContinueGame(Action callback = null)
        {
            //游戏计时
            StartGameTime = DateTime.Now.Ticks;
            State = GameStateV2.Gaming;

            // Picks the most recent archive info. It is only queued here; reading it is left to
            // the loading sequence.
            var archiveInfo = FrameworkNs.Framework.ArchiveMgr.GetLaststArchiveInfo();
            FrameworkNs.Framework.ArchiveMgr.SetArchiveInfoToBeLoaded(archiveInfo);
            this.Dispatch(GameLogicEvent.OnBeforeLoadGame);
            GameLoadingManager.Instance.Load(0, () =>
            {
                this.Dispatch(GameLogicEvent.OnLoadedGame);
                callback?.Invoke();
            });
        }
        /// <summary>
        /// 读档时旧调用
        /// </summary>
        public void LoadGame(IArchiveInfo archiveInfo)
        {
            //游戏计时
            StartGameTime = DateTime.Now.Ticks;
            // While gaming, the loader is normally already on index 0, so Load(0) would return at
            // its same-scene check without reloading. Going through index 2 first changes the
            // current scene, so the second Load(0) runs the full sequence. The new archive info is
            // queued only after that intermediate load has finished.
            if (State == GameStateV2.Gaming)
            {
                GameLoadingManager.Instance.Load(2, () =>
                {
                    FrameworkNs.Framework.ArchiveMgr.SetArchiveInfoToBeLoaded(archiveInfo);
                    this.Dispatch(GameLogicEvent.OnBeforeLoadGame);
                    GameLoadingManager.Instance.Load(0, () =>
                    {
                        this.Dispatch(GameLogicEvent.OnLoadedGame);
                    });
                });
                return;
            }
            // Coming from the menu or the Unknown state, a single load is enough.
            State = GameStateV2.Gaming;
            FrameworkNs.Framework.ArchiveMgr.SetArchiveInfoToBeLoaded(archiveInfo);
            this.Dispatch(GameLogicEvent.OnBeforeLoadGame);
            GameLoadingManager.Instance.Load(0, () =>
            {
                this.Dispatch(GameLogicEvent.OnLoadedGame);
            });
        }



        /// <summary>
        /// 存档
        /// </summary>
        public void SaveGame()
        {
            this.Dispatch(GameLogicEvent.OnBeforeSaveGame);

            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            // Module state goes into the archive object before it is persisted; in the other
            // order, the stored data would miss the latest module state.
            FrameworkNs.Framework.ModuleMgr.SaveModuleArchive(archive);
            FrameworkNs.Framework.ArchiveMgr.SaveArchive(archive);

            this.Dispatch(GameLogicEvent.OnSavedGame);
        }

        /// <summary>
        /// 存档
        /// </summary>
        public void SaveGameTo(IArchiveInfo overrideArchiveInfo)
        {
            // Both guards return silently, without dispatching any save events.
            if (!FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive)
                return;
            if (overrideArchiveInfo == null)
                return;

            this.Dispatch(GameLogicEvent.OnBeforeSaveGame);

            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            FrameworkNs.Framework.ModuleMgr.SaveModuleArchive(archive);
            FrameworkNs.Framework.ArchiveMgr.SaveAsArchive(archive, overrideArchiveInfo);

            this.Dispatch(GameLogicEvent.OnSavedGame);
        }
        /// <summary>
        /// 存档
        /// </summary>
        public void SaveGameToNewArchive(string archiveName)
        {
            if (!FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive)
                return;

            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            this.Dispatch(GameLogicEvent.OnBeforeSaveGame);
            FrameworkNs.Framework.ModuleMgr.SaveModuleArchive(archive);
            // Follows the same steps as SaveGameTo, but stores the archive under a new name
            // instead of over existing archive info.
            FrameworkNs.Framework.ArchiveMgr.SaveAsArchive(archive, archiveName);
            this.Dispatch(GameLogicEvent.OnSavedGame);
        }

        /// <summary>
        /// 自动存档
        /// </summary>
        public void AutoSaveGame()
        {
            if (!FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive)
                return;

            // Auto-saving uses its own event pair, so listeners for manual saves are not
            // triggered.
            this.Dispatch(GameLogicEvent.OnBeforeAutoSaveGame);

            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            FrameworkNs.Framework.ModuleMgr.SaveModuleArchive(archive);
            FrameworkNs.Framework.ArchiveMgr.AutoSaveArchive(archive);

            this.Dispatch(GameLogicEvent.OnAutoSavedGame);
        }

        /// <summary>
        /// Despite its name, it runs synchronously: it saves like SaveGame and then invokes the
        /// callback at once.
        /// </summary>
        [Obsolete("暂时不起效")]
        public void SaveGameAsync(Action callback)
        {
            if (!FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive)
                return;

            this.Dispatch(GameLogicEvent.OnBeforeSaveGame);

            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            FrameworkNs.Framework.ModuleMgr.SaveModuleArchive(archive);
            FrameworkNs.Framework.ArchiveMgr.SaveArchive(archive);

            this.Dispatch(GameLogicEvent.OnSavedGame);
            callback?.Invoke();
        }

        /// <summary>
        /// 退出游戏
        /// </summary>
        public void QuitGame()
        {
            // The state is reset before Unity is asked to quit.
            State = GameStateV2.Unknown;
            Application.Quit();
        }

        /// <summary>
        /// There is nothing to set up; the enumerator ends at once, so manager startup does not
        /// wait on this one.
        /// </summary>
        IEnumerator IManager.InitAsync()
        {
            yield break;
        }
        void IManager.Dispose()
        {

        }
    }
}
