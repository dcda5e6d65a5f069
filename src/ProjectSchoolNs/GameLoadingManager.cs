/*
 * Runs the whole switch between module scenes as one coroutine. It makes sure an archive is
 * loaded, stops modules, unloads the current scene and saves module state into the current
 * archive. It then drops the modules the new scene does not need, loads the new scene's modules
 * and scene additively, starts the modules and restores their state from the archive. Each phase
 * raises a before/after event pair, and the scene, module and post-load phases report into handles
 * of one ProgressGroup, whose combined value reaches listeners through OnLoadingProgressChanged.
 * IsLoading and IsProcessArchive show where the sequence is, and LoadCompletedInvoke uses them to
 * hold work back until the archive has been applied.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs.EventNs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 控制游戏读条切换，加载过程
    /// </summary>
    public class GameLoadingManager : Singleton<GameLoadingManager>, IEventSender
    {
        #region 流程处理

        //加载状态改变时
        public event EventHandler<GameLoadingEventArgs> OnLoadingStateChanged;
        //加载进度改变时
        public event EventHandler<GameLoadingEventArgs> OnLoadingProgressChanged;

        /// <summary>
        /// Module停止之前触发
        /// </summary>
        public event Action OnModuleStop;
        /// <summary>
        /// Module停止之后触发
        /// </summary>
        public event Action OnModuleStoped;
        /// <summary>
        /// 存储归档之前触发
        /// </summary>
        public event Action OnArchiveSave;
        /// <summary>
        /// 存储归档之后触发
        /// </summary>
        public event Action OnArchiveSaved;


        /// <summary>
        /// 场景开始卸载之前触发
        /// </summary>
        public event Action OnSceneUnload;
        /// <summary>
        /// 场景卸载之后触发
        /// </summary>
        public event Action OnSceneUnloaded;
        /// <summary>
        /// Module开始卸载之前触发
        /// </summary>
        public event Action OnModuleUnload;
        /// <summary>
        /// Module卸载之后触发
        /// </summary>
        public event Action OnModuleUnloaded;
        /// <summary>
        /// Module开始加载之前触发
        /// </summary>
        public event Action OnModuleLoad;
        /// <summary>
        /// Module加载之后触发
        /// </summary>
        public event Action OnModuleLoaded;
        /// <summary>
        /// 场景开始加载之前触发
        /// </summary>
        public event Action OnSceneLoad;
        /// <summary>
        /// 场景加载之后触发
        /// </summary>
        public event Action OnSceneLoaded;
        /// <summary>
        /// Module启动之前触发
        /// </summary>
        public event Action OnModuleStart;
        /// <summary>
        /// Module启动之后触发
        /// </summary>
        public event Action OnModuleStarted;
        /// <summary>
        /// 存档开始加载之前触发
        /// </summary>
        public event Action OnArchiveLoad;
        /// <summary>
        /// 存档加载之后触发
        /// </summary>
        public event Action OnArchiveLoaded;
        #endregion

        #region 进度条计算
        /// <summary>
        /// 总进度
        /// </summary>
        public float Progress { get => loadingProgressGroup.Progress; }
        /// <summary>
        /// 游戏开始运行时长
        /// </summary>
        public float StartGameTime => Time.unscaledTime - loadGameTime;



        /// <summary>
        /// Holds the five phase handles below. Progress reads the group's combined value, and
        /// Loading resets it at the start of every load.
        /// </summary>
        private readonly ProgressGroup loadingProgressGroup = new ProgressGroup();
        private readonly ProgressGroup.Handle unloadSceneProgress = new ProgressGroup.Handle("UnloadScene", 0);
        private readonly ProgressGroup.Handle unloadModuleProgress = new ProgressGroup.Handle("UnloadModule", 0);
        private readonly ProgressGroup.Handle loadSceneProgress = new ProgressGroup.Handle("LoadScene", 0);
        private readonly ProgressGroup.Handle loadModuleProgress = new ProgressGroup.Handle("LoadModule", 0);
        private readonly ProgressGroup.Handle postLoadProcess = new ProgressGroup.Handle("PostLoad", 0);

        /// <summary>
        /// Maps the index passed to Load to the scene name given to SceneJumpManager. Only 0, 1 and
        /// 2 exist; any other index throws KeyNotFoundException inside Loading, after Load has
        /// already recorded it as current.
        /// </summary>
        private Dictionary<int, string> sceneNameDict = new Dictionary<int, string>
        {
            { 0,"NewWorld" },
            { 1,"Main" },
            { 2,"Empty" },
        };

        #endregion

        #region 组件
        /// <summary>
        /// Both start at -1, which matches no key, so the first Load call always runs the full
        /// sequence.
        /// </summary>
        public int LastModuleScene { get; private set; } = -1;
        public int CurModuleScene { get; private set; } = -1;
        public bool IsLoading { get; private set; }
        /// <summary>
        /// True only while module state is being written to or read from the archive inside
        /// Loading. LoadCompletedInvoke treats this as loading not yet finished.
        /// </summary>
        public bool IsProcessArchive { get; private set; }
        public bool IsLoadingOrProcessArchive => IsLoading || IsProcessArchive;
        #endregion
        /// <summary>
        /// Attaches every phase handle to the shared group once per instance, after the base setup,
        /// so later ReportProgress calls feed Progress.
        /// </summary>
        protected override void OnCreateInstance()
        {
            base.OnCreateInstance();

            unloadSceneProgress.SetGroup(loadingProgressGroup);
            unloadModuleProgress.SetGroup(loadingProgressGroup);
            loadSceneProgress.SetGroup(loadingProgressGroup);
            loadModuleProgress.SetGroup(loadingProgressGroup);
            postLoadProcess.SetGroup(loadingProgressGroup);
        }

        /// <summary>
        /// 加载游戏，场景，模块，归档
        /// </summary>
        public void Load(int moduleScene, Action callback)
        {
            // Asking for the scene that is already current skips loading entirely and runs the
            // callback synchronously. CurModuleScene changes before the coroutine starts, so a
            // second call for the same index while that load is still running also returns here at
            // once.
            if (CurModuleScene == moduleScene)
            {
                callback?.Invoke();
                return;
            }
            LastModuleScene = CurModuleScene;
            CurModuleScene = moduleScene;

            // The sequence runs on the shared CoroutineManager, so Load returns before any phase
            // has happened; the callback fires only at the very end of Loading.
            CoroutineManager.Instance.StartCoroutine(Loading(moduleScene, callback));
        }



        /// <summary>
        /// 加载游戏，场景，模块，归档
        /// </summary>
        private IEnumerator Loading(int moduleScene, Action callback)
        {
            sw.Restart();
            //读取
            loadGameTime = Time.unscaledTime;
            // Resolved first, so an unknown index fails before IsLoading is raised or any event is
            // sent.
            var sceneName = sceneNameDict[moduleScene];

            // Cleared so that LoadCompletedInvoke queues actions from this point until this load's
            // archive restore has finished.
            archiveLoadedInLoading = false;
            IsLoading = true;
            loadingProgressGroup.ResetProgress();
            OnLoadingStateChanged?.Invoke(this, CreateEventArgs());

            //归档
            if (!FrameworkNs.Framework.ArchiveMgr.IsLoadedArchive)
            {
                // Only reached when no archive is loaded yet. A null operation means there is
                // nothing to wait for, and OnLoadedArchive is dispatched either way.
                var oper = FrameworkNs.Framework.ArchiveMgr.LoadArchiveAsync();
                if (oper != null)
                    yield return oper;

                this.Dispatch(GameLogicEvent.OnLoadedArchive, FrameworkNs.Framework.ArchiveMgr.CurArchive);
            }

            //停止模块
            OnModuleStop?.Invoke();
            FrameworkNs.Framework.ModuleMgr.StopModules();
            OnModuleStoped?.Invoke();

            // Carries the previous scene from SceneJumpManager and the new scene name. The same
            // instance goes to OnUnloadScene here and to OnLoadScene later.
            var args = new SwitchSceneArgs
            {
                PreScene = SceneJumpManager.Instance.PreviousScene,
                NewScene = sceneName
            };
            OnSceneUnload?.Invoke();
            // Each ISwitchableScene handler runs inside its own try/catch, so a handler that
            // throws is logged and the remaining handlers and the load still run.
            FrameworkNs.Framework.ModuleMgr.ExecuteInterface<ISwitchableScene>((switchableScene) =>
            {
                try
                {
                    switchableScene.OnUnloadScene(args);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });

            //卸载场景
            yield return UnloadScene();
            OnSceneUnloaded?.Invoke();


            //保存归档
            var archive = FrameworkNs.Framework.ArchiveMgr.CurArchive;
            IsProcessArchive = true;
            OnArchiveSave?.Invoke();
            // Runs while every current module is still loaded, so modules that
            // UnloadModuleByNewScene is about to dispose still write their state into the archive
            // first.
            FrameworkNs.Framework.ModuleMgr.SaveModuleArchive(archive);
            OnArchiveSaved?.Invoke();
            IsProcessArchive = false;


            OnModuleUnload?.Invoke();
            UnloadModuleByNewScene(moduleScene);
            OnModuleUnloaded?.Invoke();

            // Module unloading reports no intermediate progress; its handle jumps straight to 1
            // once disposal is done.
            unloadModuleProgress.ReportProgress(1);
            OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
            yield return null;

            //卸载资源
            Resources.UnloadUnusedAssets();
            // Asset cleanup comes after module disposal, so assets referenced only by the disposed
            // modules can be released. The returned operation is not awaited; only one frame
            // passes.
            yield return null;


            //加载模块
            OnModuleLoad?.Invoke();
            yield return LoadModule(moduleScene);
            OnModuleLoaded?.Invoke();
            yield return null;

            //加载场景
            OnSceneLoad?.Invoke();
            yield return LoadScene(sceneName);
            FrameworkNs.Framework.ModuleMgr.ExecuteInterface<ISwitchableScene>((switchableScene) =>
            {
                switchableScene.OnLoadScene(args);
            });
            OnSceneLoaded?.Invoke();

            //启动方法
            OnModuleStart?.Invoke();
            // Modules start before their archive data is applied, so the restore below works on
            // modules that are already running.
            FrameworkNs.Framework.ModuleMgr.StartModules();
            OnModuleStarted?.Invoke();

            //加载归档
            IsProcessArchive = true;
            OnArchiveLoad?.Invoke();
            // Waits for module state to be restored from CurArchive. OnArchiveLoaded then runs any
            // actions queued by LoadCompletedInvoke, and archiveLoadedInLoading is set only after
            // them.
            yield return FrameworkNs.Framework.ModuleMgr.LoadModuleArchiveAsync(FrameworkNs.Framework.ArchiveMgr.CurArchive);
            OnArchiveLoaded?.Invoke();
            archiveLoadedInLoading = true;
            IsProcessArchive = false;
            yield return Wait();

            IsLoading = false;
            // Reset here so that StartGameTime measures from the end of loading rather than from
            // its start.
            loadGameTime = Time.unscaledTime;

            OnLoadingStateChanged?.Invoke(this, CreateEventArgs());
            // The callback comes after the state-changed event, so listeners see IsLoading false
            // before the caller continues.
            callback?.Invoke();
        }


        private void UnloadModuleByNewScene(int newModuleScene)
        {
            // The module manager fills this set with the module types the new scene does not keep.
            // The same set is then unloaded and disposed, in that order.
            HashSet<Type> disposeSet = new HashSet<Type>();
            FrameworkNs.Framework.ModuleMgr.GetUnloadModuleByNewScene(newModuleScene ,disposeSet);
            FrameworkNs.Framework.ModuleMgr.UnloadModules(disposeSet);
            FrameworkNs.Framework.ModuleMgr.DisposeModules(disposeSet);
        }


        #region 模拟等待
        /// <summary>
        /// Fills the post-load handle over at least 0.05 s of unscaled time, so the phase still
        /// advances when Time.timeScale is 0. At 60 fps each frame adds about 0.0167 s: after two
        /// frames time is about 0.033 and the progress about 0.67. The loop ends once time passes
        /// 0.05, around the third frame.
        /// </summary>
        IEnumerator Wait()
        {
            float time = 0;
            while (time <= 0.05f)
            {
                yield return null;
                time += Time.unscaledDeltaTime;
                postLoadProcess.ReportProgress(Mathf.Clamp01(time / 0.05f));
                OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
            }
            postLoadProcess.ReportProgress(1);
            OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
        }
        #endregion

        #region 场景处理

        /// <summary>
        /// 加载场景
        /// </summary>
        IEnumerator LoadScene(string sceneName)
        {
            // The scene loads additively, and each progress value from SceneJumpManager goes to
            // the scene handle and out to listeners.
            var ie = SceneJumpManager.Instance.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive, (progress) =>
            {
                loadSceneProgress.ReportProgress(progress);
                OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
            });
            yield return ie;
            // Set to 1 after the enumerator ends, in case the last reported value was below 1.
            loadSceneProgress.ReportProgress(1);
            OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
        }
        #endregion

        #region 模块处理
        /// <summary>
        /// 加载模块
        /// </summary>
        IEnumerator LoadModule(int moduleScene)
        {
            var ie = FrameworkNs.Framework.ModuleMgr.LoadModulesAsync(moduleScene, (progress) =>
            {
                loadModuleProgress.ReportProgress(progress);
                OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
            });
            yield return ie;
        }
        #endregion

        #region 卸载
        IEnumerator UnloadScene()
        {
            // A null operation skips the loop and marks the phase complete at once. Otherwise
            // oper.progress is reported every frame until isDone.
            var oper = SceneJumpManager.Instance.UnloadCurrentSceneAsync();
            if (oper != null)
            {
                while (!oper.isDone)
                {
                    unloadSceneProgress.ReportProgress(oper.progress);
                    OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
                    yield return null;
                }
            }
            unloadSceneProgress.ReportProgress(1);
            OnLoadingProgressChanged?.Invoke(this, CreateEventArgs());
        }
        #endregion


        /// <summary>
        /// Captures IsLoading and the combined Progress at the moment of the call. Every state and
        /// progress event builds a fresh instance.
        /// </summary>
        private GameLoadingEventArgs CreateEventArgs()
        {
            return new GameLoadingEventArgs
            {
                IsLoading = IsLoading,
                Progress = Progress
            };
        }

        /// <summary>
        /// Calls to this method are dropped from builds without the DEBUG symbol. The message is
        /// wrapped in a rich-text red colour tag for the Unity console.
        /// </summary>
        [Conditional("DEBUG")]
        private void Log(string message)
        {
            Debug.Log($"<color=red>{message}</color>");
        }

        private Stopwatch sw = new Stopwatch();


        /// <summary>
        /// Holds the unscaled time at the start of the current load and again at its end.
        /// StartGameTime subtracts it from the current unscaled time.
        /// </summary>
        private float loadGameTime;

        /// <summary>
        /// Becomes true only after OnArchiveLoaded has fired in the current load, and false again
        /// when the next load starts.
        /// </summary>
        private bool archiveLoadedInLoading;





        /// <summary>
        /// During loading, until the archive has loaded, the action is queued on OnArchiveLoaded and removes itself after one run;
        /// otherwise it runs at once. Exceptions are logged in both cases.
        /// </summary>
        public void LoadCompletedInvoke(Action action)
        {
            // IsProcessArchive covers the save phase as well as the restore phase. The second term
            // covers everything from the start of loading until the restore has finished.
            if (IsProcessArchive || (IsLoading && !archiveLoadedInLoading))
            {
                void Action()
                {
                    // Removing itself first makes the action run once. Unsubscribing during the
                    // event's invocation does not affect the call in progress, because the
                    // delegate being invoked is an immutable snapshot.
                    OnArchiveLoaded -= Action;
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                OnArchiveLoaded += Action;
            }
            else
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }


}
