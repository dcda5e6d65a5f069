/*
 * Runs one student source site: it registers itself, restores saved state or picks a random
 * config, and then handles daily investment, level-ups and weekly student batches. Ownership is
 * kept as an investors table keyed by school id. Each entry holds a fraction of the site, and the
 * local source school absorbs whatever the others do not hold. Player, enemy and local investments
 * turn score into stake and rescale the other holders. OnStakeChange then shows damage messages,
 * drops holders below the kick-out threshold and rebalances the local share. While recruiting, a
 * timer releases batches of students sized by the player's stake and the current level, and the
 * level and major set the fee and investment prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using CydaLin;
using Helpers2;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Object = UnityEngine.Object;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Opt-in JSON means only members marked JsonProperty reach save data. Unity-serialized fields
    /// such as layer and platformName come from the scene, not from the save.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class StudentSourceInstance : I_FinancialUser
    {
        //运行时数据
        [UniqueId, JsonProperty]
        public long id;

        /// <summary>
        /// RandomInit only considers configs whose layer equals this value.
        /// </summary>
        [Tooltip("决定选择哪一层的生源配置")]
        public int layer;
        [Tooltip("决定这里的学生如何出勤")]
        public CommutingType overwrideCommutingType;
        /// <summary>
        /// With no save, Init enables the site only when this is false. After a load the site is
        /// enabled if this is false or the save was enabled.
        /// </summary>
        [Tooltip("非默认打开的生源点配置方式为开启gameobject, 但disableByDefault设置为true")]
        //指示生源点地点默认是否开启
        //开启是指对应地点的GameObject被打开
        public bool disableByDefault;

        /// <summary>
        /// A blank or whitespace name skips the platform lookup in Init entirely.
        /// </summary>
        [SerializeField]
        private string platformName;
        public Platform platform { get; private set; }

        #region State
        /// <summary>
        /// Records the game-loop sub-level when recruiting starts. OnDayStart runs its weekly reset
        /// only while the current sub-level still matches. It is not a JsonProperty, so it is not
        /// restored from saves.
        /// </summary>
        public int StartGameLoop;
        [JsonProperty]
        public bool enabled { get; private set; }
        #endregion
        /// <summary>
        /// Saves the config by id. During JSON population the setter resolves the id back to a
        /// config, and an unknown id leaves config unset. The getter yields 0 when no config is
        /// set.
        /// </summary>
        [JsonProperty]
        private long configID
        {
            set => config = StudentSourcesModule.Instance.studentSourceConfigDict.GetValueOrDefault(value);
            get => config ? config.id : default;
        }
        public StudentSourceConfigV2 config { get; private set; }
        /// <summary>
        /// Outside sources use the local initial stake; every other owner uses the general one.
        /// </summary>
        public float playerInitialInvestmentStake => owner is OutsideStudentSource ? StudentSourceGlobalConfig.instance.playerLocalInitialInvestmentStake : StudentSourceGlobalConfig.instance.playerInitialInvestmentStake;

        /// <summary>
        /// Owner must be set first, because the duplicate-id log and the later type checks read it.
        /// A duplicate id logs an error and leaves the existing registration in place, but
        /// initialization still continues.
        /// </summary>
        public void Init(I_StudentSourceOwner owner)
        {
            this.owner = owner;

            if (!StudentSourcesModule.Instance.studentSourceInstanceDict.TryAdd(id, this))
            {
                Debug.LogError($"{GetType().Name} ID 重复: {id}", owner as Object);
            }

            if (!string.IsNullOrWhiteSpace(platformName))
            {
                // A failure while linking the platform is logged and does not stop the rest of
                // Init.
                try
                {
                    platform = CharacterModule.Instance.platformUserSubmodule.platformDict.TryGet(platformName);
                    if (platform != null)
                    {
                        platform.studentSource = this;
                        // Once the platform points back here, each student's platform user is
                        // re-applied with its current id so students can pick up the link.
                        foreach (var student in CharacterModule.Instance.StudentSubModule.studentList)
                        {
                            student.CharacterInfo.SetPlatformUser(student.CharacterInfo.platformUser?.id);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // Saved data is matched by id. Without a match the site gets a fresh random config and
            // its default enabled state.
            if (StudentSourcesModule.Instance.deserializedStudentSources.TryGetValue(id, out var saving))
            {
                Load(saving, this);
            }
            else
            {
                RandomInit(false);

                SetState(!disableByDefault);
            }

            // Fires for both the loaded and the freshly randomized path, after all state is ready.
            StudentSourcesModule.Instance.onRegisterStudentSource?.Invoke(this);
        }

        /// <summary>
        /// With allowRepeat false, only configs not yet claimed by another instance are candidates.
        /// Claiming one here excludes it from later picks.
        /// </summary>
        private void RandomInit(bool allowRepeat)
        {
            // Reseeds Unity's global random generator from the clock ticks, truncated to int.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            config = StudentSourcesModule.Instance.studentSourceConfigDict.Values.Where((ssc)=>
                ssc.layer == layer && (allowRepeat || !StudentSourcesModule.Instance.studentSourceConfigToInstance.ContainsKey(ssc))).ToArray().Random();

            // No candidate means more sites share this layer than there are configs. The fallback
            // takes the first config regardless of layer.
            if (!config)
            {
                Debug.LogError(
                    $"{(owner as Object).name}无法随机到生源点配置. 可能是layer为{layer}的生源点数量大于配置数量",
                    owner as Object);
                config = StudentSourcesModule.Instance.studentSourceConfigDict.Values.First();
            }

            StudentSourcesModule.Instance.studentSourceConfigToInstance[config] = this;
            
            // Weighted pick over the config's families; the index is saved and resolved through
            // familyDetail.
            familyDetailIndex = ProbabilityTool.GetRandomIndex(config.families);
            moralityType = config.moralities.GetRandomOne();
            // InitLevel must run after the family pick, because the fee roll reads
            // familyCircumstance. It also sets investmentPreference through SetMajor.
            InitLevel();
            // Each tag group contributes one tag chosen by its chance weights. The index is kept
            // for saving and the tag object for use.
            groupTagIndexs = new int[config.randomTagGroups.Length];
            groupTags = new GroupedStudentRandomTag[config.randomTagGroups.Length];
            for (int i = 0; i < config.randomTagGroups.Length; i++)
            {
                groupTagIndexs[i] = config.randomTagGroups[i].tags.GetCurOneIndex(gsrt=>gsrt.chance);
                groupTags[i] = config.randomTagGroups[i].tags[groupTagIndexs[i]];
            }

            totalScore = 0;
            investors.Clear();

            // The setter clamps the value to 0..10,000,000.
            totalScore = config.initialScore;

            // The local source school starts owning the whole site, at stake 1.
            GetOrAddInvestor(OtherForcesModule.Instance.studentSource).stake = 1;

            OnStakeChange();

            PostInit();
        }

        /// <summary>
        /// Clears before rebuilding, so repeated calls do not duplicate tags. Null entries from any
        /// source are dropped.
        /// </summary>
        private void PostInit()
        {
            allRandomTags.Clear();
            allRandomTags.AddRange(config.randomTags);
            if (groupTags != null)
            {
                allRandomTags.AddRange(groupTags);
            }

            if (familyDetail.tags != null)
            {
                allRandomTags.AddRange(familyDetail.tags);
            }

            allRandomTags.RemoveAll(srt => srt == null);
            if (owner is BigMapStudentSource bigMapStudentSource)
            {
                bigMapStudentSource.name = config.name;
            }
        }

        /// <summary>
        /// Copies state by serializing the saved instance and populating the target, so only
        /// JsonProperty members transfer. The configID setter restores config during this step.
        /// </summary>
        public static void Load(StudentSourceInstance saving, StudentSourceInstance target)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(saving), target);
            
            // Recruiting sites must rejoin the module's active list, which is not part of the
            // save.
            if (target.isRecruiting)
            {
                StudentSourcesModule.Instance.AddActiveStudentSource(target);
            }

            // Resets a saved family index that no longer fits the current config's families.
            if (target.familyDetailIndex >= target.config.families.Length)
            {
                target.familyDetailIndex = 0;
            }

            // Rebuilds tag objects from the saved indices. An index beyond a group's tags leaves
            // that slot null, which PostInit then drops. A failure in one group is swallowed so
            // the rest still load.
            if (target.groupTagIndexs != null)
            {
                target.groupTags = new GroupedStudentRandomTag[target.config.randomTagGroups.Length];
                for (int i = 0; i < target.config.randomTagGroups.Length; i++)
                {
                    try
                    {
                        var ind = target.groupTagIndexs.TryGet(i);
                        if (target.config.randomTagGroups[i].tags.Length > ind)
                        {
                            target.groupTags[i] = target.config.randomTagGroups[i].tags[target.groupTagIndexs[i]];
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Investor.id is not saved, so it is restored from the dictionary key.
            foreach (var (id, investor) in target.investors)
            {
                investor.id = id;
            }

            // investmentPreference is not saved. SetMajor recomputes it from the saved major id,
            // or from the module's default when the id is unknown.
            var major = TargetMajorModule.Instance.GetTargetMajorOrDefault(target.targetMajorID);
            target.SetMajor(major);
            target.PostInit();
            // Clamps a saved level to the last level the current config defines.
            if (target.level >= target.config.levels.Length)
            {
                target.level = target.config.levels.Length - 1;
            }

            target.SetState(!target.disableByDefault || saving.enabled);
        }

        /// <summary>
        /// Runs three independent steps: local investment, level check and weekly reset. Each step
        /// reads the time module's counters.
        /// </summary>
        public void OnDayStart()
        {
            // The local school only reinvests from the second day on, and only after the player
            // has invested at least once.
            if (TimeModule.Instance.TotalDay > 0 && numberOfPlayerInvestment > 0)
            {
                LocalInvest();
            }

            // Levels at most once per call. The level-up panel is shown only when the player holds
            // stake.
            if (TimeModule.Instance.TotalDay >= currentLevel.dayNeeded)
            {
                LevelUp(playerHasStake);
            }

            // On day 0 of a week, after the first day and only in the sub-level recruiting started
            // in, all weekly counters are cleared. A recruiting site immediately releases its
            // first batch, moving currentBatchProgressIndex from 0 to 1.
            if (TimeModule.Instance.Day == 0 && TimeModule.Instance.TotalDay > 0 && StartGameLoop == GameLoopSpeedModule.Instance.subLevel)
            {
                playerWeeklyDeltaStake = 0;
                currentBatchProgressIndex = 0;
                currentTime = 0;
                spawnedCount = 0;
                if (isRecruiting)
                {
                    GenerateStudents();
                }

                onStartWeek?.Invoke();
            }
        }

        string I_FinancialUser.GetFinancialName()
        {
            return config.siteNameI18n.GetText();
        }

        /// <summary>
        /// Only outside sources have their GameObject toggled; other owners just get the flag.
        /// </summary>
        public void SetState(bool enable)
        {
            enabled = enable;

            if (owner is OutsideStudentSource outsideStudentSource)
            {
                outsideStudentSource.gameObject.SetActive(enable);
            }
        }
        public I_StudentSourceOwner owner { get; private set; }

        /// <summary>
        /// Outside sources are skipped in the tutorial, except the module's local student source.
        /// </summary>
        public bool ignoreInTutorial => owner is OutsideStudentSource && this != StudentSourcesModule.Instance.localStudentSource;


        public void OpenInspector()
        {
            MapModule.Instance.MapSelecterSubModule.SetSelectObject(owner);
        }

        #region 投资

        public event Action onPlayerJoin;
        public event Action onPlayerKickedOut;
        public event Action onStakeChange;

        /// <summary>
        /// Backing field for totalScore, the site's total value. Stake times this value gives a
        /// holder's score.
        /// </summary>
        private float _totalScore = 0;
        [JsonProperty]
        private float totalScore
        {
            get => _totalScore;
            set => _totalScore = Mathf.Clamp(value, 0, 10000000f);
        }

        /// <summary>
        /// One holder of the site. stake is its fraction. damageToPlayer accumulates stake moved
        /// between this holder and the player until OnStakeChange reports and clears it.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class Investor
        {
            public long id;
            [JsonProperty]
            public float stake;
            [JsonProperty]
            public float damageToPlayer;

            /// <summary>
            /// An id with no friendly school entry resolves to the current school instance.
            /// </summary>
            public FriendlySchoolInstance school => OtherForcesModule.Instance.friendlySchoolDic.GetValueOrDefault(id) ?? OtherForcesModule.Instance.currentSchoolInstance;

            /// <summary>
            /// Holders below the kick-out stake are removed by OnStakeChange, except the local
            /// investor.
            /// </summary>
            public bool isValid => stake >= StudentSourceGlobalConfig.instance.kickOutStake;
        }

        /// <summary>
        /// Keyed by school config id. The local source school's entry must exist, because
        /// localInvestor uses the throwing indexer.
        /// </summary>
        [JsonProperty]
        public readonly Dictionary<long, Investor> investors = new();

        /// <summary>
        /// Raised by PlayerJoin and PlayerInvestFake. It drives the fake-investment curves and
        /// gates local investment and relation rewards.
        /// </summary>
        [JsonProperty]
        public int numberOfPlayerInvestment { get; private set; }

        public bool isFake => numberOfPlayerInvestment <= config.fakeInvestment.fakeInvestmentCount;

        /// <summary>
        /// Falls back to the key -1000 when there is no current school, so the result is then
        /// false.
        /// </summary>
        public bool playerHasStake => investors.ContainsKey(OtherForcesModule.Instance?.currentSchoolInstance?.config.Id ?? -1000L);

        public float playerStake => playerInvestor?.stake ?? 0;

        /// <summary>
        /// For example, stake 0.25 and totalScore 800 give a player score of 200.
        /// </summary>
        public float playerScore => playerStake * totalScore;

        private Investor playerInvestor => investors.GetValueOrDefault(OtherForcesModule.Instance.currentSchoolInstance.config.Id);

        private Investor localInvestor => investors[OtherForcesModule.Instance.studentSource.config.Id];

        /// <summary>
        /// Score earned per unit of each currency. SetMajor sets it as the config's preference
        /// times the major's factors, and it is not saved.
        /// </summary>
        public CurrencyPacketFloat investmentPreference { get; private set; }

        /// <summary>
        /// Returns the school's entry, creating one if needed, and stamps the id so the entry knows
        /// its key.
        /// </summary>
        private Investor GetOrAddInvestor(FriendlySchoolInstance school)
        {
            var investor = investors.GetOrAddNew(school.config.Id);
            investor.id = school.config.Id;
            return investor;
        }

        /// <summary>
        /// Prices a stake in currencies. The needed score is split across currencies with positive
        /// preference in proportion to initialInvestmentProportion, then divided by each preference
        /// and rounded up. With proportions 2 and 1, preferences 1 and 5 and a delta score of 300,
        /// the amounts are 200 and 20.
        /// </summary>
        public CurrencyPacket GetInitialInvestment(float stake)
        {

            float deltaScore = PlayerGetDeltaScore(stake);

            CurrencyPacket amount = default;

            //计算原始比例
            float sum = 0;
            foreach (var t in EnumUtil<CurrencyType>.values)
            {
                if (investmentPreference.Get(t) > 0)
                {
                    sum += config.initialInvestmentProportion.Get(t);
                }
            }

            foreach (var t in EnumUtil<CurrencyType>.values)
            {
                var factor = config.initialInvestmentProportion.Get(t) / sum;
                if (factor == 0)
                {
                    continue;
                }
                if (investmentPreference.Get(t) <= 0)
                {
                    continue;
                }
                int count = Mathf.CeilToInt(deltaScore * factor / investmentPreference.Get(t));

                // Gold is capped at 50000 units and every other currency at 5000.
                count = Mathf.Min(count, t == CurrencyType.Gold ? 50000 : 5000);
                amount.Set(t, count, true);
            }

            return amount;
        }

        /// <summary>
        /// Score needed to raise the player's stake by deltaStake, with the target stake capped at
        /// 1. With stake 0.8, delta 0.3 and total 1000, the result is (1 - 0.8) × 1000 = 200.
        /// </summary>
        public float PlayerGetDeltaScore(float deltaStake)
        {
            float targetScore = playerStake;
            return (Mathf.Min(1, targetScore + deltaStake) - targetScore) * totalScore;
        }

        /// <summary>
        /// Returns zero for currencies this site does not value. Otherwise it gives the units,
        /// rounded up, that buy deltaStake.
        /// </summary>
        public int GetInvestmentItem(CurrencyType type, float deltaStake)
        {
            if (investmentPreference.Get(type) <= 0) return 0;
            return Mathf.CeilToInt(PlayerGetDeltaScore(deltaStake) / investmentPreference.Get(type));
        }

        /// <summary>
        /// Values a packet as the sum of preference times count over its items.
        /// </summary>
        private float GetInvestmentScore(CurrencyPacket amount)
        {
            float score = 0;
            foreach (var (type, count) in amount.GetValidItems())
            {
                score += GetInvestmentScore(type, count);
            }

            return score;
        }

        private float GetInvestmentScore(CurrencyType type, int count)
        {
            return investmentPreference.Get(type) * count;
        }

        [Obsolete]
        private float GetStudentDevelopmentScore(CurrencyPacket amount)
        {
            float score = 0;
            foreach (var (type, count) in amount.GetValidItems())
            {
                score += studentDevelopmentPreference.Get(type) * count;
            }

            return score;
        }

        /// <summary>
        /// Inverse of the pricing methods, using the current total before any score is added. With
        /// a player score of 200, an added score of 100 and a total of 1000, the result is min(1,
        /// 0.3) - 0.2 = 0.1.
        /// </summary>
        public float GetDeltaStake(CurrencyPacket investment)
        {
            float deltallScore = GetInvestmentScore(investment);
            if (deltallScore == 0) return 0;
            return Mathf.Min(1, (playerScore + deltallScore) / totalScore) - playerStake;
        }

        public float GetDeltaStake(CurrencyType type, int count)
        {
            CurrencyPacket packet = default;
            packet.Set(type, count, true);
            return GetDeltaStake(packet);
        }


        /// <summary>
        /// The currency is spent first. The stake is then granted as score computed from the
        /// requested stake, not from the paid amount.
        /// </summary>
        public void PlayerInvest(CurrencyPacket amount, float stake)
        {
            SchoolModule.Instance.ModifyCurrency(amount.Negative(), MoneyUseType.StudentSourceInvestment);

            OtherForcesModule.Instance.onPlayerInvest?.Invoke(this, amount);
            PlayerInvestScore(PlayerGetDeltaScore(stake));
        }

        /// <param name="byExam">是否是金手指考试投资.虽然该情况下投资量很少,依然不计入每周追赶成就统计</param>
        public void PlayerInvestScore(float deltaScore, bool byExam = false)
        {
            // Captured before investing, so the first investment that creates the player's stake
            // does not count toward the weekly gain.
            var hasStake = playerHasStake;
            float deltaStake = InvestScore(OtherForcesModule.Instance.currentSchoolInstance, deltaScore);

            if (!byExam)
            {
                if (hasStake)
                {
                    if (deltaScore > 0)
                    {
                        playerWeeklyDeltaStake += deltaStake;
                    }
                }
            }

            // Each call unlocks at most one relation reward: the first one above the current level
            // whose threshold the player's stake meets. Starting from -1 with thresholds 0.2 and
            // 0.5 and a stake of 0.6, one call reaches level 0 and a later call level 1.
            if (config.relationRewards?.Length > 0)
            {
                // PlayerJoin raises the counter only after investing, so the joining investment
                // itself unlocks no reward.
                if (numberOfPlayerInvestment > 0)
                {
                    for (int i = 0; i < config.relationRewards.Length; i++)
                    {
                        var rw = config.relationRewards[i];
                        if (i <= relationRewardLevel) continue;
                        if (playerStake >= rw.relation)
                        {
                            relationRewardLevel = i;

                            var text = byExam ? rw.examText : rw.investText;

                            void ShowRewardMessageBox()
                            {
                                // Skips rewards and the message once the owner component has been
                                // destroyed, which matters for the delayed exam path.
                                if (!(owner as MonoBehaviour))
                                {
                                    return;
                                }

                                if (rw.rewards != null)
                                {
                                    foreach (var rwItem in rw.rewards)
                                    {
                                        rwItem.Invoke();
                                    }
                                }

                                CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText("与生源点的关系提升了"),
                                    text.GetText(),
                                    config.characterPost,
                                    new CommonButton.CommonButtonConfig[]
                                    {
                                        CommonButton.NewConfirmConfigPositive(),
                                    },
                                    false,
                                    null,
                                    "CommonMessageBox2");
                            }

                            if (byExam)
                            {
                                TaskRunner.Instance.RunDelayTask(1, false, ShowRewardMessageBox);
                            }
                            else
                            {
                                ShowRewardMessageBox();
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a stake into score at the current total and marks it as exam investment.
        /// </summary>
        public void PlayerInvestStake(float deltaStake)
        {
            PlayerInvestScore(totalScore * deltaStake, true);
        }

        /// <summary>
        /// 被其他学校分流或从玩家投资中提取现金时调用
        /// </summary>
        public void PlayerLoseStake(float amount)
        {
            // Does nothing when the player holds no stake.
            if (!playerHasStake)
            {
                return;
            }

            //投资失效
            amount = Mathf.Min(playerInvestor.stake, Mathf.Abs(amount));
            // The lost amount is made positive and capped at the player's stake, then moved to the
            // local investor. Losing 0.3 from a stake of 0.2 moves just 0.2.
            playerInvestor.stake -= amount;
            localInvestor.stake += amount;

            OnStakeChange();
        }

        /// <summary>
        /// Hands the school's whole stake to the local investor and removes the school's entry.
        /// </summary>
        public void EnemyLoseAllStake(FriendlySchoolInstance instance)
        {
            if (!investors.TryGetValue(instance.config.Id, out var investor))
            {
                return;
            }
            localInvestor.stake += investor.stake;
            investors.Remove(instance.config.Id);
            OnStakeChange();
        }

        /// <summary>
        /// The stake comes from the fake curve, not from the paid currency. The counter rises
        /// afterwards, so the next call reads the next curve point.
        /// </summary>
        public void PlayerInvestFake(CurrencyPacket amount)
        {
            float score = GetFakeInvestResult();
            SchoolModule.Instance.ModifyCurrency(amount.Negative(), MoneyUseType.StudentSourceInvestment);

            var deltaScore = PlayerGetDeltaScore(score);
            PlayerInvestScore(deltaScore);

            numberOfPlayerInvestment++;
        }

        /// <summary>
        /// The curve is evaluated at the investment count. A non-positive value falls back to the
        /// global fake stake, and the result never exceeds the stake the player still lacks.
        /// </summary>
        public float GetFakeInvestResult()
        {
            var numberOfPlayerInvestment = (float)this.numberOfPlayerInvestment;
            float stake = config.fakeInvestment.fakeInvestmentStakes.Evaluate(numberOfPlayerInvestment);
            if (stake <= 0) stake = StudentSourceGlobalConfig.instance.fakeDevelopmentStake;

            stake = Mathf.Min(1 - playerStake, stake);
            return stake;
        }

        /// <summary>
        /// Does nothing if the player already holds stake or the level is past the config's last
        /// level.
        /// </summary>
        public void PlayerJoin(bool pay, float stake)
        {
            if (playerHasStake) return;
            if (level >= config.levels.Length) return;
            if (pay)
            {
                PlayerInvest(GetInitialInvestment(stake), stake);
            }
            else
            {
                PlayerInvestScore(PlayerGetDeltaScore(stake));
            }

            numberOfPlayerInvestment++;

            onPlayerJoin?.Invoke();

            StartRecruting();

            // Other schools with a positive id get a recognition attempt once the player enters.
            foreach (var investor in investors.Values)
            {
                if (investor.id > 0)
                {
                    investor.school.TryRecognize();
                }
            }

            // After investing, the player's stake is set to exactly the requested value.
            playerInvestor.stake = stake;

            // The confirm panel opens only if no batch has been released this week yet.
            if (currentBatchProgressIndex == 0)
            {
                OpenConfirmPanelActually();
            }
        }

        /// <summary>
        /// Returns null when not recruiting or when the owner object is gone. Closing the returned
        /// panel triggers recruiting.
        /// </summary>
        public StudentSourceConfirmPanel OpenConfirmPanelActually()
        {
            if (!isRecruiting) return null;
            if (!(owner as Object)) return null;
            var confirmPanel = ObjectTable.GetUIDataInstanceComponment<StudentSourceConfirmPanel>("", UILayer.TopUI);
            UI_Main.Instance.PushState(confirmPanel);
            confirmPanel.SetData(this);
            confirmPanel.recruitOnClose = true;

            return confirmPanel;
        }

        /// <summary>
        /// The buffer persists between calls. It is rebuilt when any valued currency in it would
        /// buy less stake than the refresh threshold. An all-zero buffer buys zero stake, so with a
        /// positive threshold the first call rebuilds it.
        /// </summary>
        public CurrencyPacket GetInvestmentOptions()
        {
            bool hasUnplayerPreference = false;

            foreach (var (type, count) in investmentOptionsBuffer.GetAllItems())
            {
                if (investmentPreference.Get(type) <= 0) continue;
                if (GetDeltaStake(type, count) < StudentSourceGlobalConfig.instance.refreshDevelopmentThreshold)
                {
                    hasUnplayerPreference = true;
                    break;
                }
            }

            if (hasUnplayerPreference)
            {
                investmentOptionsBuffer.Set(CurrencyType.Gold, GetInvestmentItem(CurrencyType.Gold, StudentSourceGlobalConfig.instance.developmentStartStake));
                // The non-gold currency with the smallest positive preference sets a single count
                // that is then used for every non-gold currency.
                var cheapestCurrency = investmentPreference.GetAllItems().Where((pair) => pair.Item2 > 0 && pair.Item1 != CurrencyType.Gold).MinOneWithGC(pair => pair.Item2).Item1;
                int develIncrement = GetInvestmentItem(cheapestCurrency, StudentSourceGlobalConfig.instance.developmentStartStake);
                foreach (var type in EnumUtil<CurrencyType>.values)
                {
                    if (type == CurrencyType.Gold) continue;
                    investmentOptionsBuffer.Set(type, develIncrement);
                }
            }

            foreach (var type in EnumUtil<CurrencyType>.values)
            {
                var count = investmentOptionsBuffer.Get(type);
                count = Mathf.Min(count, type == CurrencyType.Gold ? 50000 : 5000);
                investmentOptionsBuffer.Set(type, count);
            }

            return investmentOptionsBuffer;
        }

        /// <summary>
        /// Returns an empty packet once the player owns the whole site. Gold scales by the money
        /// curve and the other currencies by the contribution curve, both evaluated at the
        /// investment count.
        /// </summary>
        public CurrencyPacket GetFakeInvestmentOptions()
        {
            if (playerStake >= 1) return default;
            var packet = config.fakeInvestment.baseFakeInvestment;
            int count = numberOfPlayerInvestment;
            packet.Gold = (int)(packet.Gold * config.fakeInvestment.fakeMoneyFactors.Evaluate(count));

            foreach (var cType in EnumUtil<CurrencyType>.values)
            {
                if (cType == CurrencyType.Gold)
                {
                    continue;
                }
                packet.Set(cType, (int)(packet.Get(cType) * config.fakeInvestment.fakeContributionFactors.Evaluate(count)));
            }
            return packet;
        }

        /// <summary>
        /// Called after the attacker's stake has grown. It scales every other holder by one factor
        /// so all stakes sum to 1. With the attacker at 0.5 and others at 0.3 and 0.4, the factor
        /// is 0.5 / 0.7 and the others become about 0.214 and 0.286.
        /// </summary>
        private void OnInvest(Investor attacker)
        {
            // With one holder or none there is no one to rescale.
            if (investors.Count <= 1)
            {
                return;
            }
            //修正他人对自己的持股比例
            bool isAttackerPlayer = attacker == playerInvestor;

            float factor;
            // An attacker at full stake is clamped to 1 and everyone else is zeroed.
            if (attacker.stake >= 1)
            {
                attacker.stake = 1;
                factor = 0;
            }
            else
            {
                factor = (1 - attacker.stake) / (investors.Values.Sum(i => i.stake) - attacker.stake);
            }

            foreach (var ob in investors.Values)
            {
                if (ob == attacker)
                {
                    continue;
                }

                float originalStake = ob.stake;
                ob.stake *= factor;

                // Losses of non-local holders feed damageToPlayer as negative values when the
                // player attacks. When a non-local school takes from the player, the player's loss
                // becomes a positive value on that school. OnStakeChange reads the sign to choose
                // its message.
                if (ob != localInvestor)
                {
                    float damage = ob.stake - originalStake;
                    if (isAttackerPlayer)
                    {
                        ob.damageToPlayer += damage;
                    }
                    else if ((ob == playerInvestor) && (attacker != localInvestor))
                    {
                        attacker.damageToPlayer -= damage;
                    }
                }
            }

            OnStakeChange();
        }

        private void OnStakeChange()
        {
            try
            {
                // Iterates over a copy because invalid holders are removed inside the loop.
                foreach (var investor in investors.Values.ToArray())
                {
                    if (float.IsNaN(investor.stake))
                    {
                        Debug.LogError("NAN stake", owner as Object);
                        investor.stake = 0;
                        investor.damageToPlayer = 0;
                    }

                    // Only a net change larger than 0.1 in stake is reported. Positive means the
                    // school hurt the player and negative means the player hurt it; either way the
                    // tally is then cleared.
                    if (Mathf.Abs(investor.damageToPlayer) > 0.1f)
                    {
                        if (investor.damageToPlayer > 0)
                        {
                            var schoolname = investor.school.config.GetforceName;
                            var sitename = config.siteNameI18n.GetText();
                            var message =
                                FrameworkNs.Framework.I18nMgr.GetFormartText("某学校在某生源点抢走你大量生源", "{0}在{1}抢走你大量生源",
                                    schoolname,
                                    sitename);

                            CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("遭到沉重打击"), message,
                                investor.school.config.Icon);

                            OtherForcesModule.Instance.onEnemyHurtPlayerStudentSource?.Invoke(investor.school, this);
                        }
                        else
                        {
                            var schoolname = investor.school.config.GetforceName;
                            var sitename = config.siteNameI18n.GetText();
                            var message =
                                FrameworkNs.Framework.I18nMgr.GetFormartText("你在某生源点抢走某学校大量生源", "你在{1}抢走{0}大量生源", schoolname,
                                    sitename);

                            CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("沉重打击"), message,
                                investor.school.config.Icon);

                            OtherForcesModule.Instance.onPlayerHurtEnemyStudentSource?.Invoke(investor.school, this);
                        }

                        investor.damageToPlayer = 0;
                    }

                    // Removed holders hand their stake to the local investor. Losing the player
                    // pauses recruiting and fires the kicked-out event. An enemy's removal is only
                    // announced while the player holds stake.
                    if (investor != localInvestor && !investor.isValid)
                    {
                        investors.Remove(investor.id);
                        localInvestor.stake += investor.stake;

                        if (investor.school == OtherForcesModule.Instance.currentSchoolInstance)
                        {
                            PauseRecruiting();
                            onPlayerKickedOut?.Invoke();

                            var message =
                                Framework.I18nMgr.GetFormartText("你已失去生源点xx", "你已失去生源点{0}", config.siteNameI18n.GetText());
                            CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("失去生源点"), message,
                                config.BGPost);
                        }
                        else
                        {
                            if (playerHasStake)
                            {
                                OtherForcesModule.Instance.onEnemyKickedOutStudentSource?.Invoke(investor.school, this);

                                var message = Framework.I18nMgr.GetText("其他学校失去生源点");
                                var schoolname = investor.school.config.GetforceName;
                                var sitename = config.siteNameI18n.GetText();
                                var details = Framework.I18nMgr.GetFormartText("xx学校失去生源点xx地", "{0}失去生源点{1}", schoolname, sitename);
                                CommonMessageBox.NewSoftMessageBoxV2(message, details,
                                    SpriteTable.GetSprite("Message_ExclamationMark"));
                            }
                        }
                    }
                }

                // Sets the local share to 1 minus everyone else's stake, floored at 0. Others at
                // 0.7 leave the local investor 0.3.
                localInvestor.stake = Mathf.Max(0, 1 - investors.Values.Sum(i => i.stake) + localInvestor.stake);

                onStakeChange?.Invoke();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The delta is capped so the school's stake stays at or below 1. If the local investor
        /// alone can cover it, only the local share shrinks. Otherwise every other holder is
        /// rescaled through OnInvest.
        /// </summary>
        public void EnemyInvest(FriendlySchoolInstance enemySchool, float maxDeltaStake)
        {
            var investor = GetOrAddInvestor(enemySchool);
            var deltaStake = Mathf.Min(maxDeltaStake, 1 - investor.stake);

            if (deltaStake <= 0)
            {
                return;
            }
            if (deltaStake <= localInvestor.stake)
            {
                localInvestor.stake -= deltaStake;
                investor.stake += deltaStake;
                OnStakeChange();
            }
            else
            {
                investor.stake += deltaStake;
                OnInvest(investor);
            }

            // The school's wallet is reduced by the granted stake, not by the requested maximum.
            enemySchool.stakeWallet -= deltaStake;
        }

        /// <summary>
        /// Does nothing for a school that already holds an entry.
        /// </summary>
        public void EnemyJoin(FriendlySchoolInstance enemySchool, bool pay)
        {
            if (investors.ContainsKey(enemySchool.config.Id))
            {
                return;
            }

            var initStake = StudentSourceGlobalConfig.instance.enemyInitialInvestmentStake;

            // A paying school is announced only when the player holds stake. A non-paying school
            // is credited the initial stake first, so EnemyInvest's deduction cancels out.
            if (pay)
            {
                if (playerHasStake)
                {
                    CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("其他学校投资"),
                        Framework.I18nMgr.GetFormartText("某学校开始投资生源点某地", "{0}开始投资生源点：{1}", enemySchool.config.GetforceName,
                            config.siteNameI18n.GetText()), SpriteTable.GetSprite("Message_ExclamationMark"));

                    OtherForcesModule.Instance.onEnemyJoinStudentSource?.Invoke(enemySchool, this);
                    enemySchool.TryRecognize();
                }
            }
            else
            {
                enemySchool.stakeWallet += initStake;
            }

            EnemyInvest(enemySchool, initStake);
        }

        /// <summary>
        /// Infinite or non-positive scores return 0 without creating an investor. Stake rises by
        /// deltaScore divided by the total before the total grows. Stake 0.2, total 1000 and delta
        /// 250 give a stake of 0.45 and a total of 1250, before OnInvest rescales the others.
        /// </summary>
        private float InvestScore(FriendlySchoolInstance school, float deltaScore)
        {
            if (float.IsInfinity(deltaScore))
            {
                deltaScore = 0;
            }
            if (deltaScore <= 0)
            {
                return 0;
            }
            var investor = GetOrAddInvestor(school);
            float stakeBefore = investor.stake;
            investor.stake = Mathf.Min(1, investor.stake + deltaScore / totalScore);
            totalScore += deltaScore;

            OnInvest(investor);
            StudentSourcesModule.Instance.NotifyStakeChanged(this, investor, stakeBefore, investor.stake);

            // Returns the holder's actual gain after capping and rescaling; the player path adds
            // it to the weekly gain.
            return investor.stake - stakeBefore;
        }

        private void InvestStake(FriendlySchoolInstance school, float deltaStake)
        {
            InvestScore(school, totalScore * deltaStake);
        }

        /// <summary>
        /// Rolls a stake from the config range and rounds it to two decimals, so 0.034 becomes
        /// 0.03. The local source school then invests it at the current total.
        /// </summary>
        public void LocalInvest()
        {
            float deltaStake = config.localInvestRange.RandomVector2();
            deltaStake = (float)Math.Round(deltaStake, 2);
            if (float.IsInfinity(deltaStake))
            {
                deltaStake = 0;
            }
            if (deltaStake <= 0)
            {
                return;
            }
            InvestStake(localInvestor.school, deltaStake);
        }
        #endregion
        //生源活动

        public event Action onRecruitingStateChange;
        public event Action onStartWeek;
        public Action onDataChanged;
        //学生信息


        [JsonProperty]
        public MoralityType moralityType { get; private set; }

        /// <summary>
        /// Resolved on each read from the saved morality type.
        /// </summary>
        public Morality morality => MoralityConfig.instance.Get(moralityType);

        public FamilyCircumstance familyCircumstance => FamilyCircumstanceConfig.instance.Get(familyDetail.type);

        /// <summary>
        /// An override, when set, replaces the config's family with the default of the chosen
        /// circumstance type.
        /// </summary>
        public FamilyDetailConfig familyDetail
        {
            get
            {
                if (useoverwrideFamilyDetail)
                {
                    return FamilyCircumstanceConfig.instance.Get(overwrideFamilyCircumstancesType).defualtConfig;
                }

                return config.families[familyDetailIndex].item;
            }
        }
        #region 招生
        [JsonProperty]
        public bool isRecruiting { get; private set; }
        /// <summary>
        /// Students released this week; the weekly reset in OnDayStart zeroes it.
        /// </summary>
        [JsonProperty]
        public int spawnedCount { get; private set; }

        /// <summary>
        /// Ends when all batches are used or the stake-based quota is met.
        /// </summary>
        public bool isGeneratingFinished => currentBatchProgressIndex == StudentSourceGlobalConfig.instance.batchCount || spawnedCount >= playerTotalStudentCount;
        #endregion
        public float progress => currentTime / StudentSourceGlobalConfig.instance.batchInterval;

        /// <summary>
        /// The level's total count scaled by the player's stake and rounded up. A total of 40 at
        /// stake 0.33 gives 14.
        /// </summary>
        public int playerTotalStudentCount => Mathf.CeilToInt(currentLevel.totalCount * playerStake);
        public int studentToGenerate => Mathf.Max(0, playerTotalStudentCount - spawnedCount);

        public event Action onGenerateStudents;


        /// <summary>
        /// The proportion for the current batch index times the player's quota, rounded up. A
        /// proportion of 0.5 with a quota of 14 gives 7.
        /// </summary>
        public int nextStudentCount => Mathf.CeilToInt(StudentSourceGlobalConfig.instance.BatchProportion[currentBatchProgressIndex] * playerTotalStudentCount);

        /// <summary>
        /// Lazily filters the recruit list to students whose source is this site.
        /// </summary>
        public IEnumerable<RecruitableCharacter> GetRecruitableStudents()
        {
            foreach (var recruitable in CharacterModule.Instance.StudentRecruitSubModule.RecruitableStudentList)
            {
                if (recruitable.Character.Job is Student student && student.studentSource == this)
                {
                    yield return recruitable;
                }
            }
        }

        /// <summary>
        /// Does nothing when not recruiting or once the batch count is reached. Counters and the
        /// timer advance before any student is created, and the batch never exceeds the remaining
        /// quota.
        /// </summary>
        public void GenerateStudents()
        {
            if (!isRecruiting) return;

            if (currentBatchProgressIndex >= StudentSourceGlobalConfig.instance.batchCount)
            {
                return;
            }

            int toSpawnCount = Mathf.Min(nextStudentCount, playerTotalStudentCount - spawnedCount);
            spawnedCount += toSpawnCount;
            currentTime = 0;
            currentBatchProgressIndex++;

            for (int i = 0; i < toSpawnCount; i++)
            {
                GenerateOneStudent(null, 1, true);
            }
            onGenerateStudents?.Invoke();
            // If a teaching pipeline is bound to this site, it recruits right after the batch is
            // added.
            if (TeachingPipelineModule.Instance.pipelineDict.TryGetValue(this, out var pipeline))
            {
                pipeline.RecruitStudents();
            }
        }

        /// <summary>
        /// A null sex is passed to the generator unchanged. Non-recruitable students are created
        /// but not added to the recruit list.
        /// </summary>
        public Character GenerateOneStudent(Sex? sex, int grade, bool recruitable = true)
        {
            var character = CharacterModule.Instance.CharacterGeneratorConfig.GenerateStudentV2(sex, grade, this, true);

            if (recruitable)
            {
                CharacterModule.Instance.StudentRecruitSubModule.AddStudentCharacter(character);
            }

            return character;
        }

        /// <summary>
        /// Remaining batch time is divided by the satisfaction speed and by 60, then split by 12
        /// into a whole part and a rounded-up remainder. A remaining 2880 at speed 1 gives 48, so
        /// the result is (4, 0).
        /// </summary>
        public (int day, int hour) NextTime()
        {
            float minute = (StudentSourceGlobalConfig.instance.batchInterval - currentTime) /
                           SchoolModule.Instance.curStudentSatisfactionLevel.speedFactor / 60f;
            var nextHour = (int)(minute / 12);
            var nextMinute = Mathf.CeilToInt(minute % 12);
            return (nextHour, nextMinute);
        }

        /// <summary>
        /// Repeated calls are ignored. The drama mission is opened at most once, but its start
        /// checkpoint fires on every start.
        /// </summary>
        public void StartRecruting()
        {
            if (isRecruiting)
            {
                return;
            }
            StartGameLoop = GameLoopSpeedModule.Instance.subLevel;
            StudentSourcesModule.Instance.AddActiveStudentSource(this);

            isRecruiting = true;
            if (!(dramaMission != null))
            {
                if (config.dramaMission != null)
                {
                    dramaMission = MissionModule.Instance.OpenGraphMission(config.dramaMission.MissionId);
                    dramaMission.porperty.SetPorperty("StudentSourceInstanceID", id);
                    dramaMission.porperty.SetPorperty("生源点名称", config.siteNameI18n.GetText());
                }
            }
            if (dramaMission != null)
            {
                dramaMission.InvokCheckPoint("OnStartRecruting");
            }
            onRecruitingStateChange?.Invoke();
        }

        /// <summary>
        /// Repeated calls are ignored. The site leaves the active list, and the mission receives
        /// its pause checkpoint.
        /// </summary>
        public void PauseRecruiting()
        {
            if (!isRecruiting)
            {
                return;
            }
            StudentSourcesModule.Instance.RemoveActiveStudentSource(this);

            isRecruiting = false;
            if (dramaMission != null)
            {
                dramaMission.InvokCheckPoint("OnPauseRecruiting");
            }
            onRecruitingStateChange?.Invoke();
        }

        /// <summary>
        /// Time advances scaled by the current satisfaction speed. GenerateStudents also resets the
        /// timer, checks isRecruiting and advances the batch index.
        /// </summary>
        public void UpdateRecruiting(float dt)
        {
            //批次保障，使用spawnedCount判断总量
            if (currentBatchProgressIndex >= StudentSourceGlobalConfig.instance.batchCount)
            {
                return;
            }
            currentTime += dt * SchoolModule.Instance.curStudentSatisfactionLevel.speedFactor;
            if (currentTime >= StudentSourceGlobalConfig.instance.batchInterval)
            {
                GenerateStudents();
            }
        }

        #region Major
        public TargetMajorItem targetMajor => TargetMajorModule.Instance.GetTargetMajor(targetMajorID);

        /// <summary>
        /// Both preference packets are derived rather than saved, so Load calls this again after
        /// restoring the major id.
        /// </summary>
        public void SetMajor(TargetMajorItem major)
        {
            targetMajorID = major.id;
            investmentPreference = config.investmentPreference * major.scoreFactors;
            studentDevelopmentPreference = config.studentDevelopmentPreference * major.scoreFactors;
        }

        /// <summary>
        /// Zeroes the config's bonus for any currency the major gives no score factor.
        /// </summary>
        public CurrencyPacket GetAddtionalReward(TargetMajorItem major)
        {
            var reward = config.additionalReward;

            foreach (var cType in EnumUtil<CurrencyType>.values)
            {
                if (major.scoreFactors.Get(cType) <= 0)
                {
                    reward.Set(cType, 0, false);
                }
            }
            return reward;
        }

        /// <summary>
        /// The major's pass reward plus the site bonus scaled by the game preset's exam factor.
        /// </summary>
        public CurrencyPacket GetPerfectReward(TargetMajorItem major, int level, bool calcFactor = true)
        {
            return major.GetPassReward(level, calcFactor) + GetAddtionalReward(major) * GameModeModule.Instance.GameStartParameter.Preset.ExamRewardFactor;
        }

        #endregion
        #region 等级
        [JsonProperty]
        private int targetMajorID;
        /// <summary>
        /// Flat bonus added to both ends of the race's memory range. The other three fields work
        /// the same way for their abilities.
        /// </summary>
        [JsonProperty]
        public float MemoryAbilityRangeAdded = 0;
        [JsonProperty]
        public float IntelligenceAbilityRangeAdded = 0;
        [JsonProperty]
        public float PerceptivityAbilityRangeAdded = 0;
        [JsonProperty]
        public float CorporeityAbilityRangeAdded = 0;

        public event Action onLevelUp;

        [JsonProperty]
        public int level { get; private set; }
        public int levelDisplay => level + 1;

        public StudentRaceConfig race => currentLevel.race;

        /// <summary>
        /// Levels past the end read the last defined level.
        /// </summary>
        public StudentSourceLevel currentLevel => level >= config.levels.Length ? config.levels.Last() : config.levels[level];

        /// <summary>
        /// A race range of (10, 20) with 3 added becomes (13, 23).
        /// </summary>
        public Vector2 MemoryAbilityRange => race.MemoryAbilityRange + new Vector2(MemoryAbilityRangeAdded, MemoryAbilityRangeAdded);
        public Vector2 IntelligenceAbilityRange => race.IntelligenceAbilityRange + new Vector2(IntelligenceAbilityRangeAdded, IntelligenceAbilityRangeAdded);
        public Vector2 PerceptivityAbilityRange => race.PerceptivityAbilityRange + new Vector2(PerceptivityAbilityRangeAdded, PerceptivityAbilityRangeAdded);
        public Vector2 CorporeityAbilityRange => race.CorporeityAbilityRange + new Vector2(CorporeityAbilityRangeAdded, CorporeityAbilityRangeAdded);

        public float RollMemoryProperty => MemoryAbilityRange.RandomVector2();
        public float RollIntelligenceProperty => IntelligenceAbilityRange.RandomVector2();

        public float RollPerceptivityProperty => PerceptivityAbilityRange.RandomVector2();

        public float RollCorporeityProperty => CorporeityAbilityRange.RandomVector2();

        [JsonProperty]
        public int dailyFee { get; private set; }

        /// <summary>
        /// The base fee is rolled only while it is not positive, so later levels keep the same
        /// base. Each level's fee is base times the fee curve at level + 1: a base of 100 with a
        /// curve value of 1.5 gives 150.
        /// </summary>
        private void InitLevel()
        {
            if (baseDailyFee <= 0)
            {
                baseDailyFee = (int)(familyCircumstance.dailyFeeRange.RandomVector2IntEndInclusive() * GameModeModule.Instance.GameStartParameter.Preset.FeeFactor * GameLoopSpeedModule.Instance.RewardFactor * GameLoopSpeedModule.Instance.Config.StudentFeeMul.GetConfig());
            }
            dailyFee = (int)(baseDailyFee * config.feeCurve.Evaluate(level + 1));
            // A level with a fixed major id uses it; otherwise a random major of the level's
            // difficulty is chosen.
            if (currentLevel.targetMajor.id > 0)
            {
                SetMajor(currentLevel.targetMajor.major);
            }
            else
            {
                SetMajor(TargetMajorModule.Instance.GetRandomMajor(currentLevel.majorDifficulty));
            }
        }

        /// <summary>
        /// Unlike InitLevel, this always re-rolls the base fee.
        /// </summary>
        public void RefreshDailyFee()
        {
            baseDailyFee = (int)(familyCircumstance.dailyFeeRange.RandomVector2IntEndInclusive() * GameModeModule.Instance.GameStartParameter.Preset.FeeFactor * GameLoopSpeedModule.Instance.RewardFactor * GameLoopSpeedModule.Instance.Config.StudentFeeMul.GetConfig());
            dailyFee = (int)(baseDailyFee * config.feeCurve.Evaluate(level + 1));
        }

        /// <summary>
        /// Does nothing at the last defined level. The fee passed to GetEntryFee is the one in
        /// force before the level rises.
        /// </summary>
        private void LevelUp(bool showPanel)
        {
            if (level >= config.levels.Length - 1)
            {
                return;
            }

            var oldMajor = targetMajor;
            var dailyFee = this.dailyFee;
            SchoolModule.Instance.GetEntryFee(dailyFee);
            level++;
            InitLevel();

            onLevelUp?.Invoke();

            if (dramaMission != null)
            {
                dramaMission.InvokCheckPoint("OnLevelUp");
            }

            if (showPanel)
            {
                var panel = ObjectTable.GetUIDataInstanceComponment<StudentSourceLevelUpPanel>("", UILayer.TopUI);

                UI_Main.Instance.PushState(panel);
                panel.SetData(this);
                panel.oldMajorBlock.SetData(this, oldMajor);

                // The recruit module's highest difficulty is only raised when the panel is shown.
                if (targetMajor?.difficulty > CharacterModule.Instance.StudentRecruitSubModule.maxDifficulty)
                {
                    CharacterModule.Instance.StudentRecruitSubModule.maxDifficulty = targetMajor.difficulty;
                }
            }
        }

        #endregion
        public Vector2 GetAbilityRange(BasePropertyType basePropertyType)
        {
            switch (basePropertyType)
            {
                case BasePropertyType.Perceptivity:
                    return PerceptivityAbilityRange;
                case BasePropertyType.Intelligence:
                    return IntelligenceAbilityRange;
                case BasePropertyType.Corporeity:
                    return CorporeityAbilityRange;
                case BasePropertyType.Memory:
                    return MemoryAbilityRange;
                default:
                    return Vector2.zero;
            }
        }

        /// <summary>
        /// Rebuilt by PostInit from config, group and family tags.
        /// </summary>
        public readonly List<StudentRandomTag> allRandomTags = new();

        /// <summary>
        /// Batches released this week; GenerateStudents stops once it reaches the global batch
        /// count.
        /// </summary>
        [JsonProperty]
        private int currentBatchProgressIndex;

        /// <summary>
        /// Time accumulated toward the next batch, scaled by satisfaction speed.
        /// </summary>
        [JsonProperty]
        private float currentTime;

        /// <summary>
        /// FormerlySerializedAs keeps Unity data saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("investItems"), SerializeReference]
        public StudentSourceInvestItem[] AddedinvestItems;

        /// <summary>
        /// A value of 0 or less makes InitLevel roll a new base fee.
        /// </summary>
        [JsonProperty]
        private int baseDailyFee;

        /// <summary>
        /// -1 means no relation reward has been reached yet.
        /// </summary>
        [JsonProperty]
        private int relationRewardLevel = -1;

        /// <summary>
        /// Stake gained by the player this week; the weekly reset in OnDayStart clears it.
        /// </summary>
        [JsonProperty]
        public float playerWeeklyDeltaStake;

        [JsonProperty]
        public int familyDetailIndex;
        [JsonProperty]
        public bool useoverwrideFamilyDetail;
        [JsonProperty]
        public FamilyCircumstancesType overwrideFamilyCircumstancesType;
        /// <summary>
        /// Only the indices are saved; groupTags is rebuilt from them in RandomInit and Load.
        /// </summary>
        [JsonProperty]
        public int[] groupTagIndexs;

        public GroupedStudentRandomTag[] groupTags;
        /// <summary>
        /// Not saved; StartRecruting opens it from config when it is null.
        /// </summary>
        private MissionGrph dramaMission;

        #region 数据转移服务

        [Obsolete]
        private CurrencyPacketFloat studentDevelopmentPreference;
        /// <summary>
        /// Reused across calls of GetInvestmentOptions and not saved.
        /// </summary>
        private CurrencyPacket investmentOptionsBuffer;
        #endregion
    }
}
