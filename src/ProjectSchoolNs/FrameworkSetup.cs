/*
 * Boots the game as one coroutine. It registers core services and initializes the framework, then
 * awaits the channel, config, archive, resources and localization steps in turn. After that it
 * initializes a fixed list of managers one after another. Each step is yielded, so a step starts
 * only after the one before it has finished, and the game date standard is set from the loaded
 * config between steps. Managers that finish initializing are collected into Managers. At the end,
 * delayed GameObjects are activated, a low-memory warning may be queued and OnSetupCompleted
 * fires; if the channel is not set up, the application quits instead and none of this runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.FileSystemNs;
using FrameworkNs.IoC;
using FrameworkNs.ManagerNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.FrameworkExNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs
{
    public class FrameworkSetup : MonoBehaviour
    {
        /// <summary>
        /// Gates the elapsed-time logs and the timed branch of InitManager; StartSetup resets it to
        /// false before anything is logged.
        /// </summary>
        [SerializeField]
        private bool showFrameworkInitLog;

        /// <summary>
        /// Read-only view of the managers whose InitAsync InitManager awaited, in initialization
        /// order; it stays empty until setup reaches the manager phase.
        /// </summary>
        public IReadOnlyList<IManager> Managers => managers;
        private readonly List<IManager> managers = new List<IManager>();
        
        /// <summary>
        /// Passed to the archive manager's InitAsync together with the 7z reader/writer.
        /// </summary>
        [SerializeField]
        private uint archiveVersion;
        /// <summary>
        /// Activated only after every manager in StartSetup has been initialized; null or destroyed
        /// entries are skipped.
        /// </summary>
        [SerializeField]
        private GameObject[] delayedStartGos;
        [SerializeField]
        private FallbackLocalization fallbackLocalization;
        /// <summary>
        /// Optional; registered with the i18n manager only when assigned.
        /// </summary>
        [SerializeReference]
        private FrameworkNs.LocalizationNs.ITextPostProcess textPostProcess;
        /// <summary>
        /// When assigned, this instance is registered in the service container as a singleton under
        /// its runtime type and exposed as ILocalizationFactory.
        /// </summary>
        [SerializeReference]
        private FrameworkNs.LocalizationNs.ILocalizationFactory localizationFactory;
        /// <summary>
        /// Registered as sub-factories after i18n init; null entries are skipped.
        /// </summary>
        [SerializeReference]
        private FrameworkNs.LocalizationNs.ISubLocalizationFactory[] overrideLocalizations;

        /// <summary>
        /// When set, Awake starts setup; otherwise something else has to call Setup.
        /// </summary>
        [SerializeField]
        private bool setupByAwake;
        /// <summary>
        /// OnSetup is invoked first thing in StartSetup, while OnSetupCompleted is invoked only at
        /// the very end, so it never fires if setup quits on a failed channel.
        /// </summary>
        public UnityEvent OnSetup;
        public UnityEvent OnSetupCompleted;
        private void Awake()
        {
            if (setupByAwake)
            {
                Setup();
            }
        }

        /// <summary>
        /// StartSetup runs as a coroutine owned by this component, so it stops if the component is
        /// destroyed or its GameObject is deactivated.
        /// </summary>
        public void Setup()
        {
            StartCoroutine(StartSetup());
        }

        public IEnumerator StartSetup()
        {
            // Forces the timing logs off for this run whatever the Inspector says, which also
            // sends InitManager through its null-checking branch.
            showFrameworkInitLog = false;
            OnSetup?.Invoke();
            // One stopwatch runs through the whole setup, so each logged time is cumulative since
            // the start, not the duration of that step.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Restart();

            // Registers the config loader, the channel factory and, if assigned, the serialized
            // localization factory instance as singletons before Framework.Init runs.
            Framework.InitServiceContainer(serviceContainerBuilder =>
            {
                serviceContainerBuilder.Register<ConfigLoader>().AsSingleton().AsService<FrameworkNs.ConfigNs.IConfigLoader>();
                serviceContainerBuilder.Register<ChannelNs.ChannelFactory>().AsSingleton().AsService<FrameworkNs.ChannelNs.IChannelFactory>();
                if (localizationFactory != null)
                {
                    serviceContainerBuilder.Register(localizationFactory.GetType()).AsSingleton(localizationFactory).AsService<FrameworkNs.LocalizationNs.ILocalizationFactory>();
                }
            });
            Framework.Init();
            if (showFrameworkInitLog) Debug.Log("InitFramework " + sw.Elapsed.ToString("c"));
            if (showFrameworkInitLog) Debug.Log(Framework.GetDependency());
            // region 初始化频道
            yield return Framework.DistributeChannel.InitAsync();
            // If the channel did not end up set up, the game quits and the coroutine stops, so no
            // later step and no OnSetupCompleted run.
            if (!Framework.DistributeChannel.IsSetup)
            {
                // 频道不满足要求，结束游戏运行
                Application.Quit();
                yield break;
            }

            if (showFrameworkInitLog) Debug.Log("InitChannel " + sw.Elapsed.ToString("c"));
            // endregion

            
            yield return Framework.ConfigMgr.InitAsync();
            if (showFrameworkInitLog) Debug.Log("InitConfig " + sw.Elapsed.ToString("c"));

            var timeModuleConfig = Framework.ConfigMgr.GetConfig<TimeNs.TimeModuleConfig>();

            var daysPerMonth = timeModuleConfig.GameTimeConfig.DaysPerMonth;
            // Holds the start day of each month plus one extra entry for the end of the year. For
            // example, DaysPerMonth 30 and MonthsPerYear 12 give [0, 30, 60, …, 360], where 360 is
            // the length of a whole year.
            var monthDays = new int[timeModuleConfig.GameTimeConfig.MonthsPerYear + 1];
            for (int i = 0; i < monthDays.Length; i++)
            {
                // 1 月为第 0 天
                monthDays[i] = daysPerMonth * i;
            }
            // Feeds the month table and the per-unit time sizes from config into the global game
            // date standard.
            Fenbemex.GameDateStandard.Instance.Set(monthDays,
                timeModuleConfig.GameTimeConfig.DaysPerWeek,
                timeModuleConfig.GameTimeConfig.HoursPerDay,
                timeModuleConfig.GameTimeConfig.MinutesPerHour,
                timeModuleConfig.GameTimeConfig.SecondsPerMinute,
                timeModuleConfig.GameTimeConfig.MillisPerSecond,
                timeModuleConfig.GameTimeConfig.TicksPerMillisecond);
            // 档案
            var fileAccessorForSave = Framework.FileManager.GetFileAccessorForPath(Path.Combine(Application.persistentDataPath, "Saves"));
            {
                // Saves live under persistentDataPath/Saves. The plain file reader is registered
                // first, then the 7z reader/writer on the same folder is handed to InitAsync along
                // with the archive version and two archive data types.
                var fileArchiveDataRW = new FrameworkNs.ArchiveNs.FileArchiveDataRW(fileAccessorForSave);
                Framework.ArchiveMgr.RegisterArchiveDataReader(fileArchiveDataRW);
            }
            var compress7zArchiveDataRW = new ArchiveNs.Compress7zArchiveDataRW(fileAccessorForSave);
            yield return Framework.ArchiveMgr.InitAsync(archiveVersion, compress7zArchiveDataRW,
                new[] { typeof(ArchiveDetailArchiveData), typeof(SchoolNs.SchoolModule.MapSavePreview) });
            if (showFrameworkInitLog) Debug.Log("InitArchive " + sw.Elapsed.ToString("c"));
            
            yield return Zennerix.ResourcesLoader.InitAsync();
            if (showFrameworkInitLog) Debug.Log("InitResources " + sw.Elapsed.ToString("c"));

            // The device culture is captured before the default thread culture is set to zh-CN, so
            // the i18n language is built from the device's culture name and not from zh-CN.
            var currentCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("zh-CN");
            Framework.I18nMgr.Init(new FrameworkNs.LocalizationNs.Language(currentCulture.Name));
            var localizationFactoryEx = Framework.I18nMgr.LocalizationFactory as FrameworkNs.LocalizationNs.LocalizationFactory;
            
            // Overrides go onto whichever factory the i18n manager holds after Init; null array
            // entries are skipped.
            foreach (var overrideLocalization in overrideLocalizations)
            {
                if(overrideLocalization == null) continue;
                Framework.I18nMgr.LocalizationFactory.RegisterSubFactory(overrideLocalization);
            }

            if (textPostProcess != null)
            {
                Framework.I18nMgr.RegisterTextPostProcess(textPostProcess);
            }
            if (showFrameworkInitLog) Debug.Log("InitI18n " + sw.Elapsed.ToString("c"));

            // The text getter and setter helpers are initialized once i18n is ready and before any
            // manager starts.
            I18nTextGetter.Init();
            I18nTextSetter.Init();
            
            // Managers start in this fixed order, each only after the previous one's InitAsync
            // completes; reordering changes which managers are already initialized when a later
            // one starts.
            yield return InitManager(TimerManager.Instance);
            yield return InitManager(GameManagerV2.Instance);
            yield return InitManager(TaskSequenceNs.TaskSequenceManager.Instance);
            yield return InitManager(GameAssetManager.Instance);
            yield return InitManager(UserAgreementNs.UserAgreementManager.Instance);
            yield return InitManager(GameSettingManager.Instance);
            yield return InitManager(UIManager.Instance);
            yield return InitManager(InputManager.Instance);
            yield return InitManager(FocusManager.Instance);
            yield return InitManager(CursorManager.Instance);
            yield return InitManager(AudioManager.Instance);
            yield return InitManager(BGMManager.Instance);
            yield return InitManager(UserReportNs.UserReportManager.Instance);
            yield return InitManager(AnalyticsNs.DataAnalyticsManager.Instance);
            yield return InitManager(LiveNs.LiveManager.Instance);
            yield return InitManager(GreenGameManager.Instance);
            yield return InitManager(RedPointNs.RedPointManager.Instance);
            yield return InitManager(ModNs.ModManager.Instance);
            yield return InitManager(DLCNs.DLCManager.Instance);
            // Delayed objects become active only now, after all managers are initialized.
            if (delayedStartGos.IsNotNullOrEmpty())
            {
                foreach (var delayedStartGo in delayedStartGos)
                {
                    if (delayedStartGo)
                    {
                        delayedStartGo.SetActive(true);
                    }
                }

                if (showFrameworkInitLog) Debug.Log("InitDelayGameObject " + sw.Elapsed.ToString("c"));
            }
            // The low-memory warning is queued on the task sequence before OnSetupCompleted fires.
            AddLowMemoryMessage();
            OnSetupCompleted?.Invoke();
        }

        void AddLowMemoryMessage()
        {
            // Shows a localized warning box; next is given both to its OK button and as the box's
            // final callback, which hands control back to the task sequence.
            void ShowTestMessage(Action next)
            {
                string title = Framework.I18nMgr.GetText("提示");
                string message = Framework.I18nMgr.GetText("内存小于4G提示",
                    "我们检测到您的设备内存不足4GB。这可能会影响游戏的性能并增加游戏崩溃的风险。建议您关闭一些后台应用或者降低游戏画质设置以获得更流畅的游戏体验。");
                CommonMessageBox.NewBox(title, message, MenuEx.WARNING, new List<CommonButton.CommonButtonConfig>()
                {
                    CommonButton.NewConfig(Framework.I18nMgr.GetText("确定"), next)
                }, true, next.Invoke);
                
                
            }

            // systemMemorySize is in megabytes and integer division truncates, so 4095 MB gives 3
            // and queues the warning, while 4096 MB gives 4 and does not.
            if (SystemInfo.systemMemorySize / 1024 < 4)
            {
                // memory < 4G
                TaskSequenceNs.TaskSequenceManager.Instance.Register(
                    new TaskSequenceNs.DefaultSequencedTask(ShowTestMessage));
            }
            
        }


        private void OnApplicationQuit()
        {
        }

        
        /// <summary>
        /// Awaits one manager's InitAsync, then records it in managers. With logging on it also
        /// logs the start and the duration; otherwise a null manager logs an error and is not
        /// recorded.
        /// </summary>
        private IEnumerator InitManager<T>(T manager) where T : IManager
        {
            if (showFrameworkInitLog)
            {
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Restart();
                Debug.Log("开始初始化: " + manager.GetType().Name);
                yield return manager.InitAsync();
                sw.Stop();
                Debug.Log($"初始化完成: {manager.GetType().Name} {sw.Elapsed:c}");
            }
            else
            {
                if (manager == null)
                {
                    Debug.LogError("尝试初始化失败，管理器为空, " + typeof(T).Name);
                    yield break;
                }

                yield return manager.InitAsync();
            }

            // Reached only after InitAsync has been awaited, so managers holds only managers whose
            // initialization finished.
            managers.Add(manager);
        }
    }
}
