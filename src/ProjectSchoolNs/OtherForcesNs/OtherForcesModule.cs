/*
 * Tracks the outside forces of a game (rival schools, shops and skip-school points) and ranks the
 * rival schools against the player's own school. Configured forces are looked up by id, and the
 * active ones each get set up: every friendly school gets a FriendlySchoolInstance, and a
 * placeholder student source and the player's school get one too. Time drives the updates. A daily
 * hook advances each rival and re-sorts, a per-minute counter re-sorts at a configured interval,
 * and a per-frame update sends idle letters and applies deferred refreshes. Lasting rank changes
 * against the player's school become FriendlySchoolMail letters, whose reminders follow the mail
 * module's add and remove events. The player's school instance is created only in OnLoadArchive,
 * so that method must run before any ranking call reads currentSchoolInstance.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Fenbemex;
using Zennerix;
using Zennerix.Common;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.MailNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectSchoolNs.OtherForcesNs
{
    /// <summary>
    /// OnLoad subscribes to events on the time and mail modules named in these attributes, and
    /// OnUnload removes those subscriptions.
    /// </summary>
    [After(typeof(TimeModule))]
    [After(typeof(ExaminationModule))]
    [After(typeof(MailModule))]
    public class OtherForcesModule :
        Module<OtherForcesModule>,
        FrameworkNs.ArchiveNs.IArchiveableModule,
        TimeNs.IGameMinuteUpdate,
        IUpdatable
    {
        /// <summary>
        /// Holds both halves of the saved state: the ids of the active forces together with the
        /// shared dynamic properties, and the values of each rival school.
        /// </summary>
        [Serializable]
        [FrameworkNs.ArchiveNs.ArchiveDataIdentity("OtherForcesArchiveData", Priority = 0)]
        [FrameworkNs.ArchiveNs.ArchiveDataIdentity("OtherForces.OtherForcesData", Priority = 1)]
        public class OtherForcesArchiveData : FrameworkNs.ArchiveNs.ArchiveData
        {
            public OtherForcesPO otherForcesPO = new OtherForcesPO();
            public FriendlySchoolPO friendlySchoolPO = new FriendlySchoolPO();
        }

        [Serializable]
        public class OtherForcesPO
        {
            /// <summary>
            /// Ids of the active forces, without the player's school. On load, any id that
            /// otherForcesMap no longer knows is dropped.
            /// </summary>
            public List<long> ForceList;

            /// <summary>
            /// Serialized form of OtherForcesData. Saving fills it through WriteToSVD and loading
            /// reads it back through ReadBySVD.
            /// </summary>
            public SerializeValueDict SerializeValueDict = new SerializeValueDict();
        }

        [Serializable]
        public class FriendlySchoolPO
        {
            /// <summary>
            /// One saved rival school. The config field holds the school's config id, which load
            /// uses as the friendlySchoolDic key to find the live instance.
            /// </summary>
            [Serializable]
            public struct FriendlySchoolElement
            {
                public long config;
                public float development;
                public int GraduateCount;
                public float examScore;
                public int maxStudentCount;
                public int studentCount;
                public int Score;
                public float money;
                public CharacterNs.SecondProperty secondProperty;
                public bool Visable;
                public bool isDestroy;
                public FriendlyInfluenceChangeStatus FriendlyInfluenceChangeStatus;
                public float stakeWallet;
                public bool recognized;
                /// <summary>
                /// itemList and itemCountList pair up by index: on load the count for itemList[i]
                /// is read from itemCountList[i].
                /// </summary>
                public List<long> itemList;
                public List<int> itemCountList;
                public List<long> teacherList;
                public SchoolNs.CurrencyPacket currency;
                public List<long> furnitureList;
            }

            /// <summary>
            /// Saving always writes 1. Load restores currency, items, teachers and furniture only
            /// when this value is nonzero, so data saved with 0 keeps the instance's own values for
            /// those fields.
            /// </summary>
            public uint verison;
            public List<FriendlySchoolElement> FriendlySchoolElements;
        }

        public OtherForcesModuleConfig config;
        /// <summary>
        /// Every configured force keyed by id. OnCreate fills it, and OnUnload does not clear it,
        /// so it outlives unload and reload.
        /// </summary>
        private Dictionary<long, OtherForces> otherForcesMap = new Dictionary<long, OtherForces>();
        /// <summary>
        /// Ids of the forces active in this game. Because it is a set, adding an id twice has no
        /// effect.
        /// </summary>
        private HashSet<long> otherForcesList = new HashSet<long>();
        /// <summary>
        /// Active forces keyed by asset name. InitForce registers names with TryAdd, so a second
        /// force with a name already taken is neither registered nor initialized.
        /// </summary>
        private Dictionary<string, OtherForces> forceNameDic = new Dictionary<string, OtherForces>();

        /// <summary>
        /// Holds the player's school and every active friendly school, but not the studentSource
        /// placeholder. friendlySchoolDic holds all of these, the placeholder included.
        /// </summary>
        public List<FriendlySchoolInstance> friendlySchoolList = new List<FriendlySchoolInstance>();
        public Dictionary<long, FriendlySchoolInstance> friendlySchoolDic = new Dictionary<long, FriendlySchoolInstance>();
        /// <summary>
        /// Both rank lists are rebuilt by copying friendlySchoolList and then sorting the copy, so
        /// they hold the same instances in a different order.
        /// </summary>
        public List<FriendlySchoolInstance> friendlySchoolInfluenceRank = new List<FriendlySchoolInstance>();
        public List<FriendlySchoolInstance> friendlySchoolExamScoreRank = new List<FriendlySchoolInstance>();

        public List<Shop> shopList = new List<Shop>();
        public List<SkipSchoolPoint> skipSchoolPointList = new List<SkipSchoolPoint>();
        /// <summary>
        /// Game time gathered since the last idle letter. It is reset when an idle letter goes out
        /// and also when an influence letter is sent.
        /// </summary>
        private float leisureDialogTime = 0;

        /// <summary>
        /// Id of the school that sent the last idle letter, which keeps one school from sending two
        /// in a row. The value 0 means no school is excluded.
        /// </summary>
        private long lastLeisureDialogSchoolId = 0;
        /// <summary>
        /// Ids of the FriendlySchoolMail letters that are currently in the mailbox. The mail add
        /// and remove handlers and OnLoadArchive keep it up to date.
        /// </summary>
        public HashSet<long> FriendlySchoolMails = new HashSet<long>();

        /// <summary>
        /// Reminder widgets keyed by mail id. When a letter is removed, its reminder tween is
        /// played backwards.
        /// </summary>
        public Dictionary<long, FriendlySchoolMailReminder> FriendlySchoolMailReminders = new Dictionary<long, FriendlySchoolMailReminder>();
        public readonly Dictionary<long, InvestmentProductBlock> investmentBlocks = new Dictionary<long, InvestmentProductBlock>();
        public event Action OnFriendlySchoolRankChanged;
        public event Action<int> OnSchoolRankChange;

        public event Action OnFriendlySchoolInfluenceStateChanged;
        /// <summary>
        /// Counts game minutes outside rest time since the last re-sort. Setting it to
        /// RankUpdateInterval makes the next counted minute re-sort.
        /// </summary>
        private int rankUpdateTime = 0;
        /// <summary>
        /// Placeholder entry built in OnLoad under the fixed id -777. It sits only in
        /// friendlySchoolDic, so it is never ranked or saved.
        /// </summary>
        public FriendlySchoolInstance studentSource { get; private set; }
        public FriendlySchoolInstance currentSchoolInstance = null;
        public OtherForces currentForces = null;
        public DynamicPorperty OtherForcesData = new DynamicPorperty();
        public Action<FriendlySchoolInstance> onRecognizeEnemy;
        public Action<FriendlySchoolInstance> onEnemyDie;
        public Action<FriendlySchoolInstance, StudentSourceInstance> onEnemyJoinStudentSource;
        public Action<FriendlySchoolInstance, StudentSourceInstance> onEnemyKickedOutStudentSource;
        public Action<FriendlySchoolInstance, StudentSourceInstance> onEnemyHurtPlayerStudentSource;
        public Action<FriendlySchoolInstance, StudentSourceInstance> onPlayerHurtEnemyStudentSource;
        public Action<StudentSourceInstance, CurrencyPacket> onPlayerInvest;
        /// <summary>
        /// Starts out true and is set false by the first rank change. It is not reset in OnUnload
        /// or OnLoadArchive.
        /// </summary>
        private bool isFirstChangeRank = true;
        public int testDay;
        /// <summary>
        /// Deferred refresh flag. SetFriendlyVisible sets it, and OnUpdate clears it and runs one
        /// UpdateForce, so several visibility changes within one frame lead to a single refresh.
        /// </summary>
        private bool needUpdate;

        protected override void OnCreate()
        {
            base.OnCreate();
            // If two configured forces share an id, the later one overwrites the earlier one in
            // the map.
            config = GetConfig<OtherForcesModuleConfig>();
            foreach (var force in config.OtherForcesList)
            {
                otherForcesMap[force.Id] = force;
            }
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            // Each subscription made here has a matching removal in OnUnload. Without those
            // removals the singletons would keep calling this module after unload.
            TimeModule.Instance.OnGameDayStart += OnGameDayStart;
            MailModule.Instance.OnAddMail += OnAddMail;
            MailModule.Instance.OnRemoveMail += OnRemoveMail;
            TimeModule.Instance.RegisterMinuteUpdate(this);
            TimeModule.Instance.OnMonthChanged.AddListener(OnMonthChanged);

            // The placeholder school is built at runtime rather than taken from config, and it is
            // added only to friendlySchoolDic.
            var friendlySchool = ScriptableObject.CreateInstance<FriendlySchool>();
            friendlySchool.Id = -777L;
            friendlySchool.ForceNameI18n.Value = FrameworkNs.Framework.I18nMgr.GetText("暂未上学");
            friendlySchool.studentSourcePieChartColor = StudentSourceGlobalConfig.instance.localPieChartColor;
            studentSource = new FriendlySchoolInstance(friendlySchool);
            friendlySchoolDic.Add(friendlySchool.Id, studentSource);
            //添加初始力量
            for (int i = 0; i < config.InltCreateForce.Count; i++)
            {
                // TryAddForce skips ids that are already active. OnLoadArchive later clears the id
                // set and the name map and then initializes again from its own list.
                TryAddForce(config.InltCreateForce[i]);
            }

            // A score change forces a re-sort at the next counted minute instead of waiting out
            // the full interval.
            SchoolScoreModule.Instance.OnScoreChanged += OnSchoolScoreChanged;
        }

        private void OnSchoolScoreChanged()
        {
            // For example, with an interval of 30, the next OnMinuteUpdate raises the counter to
            // 31, which is at least 30, so the re-sort happens right away.
            rankUpdateTime = config.RankUpdateInterval;
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            SchoolScoreModule.Instance.OnScoreChanged -= OnSchoolScoreChanged;
            // Only ids that still resolve in otherForcesMap are released. The map itself stays
            // filled.
            foreach (var id in otherForcesList)
            {
                if (otherForcesMap.TryGetValue(id, out var of))
                {
                    of.Release();
                }
            }

            otherForcesList.Clear();
            forceNameDic.Clear();
            friendlySchoolList.Clear();
            friendlySchoolDic.Clear();
            friendlySchoolInfluenceRank.Clear();
            friendlySchoolExamScoreRank.Clear();
            shopList.Clear();
            skipSchoolPointList.Clear();
            FriendlySchoolMails.Clear();
            FriendlySchoolMailReminders.Clear();
            OtherForcesData.Clear();
            TimeModule.Instance.UnregisterMinuteUpdate(this);
            TimeModule.Instance.OnGameDayStart -= OnGameDayStart;
            TimeModule.Instance.OnMonthChanged.RemoveListener(OnMonthChanged);
            MailModule.Instance.OnAddMail -= OnAddMail;
            MailModule.Instance.OnRemoveMail -= OnRemoveMail;
        }

        private void OnMonthChanged(int pre, int cur)
        {
            // The praise cooldown is reset for every configured force, not only for the active
            // ones.
            foreach (var targetId in otherForcesMap)
            {
                targetId.Value.praiseCoolDown.value = 0;
            }

            for (int i = 0; i < friendlySchoolList.Count; i++)
            {
                // This loop covers the player's school too, because it is part of
                // friendlySchoolList.
                friendlySchoolList[i].RefreshShop();
            }
        }

        public bool TryGetOtherForces(long id, out OtherForces otherForces)
        {
            return otherForcesMap.TryGetValue(id, out otherForces);
        }

        /// <summary>
        /// Only FriendlySchoolMail is handled. The letter's id is recorded even when no reminder
        /// prefab is configured, in which case no reminder is shown.
        /// </summary>
        private void OnAddMail(Mail mail)
        {
            if (mail is FriendlySchoolMail fsm)
            {
                if (config.FriendlySchoolMailReminderPrefab)
                {
                    // The reminder is created under the reminder panel root, and its tween then
                    // plays forward.
                    FriendlySchoolMailReminders[fsm.Id] = UnityEngine.Object.Instantiate(config.FriendlySchoolMailReminderPrefab, ReminderUIPanel.Instance.Root);
                    var tween = FriendlySchoolMailReminders[fsm.Id].Tween;
                    tween.SetForwardDirectionAndEnabled();
                    FriendlySchoolMailReminders[mail.Id].SetData(fsm);
                }

                FriendlySchoolMails.Add(mail.Id);
            }
        }

        /// <summary>
        /// Removing a letter plays its reminder tween backwards and forgets the reminder. It also
        /// sets the sending school's DisplayMailId to 0.
        /// </summary>
        private void OnRemoveMail(Mail mail)
        {
            if (mail is not FriendlySchoolMail fsm)
            {
                return;
            }

            if (FriendlySchoolMailReminders.TryGetValue(fsm.Id, out var reminder))
            {
                FriendlySchoolMailReminders.Remove(fsm.Id);
                reminder.Tween.SetBackDirectionAndEnabled();
            }

            FriendlySchoolMails.Remove(mail.Id);
            if (friendlySchoolDic.TryGetValue(fsm.FriendlySchoolId, out var school))
            {
                school.InfluenceChangeStatus.DisplayMailId = 0;
            }
        }

        public void OnMinuteUpdate(GameUpdateArgs args)
        {
            // Minutes during rest time are not counted toward the interval.
            if (TimeModule.Instance.IsRest)
            {
                return;
            }

            // For example, with RankUpdateInterval 60, a re-sort runs on every 60th minute counted
            // outside rest time.
            rankUpdateTime++;
            if (rankUpdateTime < config.RankUpdateInterval)
            {
                return;
            }

            rankUpdateTime = 0;
            UpdateFriendlySchoolRank();
        }

        /// <summary>
        /// The order matters. The player's values are refreshed first so the sort sees the current
        /// Score. The sort then assigns Rank, and only after that can the influence check and the
        /// rank comparison read the new ranks.
        /// </summary>
        public void UpdateFriendlySchoolRank()
        {
            var last = currentSchoolInstance.Rank;
            UpdateCurrentSchoolValue();
            SortFriendlySchool();
            if (CheckFriendlySchoolInfluenceState())
            {
                OnFriendlySchoolInfluenceStateChanged?.Invoke();
            }

            var cur = currentSchoolInstance.Rank;
            if (last != cur)
            {
                UpdateCurrentSchoolRank(cur, last);
                // OnSchoolRankChange is raised only on this minute path. The daily path in
                // OnGameDayStart shows the message box but does not raise this event.
                OnSchoolRankChange?.Invoke(cur);
            }
        }

        /// <summary>
        /// A lower rank number is better, since rank 1 means the highest Score. For example, going
        /// from rank 5 to rank 3 is an improvement: up = 2 and the message is formatted with (2,
        /// 3). Going from 3 to 5 gives down = 2.
        /// </summary>
        private void UpdateCurrentSchoolRank(int curRank, int lastRank)
        {
            // This event and the text are produced even for the first rank change, which then
            // returns before any box is shown.
            OnFriendlySchoolRankChanged?.Invoke();
            string title = config.RankChangeTitleI18n.GetText();
            string info;
            Sprite icon;
            if (curRank < lastRank)
            {
                icon = config.RankChangeIcon;
                int up = lastRank - curRank;
                info = config.RankUpMessageFormartI18n.GetFormartText(up, curRank);
            }
            else
            {
                icon = config.RankChangeDownIcon;
                int down = curRank - lastRank;
                info = config.RankDownMessageFormartI18n.GetFormartText(down, curRank);
            }

            // The first rank change this module sees shows no message box.
            if (isFirstChangeRank)
            {
                isFirstChangeRank = false;
                return;
            }

            // When the box is clicked, it opens the data panel (clearing the other UI states first
            // if the panel is closed) and then selects one of its tabs.
            CommonMessageBox.NewSoftMessageBoxV2(title, info, icon, () =>
            {
                if (!UI_Main.Instance.dataPanel.isOpen)
                {
                    UI_Main.Instance.PopAllStates();
                    UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
                }

                UI_Main.Instance.dataPanel.TabControl.SelectTab("概览");
            }, "CommonSoftMessageBoxV2", 5);
        }

        private void OnGameDayStart(int day)
        {
            // Exceptions are logged here rather than thrown, so a failure does not escape into the
            // time module's day event.
            try
            {
                var last = currentSchoolInstance.Rank;
                UpdateForce();
                var cur = currentSchoolInstance.Rank;
                if (last != cur)
                {
                    UpdateCurrentSchoolRank(cur, last);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void TryAddForce(OtherForces force)
        {
            // Adding an id that is already active does nothing.
            if (otherForcesList.Contains(force.Id))
            {
                return;
            }

            otherForcesList.Add(force.Id);
            InitForce(force);
        }

        /// <summary>
        /// A name already in forceNameDic stops the whole setup, so such a force is not added to
        /// any list and its InitForce is not called. The id itself stays in otherForcesList.
        /// </summary>
        private void InitForce(OtherForces force)
        {
            if (!forceNameDic.TryAdd(force.name, force))
            {
                return;
            }

            switch (force)
            {
                case FriendlySchool friendlySchool:
                {
                    // A school that already has an instance keeps it.
                    if (friendlySchoolDic.ContainsKey(friendlySchool.Id))
                    {
                        break;
                    }

                    var instance = new FriendlySchoolInstance(friendlySchool);
                    friendlySchoolList.Add(instance);
                    friendlySchoolDic.Add(friendlySchool.Id, instance);
                    break;
                }
                case Shop shop:
                    // Shops and skip points are appended without any check of their own; only the
                    // name check above guards these lists.
                    shopList.Add(shop);
                    break;
                case SkipSchoolPoint sp:
                    skipSchoolPointList.Add(sp);
                    break;
            }

            // This runs after each successful name registration, including for a school whose
            // instance already existed. Every force shares the same OtherForcesData bag.
            force.InitForce(OtherForcesData);
        }

        private void CreateOurSchoolForce()
        {
            // The player's school is a runtime asset whose Id is left as created. Save code
            // excludes it by comparing against that Id.
            var currentSchool = ScriptableObject.CreateInstance<FriendlySchool>();
            string text = FrameworkNs.Framework.I18nMgr.GetText("key我方学校", "我方学校");
            currentSchool.ForceNameI18n = new I18nText
            {
                Value = text,
            };
            currentSchool.studentSourcePieChartColor = StudentSourceGlobalConfig.instance.playerPieChartColor;
            currentForces = currentSchool;
            currentSchoolInstance = new FriendlySchoolInstance(currentSchool);
            currentSchoolInstance.InfluenceChangeStatus.DisplayMessage = true;
            currentSchoolInstance.visable = true;
            // The player's school takes part in both rankings, but every rival loop skips it by
            // reference.
            friendlySchoolList.Add(currentSchoolInstance);
            friendlySchoolDic.Add(currentSchool.Id, currentSchoolInstance);
            UpdateCurrentSchoolValue();
        }

        public void UpdateCurrentSchoolValue()
        {
            // Influence is refreshed before the score cache is copied into the player's instance.
            InfluenceModule.Instance.RefreshInfluence();
            currentSchoolInstance.studentCount = CharacterModule.Instance.StudentSubModule.GetStudentCount();
            currentSchoolInstance.SchoolUpgradeInfo = SchoolModule.Instance.UpgradeInfo;
            currentSchoolInstance.money = SchoolModule.Instance.money;
            currentSchoolInstance.Score = SchoolScoreModule.Instance.ScoreCache;
            var er = ExaminationModule.Instance.ExamResultRecord;
        }

        /// <summary>
        /// A debug helper that increments testDay, logs it, and runs a full daily update that
        /// advances every rival.
        /// </summary>
        public void TestSumlationForce(bool dayChanged = true)
        {
            testDay++;
            Debug.Log($"测试第{testDay}天");
            UpdateForce(true);
        }

        /// <summary>
        /// This is the shared refresh. It is called with dayChanged true from the day start and
        /// with false from RefreshSchoolScore, from OnUpdate and at the end of archive load. Hidden
        /// schools are advanced too.
        /// </summary>
        private void UpdateForce(bool dayChanged = true)
        {
            UpdateCurrentSchoolValue();

            foreach (var friendlySchool in friendlySchoolList)
            {
                if (friendlySchool == currentSchoolInstance)
                {
                    continue;
                }

                // Only a real day step calls OnDayStartUpdate. Every path recomputes each rival's
                // data from its development.
                if (dayChanged)
                {
                    friendlySchool.OnDayStartUpdate();
                }

                friendlySchool.RefreshDataFromDevelopment();
            }

            SortFriendlySchool();
            if (CheckFriendlySchoolInfluenceState())
            {
                OnFriendlySchoolInfluenceStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns true when any visible rival records a new relation state or sends an influence
        /// letter. The caller uses that result to raise OnFriendlySchoolInfluenceStateChanged.
        /// </summary>
        private bool CheckFriendlySchoolInfluenceState()
        {
            var current = currentSchoolInstance.Rank;
            bool isUp = false;
            foreach (var instance in friendlySchoolList)
            {
                if (instance == currentSchoolInstance || !instance.visable)
                {
                    continue;
                }

                // For example, if the player is rank 4 and a rival is rank 2, Math.Sign(4 - 2)
                // gives 1, meaning the rival is ahead. If the player is rank 2 and the rival rank
                // 5, the result is -1.
                var state = Math.Sign(current - instance.Rank);
                // Math.Sign never returns -2, so a State of -2 (set on unlock or on a visibility
                // change) always falls through to the else branch, which records a fresh state.
                if (instance.InfluenceChangeStatus.State != -2 &&
                    state == instance.InfluenceChangeStatus.State)
                {
                    if (!instance.InfluenceChangeStatus.DisplayMessage)
                    {
                        var timeSpan = new GameTimeSpan(
                            TimeModule.Instance.GameDateTime.Ticks - instance.InfluenceChangeStatus.ChangedTicks);
                        // The relation must stay unchanged for the configured number of game
                        // hours. For example, with ShowRankMessageTime 24, a rival that moved
                        // ahead sends its letter only once it has stayed ahead for 24 game hours.
                        if (timeSpan.TotalHours >= config.ShowRankMessageTime)
                        {
                            instance.InfluenceChangeStatus.DisplayMessage = true;
                            // The school's previous letter is removed before the new one is added,
                            // so each school keeps at most one letter tracked through
                            // DisplayMailId.
                            MailModule.Instance.RemoveMail(instance.InfluenceChangeStatus.DisplayMailId);

                            FriendlySchoolMail fsm = new FriendlySchoolMail(0, instance.config.Id);
                            FillInfluenceMailContent(instance, fsm);
                            instance.InfluenceChangeStatus.DisplayMailId = fsm.Id;
                            MailModule.Instance.AddMail(fsm);
                            // Resetting the idle timer here delays the next idle letter after an
                            // influence letter goes out.
                            leisureDialogTime = 0;
                            isUp = true;
                        }
                    }
                }
                else
                {
                    // A state of 0 counts as already shown, so no letter is sent for it.
                    instance.InfluenceChangeStatus.DisplayMessage = state == 0;
                    instance.InfluenceChangeStatus.State = state;
                    instance.InfluenceChangeStatus.ChangedTicks = TimeModule.Instance.GameDateTime.Ticks;
                    isUp = true;
                }
            }

            return isUp;
        }

        private void FillInfluenceMailContent(FriendlySchoolInstance friendlySchoolInstance,
            FriendlySchoolMail friendlySchoolMail)
        {
            FillMailTitle(friendlySchoolInstance, friendlySchoolMail);
            // The set of dialogues depends on the school's relation rank. The up list is used when
            // State > 0, meaning the rival is ahead of the player, and the down list is used
            // otherwise.
            var rankChangeDialogue = friendlySchoolInstance.config.GetRankChangeDialogue(friendlySchoolInstance.config.relationRank);
            FriendlySchool.RankChangeDialogueElement[] dialogueElement = null;
            if (friendlySchoolInstance.InfluenceChangeStatus.State > 0)
            {
                dialogueElement = rankChangeDialogue.UpDialogues;
            }
            else
            {
                dialogueElement = rankChangeDialogue.DownDialogues;
            }

            // One dialogue element is picked using each element's P value.
            var curOne = ProbabilityTool.GetCurOne(dialogueElement, t => t.P);
            friendlySchoolMail.Content = curOne.MessageI18n.GetText();
        }

        public void FillMailTitle(FriendlySchoolInstance friendlySchoolInstance, FriendlySchoolMailBase friendlySchoolMail)
        {
            // For example, HideMessageTime 120 makes the letter expire 120 game minutes from now,
            // stored in ticks. A negative setting stores -1 instead.
            if (config.HideMessageTime >= 0)
            {
                friendlySchoolMail.Expiration = TimeModule.Instance.GameDateTime.AddMinutes(config.HideMessageTime).Ticks;
            }
            else
            {
                friendlySchoolMail.Expiration = -1;
            }

            friendlySchoolMail.Title = string.Empty;
            // The greeting depends on the relation rank and includes the president's name. Any
            // relation rank not listed leaves the title empty.
            switch (friendlySchoolInstance.config.relationRank)
            {
                case OtherForcesRelationRank.breakOff:
                    friendlySchoolMail.Title = FrameworkNs.Framework.I18nMgr.GetFormartText("{0}校长：",
                        "{0}校长：", PresidentModule.Instance.President.Name);
                    break;
                case OtherForcesRelationRank.discontented:
                case OtherForcesRelationRank.general:
                case OtherForcesRelationRank.friendly:
                    friendlySchoolMail.Title = FrameworkNs.Framework.I18nMgr.GetFormartText("亲爱的{0}校长：",
                        "亲爱的{0}校长：", PresidentModule.Instance.President.Name);
                    break;
                case OtherForcesRelationRank.cooperativePartner:
                    friendlySchoolMail.Title = FrameworkNs.Framework.I18nMgr.GetFormartText("敬爱的{0}校长：",
                        "敬爱的{0}校长：", PresidentModule.Instance.President.Name);
                    break;
            }
        }

        private void FillLeisureMailContent(FriendlySchoolInstance friendlySchoolInstance,
            FriendlySchoolMail friendlySchoolMail)
        {
            // Repeats the expiry and greeting steps of FillMailTitle, then builds the body from
            // the idle dialogue for the school's relation rank.
            if (config.HideMessageTime >= 0)
            {
                friendlySchoolMail.Expiration = TimeModule.Instance.GameDateTime.AddMinutes(config.HideMessageTime).Ticks;
            }
            else
            {
                friendlySchoolMail.Expiration = -1;
            }

            friendlySchoolMail.Title = string.Empty;
            switch (friendlySchoolInstance.config.relationRank)
            {
                case OtherForcesRelationRank.breakOff:
                    friendlySchoolMail.Title = FrameworkNs.Framework.I18nMgr.GetFormartText("{0}校长：",
                        "{0}校长：", PresidentModule.Instance.President.Name);
                    break;
                case OtherForcesRelationRank.discontented:
                case OtherForcesRelationRank.general:
                case OtherForcesRelationRank.friendly:
                    friendlySchoolMail.Title = FrameworkNs.Framework.I18nMgr.GetFormartText("亲爱的{0}校长：",
                        "亲爱的{0}校长：", PresidentModule.Instance.President.Name);
                    break;
                case OtherForcesRelationRank.cooperativePartner:
                    friendlySchoolMail.Title = FrameworkNs.Framework.I18nMgr.GetFormartText("敬爱的{0}校长：",
                        "敬爱的{0}校长：", PresidentModule.Instance.President.Name);
                    break;
            }

            var leisureDialogue = friendlySchoolInstance.config.GetLeisureRankDialogue(friendlySchoolInstance.config.relationRank);
            // The parameter bag holds a single entry: the dialogue data for the school's
            // DialogConfigId, stored under the same key string used in Create. TextProcess then
            // fills that entry into the dialogue text.
            DynamicPorperty parm = new DynamicPorperty();
            var dialogConfig = PorpertyObject.Create("剧本");
            dialogConfig.valueType = PorpertyObject.ValueType.single;
            dialogConfig.value = DialogueModule.Instance.GetDalogueData(friendlySchoolInstance.config.DialogConfigId);
            dialogConfig.type = PorpertyObject.PorpertyType.DalogueConfig;
            parm.Add("剧本", dialogConfig);
            friendlySchoolMail.Content = TextUtility.TextProcess(leisureDialogue.Dialogue, parm);
        }

        public void RefreshSchoolScore()
        {
            // Recomputes values and ranks without advancing any rival's day.
            UpdateForce(false);
        }

        private void SortFriendlySchool()
        {
            SortFriendlySchoolInfluenceRank();
            SortFriendlySchoolExamScoreRank();
        }

        public void SortFriendlySchoolExamScoreRank()
        {
            friendlySchoolExamScoreRank.Clear();
            friendlySchoolExamScoreRank.AddRange(friendlySchoolList);
            // Sorts in descending order of examScore and sets no Rank. List.Sort is unstable, so
            // schools with equal scores may appear in any order.
            friendlySchoolExamScoreRank.Sort((a, b) => b.examScore.CompareTo(a.examScore));
        }

        private void SortFriendlySchoolInfluenceRank()
        {
            friendlySchoolInfluenceRank.Clear();
            friendlySchoolInfluenceRank.AddRange(friendlySchoolList);
            // Sorts in descending order of Score and then numbers the schools from 1. For example,
            // scores 50, 80 and 65 get ranks 3, 1 and 2.
            friendlySchoolInfluenceRank.Sort((a, b) => b.Score.CompareTo(a.Score));
            for (int i = 0; i < friendlySchoolInfluenceRank.Count; ++i)
            {
                friendlySchoolInfluenceRank[i].Rank = i + 1;
            }
        }

        /// <summary>
        /// Does nothing if the id already has an instance, is not configured, or is not a
        /// FriendlySchool. It does not re-sort; a later update or check will place the school.
        /// </summary>
        public void UnlockFriendlySchool(long id, bool redPoint)
        {
            if (friendlySchoolDic.ContainsKey(id))
            {
                return;
            }

            if (!otherForcesMap.TryGetValue(id, out var force))
            {
                return;
            }

            if (force is not FriendlySchool f)
            {
                return;
            }

            TryAddForce(force);
            if (!friendlySchoolDic.TryGetValue(id, out var instance))
            {
                return;
            }

            // A State of -2 makes the next influence check record a fresh state instead of
            // comparing against an old one.
            instance.InfluenceChangeStatus.State = -2;
            return;
        }

        /// <summary>
        /// The order matters. The active ids are rebuilt first, then the shared properties are read
        /// (forces receive them in InitForce), the player's school is created, the forces are
        /// initialized, the saved school values are applied, and the reminders are rebuilt before
        /// the final refresh.
        /// </summary>
        public void OnLoadArchive(ArchiveContext archiveContext)
        {
            OtherForcesArchiveData otherForcesArchiveData = archiveContext.GetData<OtherForcesArchiveData>();
            otherForcesList.Clear();
            forceNameDic.Clear();
            // A new game starts from the game mode's initial forces. A loaded game keeps only the
            // saved ids that still appear in the configuration.
            if (archiveContext.IsNewArchive)
            {
                //增加初始势力初始化
                if (GameModeModule.Instance.CurGameModeConfig.inltialForce != null)
                {
                    foreach (OtherForces item in GameModeModule.Instance.CurGameModeConfig.inltialForce)
                    {
                        otherForcesList.Add(item.Id);
                    }
                }
            }
            else
            {
                var PO = otherForcesArchiveData.otherForcesPO;
                if (PO is { ForceList: not null })
                {
                    foreach (var forceElement in otherForcesArchiveData.otherForcesPO.ForceList)
                    {
                        if (otherForcesMap.ContainsKey(forceElement))
                        {
                            otherForcesList.Add(forceElement);
                        }
                    }
                }
            }

            OtherForcesData ??= new DynamicPorperty();
            OtherForcesData.Clear();
            // The shared properties are restored before InitForce runs, so the forces start from
            // the saved values.
            OtherForcesData.ReadBySVD(otherForcesArchiveData.otherForcesPO.SerializeValueDict);

            // The player's school is created before the saved values are applied, so its instance
            // exists for the refresh. It has no saved entry of its own.
            CreateOurSchoolForce();

            foreach (long forceId in otherForcesList)
            {
                if (otherForcesMap.TryGetValue(forceId, out var force))
                {
                    InitForce(force);
                }
            }

            foreach (Shop shop in shopList)
            {
                // Only shops that set LoadArchiveRefresh rebuild their items when an archive is
                // loaded.
                if (shop && shop.LoadArchiveRefresh)
                {
                    shop.UnlockItem(false);
                    shop.AddItem();
                }
            }


            FriendlySchoolPO institutionDatas = otherForcesArchiveData.friendlySchoolPO;
            if (institutionDatas.FriendlySchoolElements != null)
            {
                foreach (var instance in institutionDatas.FriendlySchoolElements)
                {
                    // Saved entries for schools that are not active now are skipped.
                    if (friendlySchoolDic.TryGetValue(instance.config, out var value))
                    {
                        value.studentCount = instance.studentCount;
                        value.MaxstudentCount = instance.maxStudentCount;
                        value.Score = instance.Score;
                        value.GraduateCount = instance.GraduateCount;
                        value.examScore = instance.examScore;
                        value.money = instance.money;
                        value.stakeWallet = instance.stakeWallet;
                        value.recognized = instance.recognized;
                        value.secondProperty = instance.secondProperty;
                        value.visable = instance.Visable;
                        value.isDestory = instance.isDestroy;
                        value.InfluenceChangeStatus = instance.FriendlyInfluenceChangeStatus;
                        if (institutionDatas.verison != 0)
                        {
                            value.CurrencyPacket = instance.currency;
                            if (instance.itemList != null)
                            {
                                // Item ids that no longer resolve are dropped. The count for each
                                // kept item comes from itemCountList at the same index.
                                value.items = new List<ItemStack>();
                                for (int i = 0; i < instance.itemList.Count; i++)
                                {
                                    FrameworkNs.Module<GameItemModule>.Instance.TryGetGameItemById(instance.itemList[i], out var item);
                                    if (item != null)
                                    {
                                        var ItemStack = new ItemStack()
                                        {
                                            GameItem = item
                                        };
                                        ItemStack.Count = instance.itemCountList[i];
                                        value.items.Add(ItemStack);
                                    }
                                }
                            }

                            if (instance.teacherList != null)
                            {
                                // Teacher ids that no longer resolve to a character are dropped.
                                value.teachers = new List<SecificCharacterAsset>();
                                for (int i = 0; i < instance.teacherList.Count; i++)
                                {
                                    var character = CharacterModule.Instance.SpecifiedCharacterSubModule.GetCharacterByAssetID(instance.teacherList[i]);
                                    if (character != null)
                                    {
                                        value.teachers.Add(character);
                                    }
                                }
                            }

                            if (instance.furnitureList != null)
                            {
                                // Furniture ids are looked up as map furniture templates, and ids
                                // that find nothing are dropped.
                                value.furnitures = new List<Furniture>();
                                for (int i = 0; i < instance.furnitureList.Count; i++)
                                {
                                    FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.
                                        TryGetFurnitureTemplate(instance.furnitureList[i], out var item);
                                    if (item != null)
                                    {
                                        value.furnitures.Add(item as Furniture);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each rival school's letter still in the mailbox (the shown influence letters and the
            // dialogue letters alike) gets its reminder back. The reminder is not archived and is
            // rebuilt here without playing the tween.
            foreach (var fsm in CollectionUtility.FilterCastWithGC<FriendlySchoolMail>(MailModule.Instance.Mails))
            {
                if (config.FriendlySchoolMailReminderPrefab)
                {
                    FriendlySchoolMailReminders[fsm.Id] = UnityEngine.Object.Instantiate(config.FriendlySchoolMailReminderPrefab, ReminderUIPanel.Instance.Root);
                    FriendlySchoolMailReminders[fsm.Id].SetData(fsm);
                }

                FriendlySchoolMails.Add(fsm.Id);
            }

            // Rebuilds the player's values and both rankings from the restored data without
            // advancing any rival. SortFriendlySchool then runs once more.
            UpdateForce(false);
            SortFriendlySchool();
        }

        public void OnSaveArchive(ArchiveContext archiveContext)
        {
            FriendlySchoolPO studentSourceCenterPO = CreateFriendlySchoolPO();
            OtherForcesPO school_otherForcesPO = CreateOtherForcesPO();
            // Fresh POs replace the archive's old ones. WriteToSVD has to run after the new
            // otherForcesPO is assigned, so that it writes into the dictionary that actually gets
            // saved.
            var otherForcesArchiveData = archiveContext.GetData<OtherForcesArchiveData>();
            otherForcesArchiveData.friendlySchoolPO = studentSourceCenterPO;
            otherForcesArchiveData.otherForcesPO = school_otherForcesPO;
            OtherForcesData.WriteToSVD(otherForcesArchiveData.otherForcesPO.SerializeValueDict);
        }

        /// <summary>
        /// The player's school id is left out, so loading never looks it up in otherForcesMap.
        /// </summary>
        private OtherForcesPO CreateOtherForcesPO()
        {
            OtherForcesPO otherForcesPO = new OtherForcesPO();
            otherForcesPO.ForceList = new List<long>();
            foreach (var forceId in otherForcesList)
            {
                //我方学校本身不需要归档
                if (forceId != currentSchoolInstance.config.Id)
                {
                    otherForcesPO.ForceList.Add(forceId);
                }
            }

            return otherForcesPO;
        }

        /// <summary>
        /// Marks the data as version 1, which makes load restore the currency and inventory fields.
        /// The placeholder school is not in friendlySchoolList, so it is not saved either.
        /// </summary>
        public FriendlySchoolPO CreateFriendlySchoolPO()
        {
            FriendlySchoolPO studentSourcePO = new FriendlySchoolPO();
            studentSourcePO.FriendlySchoolElements = new List<FriendlySchoolPO.FriendlySchoolElement>();
            studentSourcePO.verison = 1;

            foreach (FriendlySchoolInstance instance in friendlySchoolList)
            {
                if (instance == currentSchoolInstance)
                {
                    //我方学校本身不需要归档
                    continue;
                }

                FriendlySchoolPO.FriendlySchoolElement element = default;
                element.config = instance.config.Id;
                element.GraduateCount = instance.GraduateCount;
                element.examScore = instance.examScore;
                element.stakeWallet = instance.stakeWallet;
                element.Score = instance.Score;
                element.studentCount = instance.studentCount;
                element.maxStudentCount = instance.MaxstudentCount;
                element.recognized = instance.recognized;
                element.money = instance.money;
                element.secondProperty = instance.secondProperty;
                element.Visable = instance.visable;
                element.isDestroy = instance.isDestory;
                element.FriendlyInfluenceChangeStatus = instance.InfluenceChangeStatus;
                element.currency = instance.CurrencyPacket;
                element.teacherList = new List<long>();
                foreach (var t in instance.teachers)
                {
                    if (t != null) element.teacherList.Add(t.Id);
                }

                element.furnitureList = new List<long>();
                foreach (var f in instance.furnitures)
                {
                    if (f != null) element.furnitureList.Add(f.Id);
                }

                element.itemList = new List<long>();
                element.itemCountList = new List<int>();
                // Ids and counts are collected in order so that load can pair them by index.
                foreach (var item in instance.items)
                {
                    if (item.GameItem) element.itemList?.Add(item.GameItem.Id);
                    element.itemCountList.Add(item.Count);
                }

                studentSourcePO.FriendlySchoolElements.Add(element);
            }

            return studentSourcePO;
        }

        public void OnUpdate(float dt)
        {
            // Idle letters and deferred refreshes stop while the game is resting or paused.
            if (TimeModule.Instance.IsRestOrPause)
            {
                return;
            }

            leisureDialogTime += TimeModule.Instance.GameDeltaTime;
            // A LeisureDialogTime of 0 or less turns idle letters off. Otherwise, each time the
            // timer reaches it, one eligible school is chosen.
            if (config.LeisureDialogTime > 0 && leisureDialogTime >= config.LeisureDialogTime &&
                friendlySchoolList.Count > 0)
            {
                // The candidate list comes from a pool and goes back to it when the using block
                // ends.
                using (var scope = CollectionPool.GetCollectionScope<List<FriendlySchoolInstance>>())
                {
                    foreach (var instance in friendlySchoolList)
                    {
                        // Eligible schools are visible rivals, other than the last sender, that
                        // have idle dialogues. For example, if A, B and C qualify and A sent the
                        // last letter, the pick is B or C.
                        if (instance.visable && instance != currentSchoolInstance &&
                            instance.config.Id != lastLeisureDialogSchoolId &&
                            !instance.config.LeisureRankDialogues.IsNullOrEmpty())
                        {
                            scope.Collection.Add(instance);
                        }
                    }

                    if (scope.HasItem)
                    {
                        // Random.Range with int arguments excludes the upper bound, so the index
                        // is always valid.
                        int id = Random.Range(0, scope.Collection.Count);
                        var instance = scope.Collection[id];
                        FriendlySchoolMail friendlySchoolMail = new FriendlySchoolMail(0, instance.config.Id);
                        FillLeisureMailContent(instance, friendlySchoolMail);

                        instance.InfluenceChangeStatus.DisplayMailId = friendlySchoolMail.Id;
                        MailModule.Instance.AddMail(friendlySchoolMail);
                        lastLeisureDialogSchoolId = instance.config.Id;
                    }
                    else
                    {
                        // When no school qualifies, the exclusion is cleared so that the last
                        // sender can be picked at the next interval. The timer resets in both
                        // cases.
                        lastLeisureDialogSchoolId = 0;
                    }

                    leisureDialogTime = 0;
                }
            }

            if (needUpdate)
            {
                needUpdate = false;
                UpdateForce(false);
            }
        }

        /// <summary>
        /// Does nothing for an unknown id or a visibility that is already set. Otherwise it resets
        /// the influence state, runs that school's day-start update straight away, and leaves
        /// re-ranking to the next OnUpdate.
        /// </summary>
        public void SetFriendlyVisible(long friendlyId, bool visible)
        {
            if (friendlySchoolDic.TryGetValue(friendlyId, out var instance))
            {
                if (instance.visable == visible)
                    return;
                instance.visable = visible;
                instance.InfluenceChangeStatus.State = -2;
                needUpdate = true;
                instance.OnDayStartUpdate();
            }
        }

        public void UnlockAllFriendlySchool()
        {
            // Each configured id is tried in turn. UnlockFriendlySchool skips ids that are not
            // schools or that are already unlocked.
            foreach (var (targetId, force) in otherForcesMap)
            {
                UnlockFriendlySchool(targetId, false);
            }
        }

        /// <summary>
        /// The player's school is skipped, so only the rivals' visibility changes.
        /// </summary>
        public void SetAllFriendlySchoolVisible(bool visible)
        {
            foreach (var instance in friendlySchoolList)
            {
                if (instance == currentSchoolInstance)
                    continue;
                SetFriendlyVisible(instance.config.Id, visible);
            }
        }

        public OtherForces GetForceByName(string name)
        {
            // Returns null for names that are unknown or whose force is not active.
            if (!forceNameDic.TryGetValue(name, out var force))
            {
                return null;
            }

            return force;
        }
        /// <summary>
        /// Notifies each rival that the exam is complete, then refreshes the scores and rankings
        /// without advancing a day.
        /// </summary>
        public void ExamCompleted()
        {
            foreach (var schoolInstance in friendlySchoolList)
            {
                if (schoolInstance == currentSchoolInstance)
                {
                    continue;
                }
                schoolInstance.ExamCompleted();
            }
            RefreshSchoolScore();
        }
    }
}
