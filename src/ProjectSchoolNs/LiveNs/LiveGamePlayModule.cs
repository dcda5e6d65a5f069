/*
 * The module core ties live streaming events to the school game. OnLoad reads config and builds
 * the command tables and platform configs. OnStart loads scores then users, subscribes to gift,
 * chat, state, exam and student source events, and attaches a per-frame update; OnStop
 * unsubscribes, saves both files and destroys the update proxy. Chat goes to a running vote, to
 * commands for in-game users, or to join commands for unknown senders, and gifts and exam outcomes
 * add score. OnUpdate turns the dirty flags into rebuilt rankings and events, autosaves every five
 * minutes while connected, and advances any vote.
 */
using FrameworkNs;
using FrameworkNs.SettingNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.Playables;
using UnityEngine.UI;
using static FrameworkNs.UtilitiesNs.MonoProxyUtil;
using Application = UnityEngine.Application;
using Random = UnityEngine.Random;


namespace ProjectSchoolNs.LiveNs
{
    [After(typeof(CharacterModule))]
    [After(typeof(MapModule))]
    [After(typeof(OrganizationModule))]
    [After(typeof(StudentSourcesModule))]
    [After(typeof(TargetMajorModule))]

    public partial class LiveGamePlayModule : Module<LiveGamePlayModule>
    {
        /// <summary>
        /// All save files live in a Live folder under the platform's persistent data path.
        /// </summary>
        private static readonly string liveDataFolder = Application.persistentDataPath + "/Live";
        private static string liveUserScorePath = (liveDataFolder) + "/LiveUserScore.json";
        private static string liveUsersPath = (liveDataFolder) + "/LiveUsers.json";

        private LiveGamePlayModuleConfig config;
        private Dictionary<string, LiveCommand> commandDict = new();
        private Dictionary<string, LiveCommand> joinCommandDict = new();
        /// <summary>
        /// One config per platform type; the first one listed also becomes the default.
        /// </summary>
        private Dictionary<LivePlatformType, LiveGamePlatformConfig> liveGamePlatformConfigs = new();
        private bool allowJoin = true;
        public event Action? OnAllowJoinStateChanged;
        private bool isSetup;
        public event Action? OnSetupStateChanged;
        private int targetMajorLevel;
        private LiveGameLevelConfig liveGameLevelConfig;
        /// <summary>
        /// Cap on waiting plus in-game users, kept in step with the game setting by a callback
        /// registered in OnStart.
        /// </summary>
        private int maxUserCount;


        /// <summary>
        /// 0 while no level config has been picked.
        /// </summary>
        public int MaxWaitUserCount => liveGameLevelConfig?.MaxWaitUserCount ?? 0;

        public LiveGameLevelConfig LiveGameLevelConfig => liveGameLevelConfig;

        private StudentSourceInstance? studentSource = null;

        /// <summary>
        /// These flags are set by user and score changes and consumed in OnUpdate, so many changes
        /// in one frame cause one rebuild and one event each.
        /// </summary>
        private bool scoreRankDirty;
        private bool examScoreRankDirty;
        private bool engagementScoreDirty;
        private bool scoreDirty;
        private bool liveUserDirty;
        private bool waitToAddLiveUserDirty;
        private List<LiveUser> liveUserScoreRanks = new List<LiveUser>();
        private List<LiveUser> liveUserExamScoreRanks = new List<LiveUser>();

        /// <summary>
        /// Persisted records of every user ever seen, keyed by guid, whether or not they are in the
        /// game.
        /// </summary>
        private Dictionary<string, LiveUserElement_PO> liveUserPOs = new();
        /// <summary>
        /// Users that joined but are not in the game yet; AddUserToWait refuses a guid already in
        /// this table or in guidLiveUserDict.
        /// </summary>
        private Dictionary<string, LiveUser> waitToAddLiveUserDict = new();
        private Dictionary<string, LiveUser> guidLiveUserDict = new();
        private Dictionary<long, LiveUser> characterIdLiveUserDict = new();
        private Dictionary<string, LiveUser> userNameList = new();
        /// <summary>
        /// Scores for every guid seen, loaded from file and kept after the user leaves the game.
        /// </summary>
        private Dictionary<string, LiveUserScore> liveUserScoreDict = new();

        private LiveGamePlatformConfig? defaultLiveGamePlatformConfig = null;
        private MonoProxy? monoProxy;

        public StudentSourceInstance? StudentSource { get => studentSource; }
        public LiveGamePlayModuleConfig Config => config;
        public bool IsSetup => isSetup;
        /// <summary>
        /// Setting the same value again raises no event.
        /// </summary>
        public bool AllowJoin
        {
            get => allowJoin;
            set
            {
                if (allowJoin == value)
                {
                    return;
                }
                allowJoin = value;
                OnAllowJoinStateChanged?.Invoke();
            }
        }
        /// <summary>
        /// Commands and platform configs depend only on config and are built at load; user data
        /// waits until OnStart.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<LiveGamePlayModuleConfig>();
            InitCommands();
            InitLivePlatformConfig();
        }

        private void InitLivePlatformConfig()
        {
            liveGamePlatformConfigs.Clear();
            foreach (var item in config.LiveGamePlatformConfigs)
            {
                liveGamePlatformConfigs[item.PlatformType] = item;
                // Only the first config in the list becomes the default.
                if (defaultLiveGamePlatformConfig == null)
                {
                    defaultLiveGamePlatformConfig = item;
                }
            }
            // Without any configured platform, a built-in default with suit 1 and gift factor 1 is
            // used, so GetLiveGamePlatformConfig has a fallback to return.
            if (defaultLiveGamePlatformConfig == null)
            {
                defaultLiveGamePlatformConfig = new LiveGamePlatformConfig();
                defaultLiveGamePlatformConfig.DefaultLiveUserProperty = new();
                defaultLiveGamePlatformConfig.DefaultLiveUserSuit = 1;
                defaultLiveGamePlatformConfig.GiftPriceFactor = 1;
            }
        }

        /// <summary>
        /// Uses the config for the active service's platform, falling back to the default when no
        /// service is active or its platform has no entry.
        /// </summary>
        private LiveGamePlatformConfig GetLiveGamePlatformConfig()
        {
            var service = LiveManager.Instance.ActiveLiveService;
            if (service == null)
            {
                return defaultLiveGamePlatformConfig!;
            }
            if (!liveGamePlatformConfigs.TryGetValue(service.ChannelConfig.PlatformType, out var config))
            {
                return defaultLiveGamePlatformConfig!;
            }
            return config;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Scores are loaded before user records, and the engagement total is computed as part
            // of the score load.
            InitLiveUserScore();
            InitLiveUsers();
            // Invoked once immediately, so maxUserCount holds the current setting before any chat
            // arrives.
            GameSettingManager.Instance.GameSettings.LiveSettings.MaxLiveUserCount.AddRawValueChangedCallbackAndInvokeOnce(SetMaxUserCount);
            // Picks the level config for the current school level before chat can check
            // MaxWaitUserCount.
            RefreshWeekConfigs();
            LiveManager.Instance.OnGift += OnGift;
            LiveManager.Instance.OnChat += OnChat;
            LiveManager.Instance.OnLiveServiceStateChanged += OnUpdateState;
            Module<ExaminationModule>.Instance.OnExamCompletedBeforeSave += OnExamCompleted;
            // The student source may not exist yet; OnRegisterStudentSource fills it in later.
            Module<StudentSourcesModule>.Instance.studentSourceConfigToInstance.TryGetValue(config.StudentSourceConfig, out studentSource);
            Module<StudentSourcesModule>.Instance.onRegisterStudentSource += OnRegisterStudentSource;
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += OnUpdate;
            // Applies the current connection state once, because the handler otherwise runs only
            // on later changes.
            OnUpdateState();
            LiveManager.Instance.OnLiveServiceStateChanged += StateCheck;
            StateCheck();
        }

        /// <summary>
        /// Opens the live panel when connected and closes it when the state is Unknown; other
        /// states leave it alone. The true argument lets the search find an inactive panel, and a
        /// missing panel throws inside the try and is logged.
        /// </summary>
        private void StateCheck()
        {
            try
            {
                var panel = UnityEngine.Object.FindObjectOfType<LivePanel>(true);
                switch (LiveManager.Instance.LiveServiceState)
                {
                    case LiveServiceState.Unknown:
                        panel.ClosePanel();
                        break;
                    case LiveServiceState.Connected:
                        panel.OpenPanel();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void SetMaxUserCount(int value)
        {
            maxUserCount = value;
        }

        /// <summary>
        /// Saves users and scores to disk while stopping, after the two setting and state callbacks
        /// are removed.
        /// </summary>
        protected override void OnStop()
        {
            LiveManager.Instance.OnLiveServiceStateChanged -= StateCheck;
            GameSettingManager.Instance.GameSettings.LiveSettings.MaxLiveUserCount.OnRawValueChanged -= SetMaxUserCount;
            SaveLiveUsers();
            SaveLiveUserScore();
            studentSource = null;
            MonoProxyUtil.Destroy(ref monoProxy);
            LiveManager.Instance.OnGift -= OnGift;
            LiveManager.Instance.OnChat -= OnChat;
            LiveManager.Instance.OnLiveServiceStateChanged -= OnUpdateState;
            Module<ExaminationModule>.Instance.OnExamCompletedBeforeSave -= OnExamCompleted;
            Module<StudentSourcesModule>.Instance.onRegisterStudentSource -= OnRegisterStudentSource;

            base.OnStop();
        }

        private void OnRegisterStudentSource(StudentSourceInstance studentSourceInstance)
        {
            // Only the first matching source is taken; once studentSource is set, later
            // registrations are ignored.
            if (studentSource == null && studentSourceInstance.config == config.StudentSourceConfig)
            {
                studentSource = studentSourceInstance;
                InitStudentState();
            }
        }

        /// <summary>
        /// After exams, each in-game student earns score from the currency reward for its result.
        /// Perfect, pass and the lower IsPassDotSix tier are checked in that order, and other
        /// results earn nothing. Waiting users then join, and the level config is refreshed.
        /// </summary>
        private void OnExamCompleted()
        {
            foreach (var (_, user) in guidLiveUserDict)
            {
                if (user?.CharacterEntity?.Job is not Student student)
                {
                    continue;
                }
                var targetMajor = student.TargetMajor;
                CurrencyPacket currency = new();
                // A student at level 2 uses index 1, which picks reward1Low in the lower tier
                // below.
                int level = student.Level - 1;
                if (student.ExaminationResult.IsPerfect)
                {
                    currency = student.studentSource.GetPerfectReward(targetMajor, level, false);
                }
                else if (student.ExaminationResult.IsPass)
                {
                    currency = targetMajor.GetPassReward(level, false);
                }
                else if (student.ExaminationResult.IsPassDotSix)
                {
                    // Indexes outside 1 to 3 give an empty packet and so no score.
                    currency = level switch
                    {
                        1 => targetMajor.reward1Low * Module<GameLoopSpeedModule>.Instance.RewardFactor,
                        2 => targetMajor.reward2Low * Module<GameLoopSpeedModule>.Instance.RewardFactor,
                        3 => targetMajor.rewardLow * Module<GameLoopSpeedModule>.Instance.RewardFactor,
                        _ => new CurrencyPacket()
                    };
                }
                else
                {
                    continue;
                }
                // Integer average of the four contributions, then divided by 4 again and scaled:
                // contributions of 40 each average 40, and with ScoreFactor 1 give floor(40 / 4 *
                // 1) = 10.
                int average = (currency.CorporeityContribution + currency.IntelligenceContribution + currency.MemoryContribution + currency.PerceptivityContribution) / 4;
                average = (int)Math.Floor(average / 4f * config.ScoreFactor);
                if (average > 0)
                {
                    AddLiveUserScoreByGuid(user.Guid, average);
                }
            }
            // Waiting users join only after rewards are paid, so they earn nothing from this exam.
            AddWaitUsersToGame();
            RefreshWeekConfigs();
        }

        /// <summary>
        /// Shows the outside student source only while connected and starts recruiting when
        /// connected; other source types are left untouched.
        /// </summary>
        private void InitStudentState()
        {
            if (studentSource != null)
            {
                if (studentSource.owner is OutsideStudentSource outside)
                {
                    outside.gameObject.SetActive(isSetup);
                    if (isSetup)
                    {
                        studentSource.StartRecruting();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the level config for the current school level, or a fallback with no wait slots
        /// and the default target major. The fallback blocks all joins, because a wait count of 0
        /// already meets a limit of 0.
        /// </summary>
        private LiveGameLevelConfig GetLevelConfig()
        {
            for (int i = 0; i < config.LiveGameLevelConfigs.Length; i++)
            {
                var data = config.LiveGameLevelConfigs[i];
                if (data.SchoolLevel == Module<SchoolModule>.Instance.schoolLv)
                {
                    return data;
                }
            }
            return new LiveGameLevelConfig()
            {
                SchoolLevel = Module<SchoolModule>.Instance.schoolLv,
                MaxWaitUserCount = 0,
                TargetMajor = new TargetMajorSelector() { id = Module<TargetMajorModule>.Instance.DefaultTargetMajor.id },
            };
        }

        /// <summary>
        /// Every in-game student is switched to the target major of the current level config.
        /// </summary>
        private void RefreshWeekConfigs()
        {
            liveGameLevelConfig = GetLevelConfig();
            foreach (var (_, user) in guidLiveUserDict)
            {
                if (user.CharacterEntity?.Job is Student student)
                {
                    student.TargetMajor = liveGameLevelConfig.TargetMajor.major;
                }
            }
        }

        /// <summary>
        /// isSetup follows the Connected state; the student source and listeners are updated only
        /// when it flips.
        /// </summary>
        private void OnUpdateState()
        {
            bool old = isSetup;
            isSetup = LiveManager.Instance.LiveServiceState == LiveServiceState.Connected;
            if (isSetup != old)
            {
                InitStudentState();
                OnSetupStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Gift value is price times count, scaled by the platform factor and then by 0.001: price
        /// 100, count 10 and factor 1 give floor(1000) * 0.001 = 1 point, and scaled values below
        /// 1000 give 0. Score is added even for senders not in the game.
        /// </summary>
        private void OnGift(ILiveGift gift)
        {
            LiveGamePlatformConfig liveGamePlatformConfig = GetLiveGamePlatformConfig();
            string guid = gift.Guid;
            int price = gift.Price * gift.GiftNumber;
            int modify = (int)(Math.Floor(price * liveGamePlatformConfig.GiftPriceFactor) * 0.001f);
            AddLiveUserScoreByGuid(guid, modify);
            if (GameSettingManager.Instance.GameSettings.LiveSettings.ShowGiftReminder.RawValue == false)
            {
                return;
            }
            // The threshold setting is multiplied by 1000 to compare with the raw value, so a
            // threshold of 5 needs price times count of at least 5000.
            if (price < GameSettingManager.Instance.GameSettings.LiveSettings.GiftReminderThreshold.RawValue * 1000)
            {
                return;
            }
            var text = Framework.I18nMgr.GetFormartText("送礼感谢", @"感谢{0}送的{1}个{2}", gift.UName, gift.GiftNumber, gift.GiftName);
            CommonMessageBox.NewSoftMessageBoxV2("", text, SpriteTable.GetSprite("I_icon_attraction_middle"), null, null, 5);
        }

        private void OnChat(ILiveChat chat)
        {
            // Chat is ignored while an archive is being processed.
            if (Singleton<GameLoadingManager>.Instance.IsProcessArchive)
            {
                return;
            }
            // While a vote runs, every chat counts only as a vote and no commands run.
            if (liveVoteData != null && liveVoteData.State == LiveVoteState.Voting)
            {
                VoteChat(chat);
                return;
            }
            NormalChat(chat);
        }

        private void NormalChat(ILiveChat chat)
        {
            if (string.IsNullOrWhiteSpace(chat.Message))
            {
                return;
            }
            // Unknown senders may join; senders already waiting are ignored until they enter the
            // game.
            if (!TryGetLiveUserByGuid(chat.Guid, out var liveUser))
            {
                if (TryGetWaitLiveUser(chat.Guid, out liveUser))
                {
                    return;
                }
                TryJoinLiveUser(chat);
                return;
            }
            // Any chat from an in-game user counts as activity, which delays their removal by
            // TryRemoveLastPlayUser.
            liveUser.LastPlayTime = DateTime.Now.Ticks;
            // A matched command shows nothing, an unaffordable command shows the configured
            // message, and any other text appears as a talk balloon over the character.
            bool hasMessage = TryDoCommand(chat, liveUser, commandDict, out var notEnoughScore);
            if (hasMessage)
            {
                return;
            }
            else if (notEnoughScore)
            {
                ShowTalkBalloon(liveUser, config.NotEnoughScoreMsg.GetText());
            }
            else
            {
                ShowTalkBalloon(liveUser, chat.Message);
            }
        }

        /// <summary>
        /// When waiting plus in-game users reach the cap, the longest-idle user is removed to make
        /// room, and joining fails if none has been idle 30 minutes. With a cap of 10, 8 playing
        /// and 2 waiting, one idle player goes first. The wait limit is checked afterwards, so a
        /// removal can still end with no join.
        /// </summary>
        private bool TryJoinLiveUser(ILiveChat chat)
        {
            if (!allowJoin)
            {
                return false;
            }
            if (guidLiveUserDict.Count + waitToAddLiveUserDict.Count >= maxUserCount)
            {
                if (!TryRemoveLastPlayUser())
                {
                    return false;
                }
            }
            if (waitToAddLiveUserDict.Count >= liveGameLevelConfig.MaxWaitUserCount)
            {
                return false;
            }
            // No user exists yet, so the join command runs with a null user.
            return TryDoCommand(chat, null, joinCommandDict, out _);
        }

        /// <summary>
        /// The balloon follows the character for 3 seconds with UseUnscaleMode set.
        /// </summary>
        private void ShowTalkBalloon(LiveUser liveUser, string msg)
        {
            BalloonParameter param = new BalloonParameter();
            param.Target = liveUser.CharacterEntity;
            param.Data1 = msg;
            param.Data3 = liveUser.Name;
            param.Follow = true;
            param.Key = "TalkBalloon";
            param.StayTime = 3f;
            param.UseUnscaleMode = true;
            Module<UIBalloonSystem>.Instance.CreateUIBalloon(param);
        }

        /// <summary>
        /// Runs each frame through the mono proxy. Rankings are rebuilt before
        /// OnLiveUserScoreChanged fires, so its listeners see current ranks.
        /// </summary>
        private void OnUpdate()
        {
            if (scoreRankDirty)
            {
                scoreRankDirty = false;
                UpdateLiveUserScoreRank();
            }
            if (examScoreRankDirty)
            {
                examScoreRankDirty = false;
                UpdateLiveUserExamScoreRank();
            }
            if (engagementScoreDirty)
            {
                // UpdateEngagementScore clears its own flag.
                UpdateEngagementScore();
            }
            if (scoreDirty)
            {
                scoreDirty = false;
                OnLiveUserScoreChanged?.Invoke();
            }
            if (waitToAddLiveUserDirty)
            {
                waitToAddLiveUserDirty = false;
                OnWaitUserListChanged?.Invoke();
            }
            if (liveUserDirty)
            {
                liveUserDirty = false;
                OnUserListChanged?.Invoke();
            }

            // The vote advances after the autosave check, and EndVote runs in the same frame its
            // state reaches End.
            UpdateAutoSave();
            if (liveVoteData == null)
            {
                return;
            }
            liveVoteData.Update();
            if (liveVoteData.State == LiveVoteState.End)
            {
                EndVote();
            }
        }



        /// <summary>
        /// Unscaled seconds since the last autosave; the count stays unchanged while disconnected.
        /// </summary>
        private float autoSaveTime;

        private void UpdateAutoSave()
        {
            if (!isSetup)
            {
                return;
            }
            autoSaveTime += Time.unscaledDeltaTime;
            // Saves every 300 seconds; each save has its own try, so a failed user save does not
            // skip the score save.
            if (autoSaveTime > 300)
            {
                autoSaveTime = 0;
                try
                {
                    SaveLiveUsers();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                try
                {
                    SaveLiveUserScore();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// The single welcome box that InternalAddUserToGame reuses while it has not been
        /// destroyed.
        /// </summary>
        private ProjectSchoolNs.UINs.CommonSoftMessageBoxV2? welcomeMessageBox;
    }
}
