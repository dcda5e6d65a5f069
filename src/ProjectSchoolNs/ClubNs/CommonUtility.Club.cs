/*
 * Runs one club's gameplay state. ClubBase starts and ends lesson training on a registered
 * ClubWidget's courts. It turns team results into strategy proficiency, member ability power and
 * extended-property growth, handles level-ups and match cooldowns, and keeps the per-spot tables
 * of rival schools. Init must run first to set the config; Load then rebuilds spots and the
 * player's rank and holds the first saved widget data until Register attaches a widget whose
 * organization matches it. During a lesson, StartClubLesson starts court training,
 * UpdateActivityReward grants rewards and EndClubLesson stops training. The file also holds an
 * FMOD event player struct and the serializable config and save classes these methods read.
 */
namespace ProjectSchoolNs.ClubNs
{
    using FrameworkNs;
    using FrameworkNs.PoolNs;
    using FrameworkNs.UtilitiesNs;
    using Helpers2;
    using ProjectSchoolNs.AudioNs;
    using ProjectSchoolNs.CharacterNs;
    using ProjectSchoolNs.CharacterNs.PropertyNs;
    using ProjectSchoolNs.OrganizationalNs;
    using ProjectSchoolNs.UINs;
    using ProjectSchoolNs.WorldNs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    #region ClubBase
    /// <summary>
    /// Subclasses supply MiniGameConfig and may override the virtual On* hooks and the match-spot
    /// setup methods. The base class fixes the call order of those hooks around loading, saving,
    /// registering and matches.
    /// </summary>
    public abstract class ClubBase
    {
        public const String clubKey = "club";
        public const String rivalKey = "rival";

        public readonly Property<Int32> RecommendPointModify = new Property<Int32>();
        /// <summary>
        /// Scratch object reused for every member in ApplyTrainAbilityResultV2. It is created
        /// lazily and overwritten on each loop pass, so its values mean nothing outside one
        /// iteration.
        /// </summary>
        private ClubAbilityPlus tempAbility;
        /// <summary>
        /// Fractional increase applied to the module-wide match cooldown in MatchCoolDown. For
        /// example, 0.25 makes a 100 cooldown 125.
        /// </summary>
        public readonly Property<Single> coolDownAddtion = new Property<Single>();
        public Int32 TotalRank;
        public Int32 maxRank;

        #region typeOverride
        /// <summary>
        /// Each concrete club type provides its own mini-game configuration.
        /// </summary>
        public abstract ClubMiniGameConfig MiniGameConfig { get; }
        #endregion typeOverride

        #region gameStart
        /// <summary>
        /// Reads clubWidget without a null check, so it must only be called while a widget is
        /// registered.
        /// </summary>
        public void StartClubLesson()
        {
            AddCharacterActivity();
        }

        public void EndClubLesson()
        {
            ClearCharacaterActivity();
        }

        /// <summary>
        /// All three steps reward only members whose court Game reports them in game. Calling this
        /// when no court game is running changes nothing.
        /// </summary>
        public void UpdateActivityReward()
        {
            ApplyExtendedPropertyResult();
            ApplyTrainAbilityResultV2();
            ApplyTrainStrategyResult();
        }

        /// <summary>
        /// Removes one behaviour, identified by a fixed id, from every member's character entity
        /// before strategy training starts on the courts.
        /// </summary>
        private void AddCharacterActivity()
        {
            foreach (Student i in clubWidget.MemberDict.Keys)
            {
                i.CharacterEntity.RemoveBehaviourById(5225981185460806942L);
            }

            //添加策略修炼
            TrainStrategy();
        }

        /// <summary>
        /// A court whose teams end up with no in-school character is never started. EndClubLesson
        /// still calls EndTrain on every court.
        /// </summary>
        private void TrainStrategy()
        {
            if (clubWidget.Courts.Count <= 0)
                return;

            foreach (IClubTrainCourt court in clubWidget.Courts)
            {
                MiniGameTeamInfo[] CourtActivityInfos = this.CreateMiniGameTeamConfigs(court, clubWidget, out var hasCharacter);
                if (hasCharacter)
                {
                    court.StartTrain(CourtActivityInfos);
                }
            }
        }

        /// <summary>
        /// Builds one MiniGameTeamInfo per team of the court. Each is sized by
        /// court.Config.ClubMemberCount and carries the player school and the court's current
        /// strategy. Entities slot j stays empty when the team slot is empty or its member is not
        /// in school. hasCharacter becomes true if any slot on any team is filled.
        /// </summary>
        MiniGameTeamInfo[] CreateMiniGameTeamConfigs(IClubCourt court, ClubWidget clubWidget, out Boolean hasCharacter)
        {
            Int32 teamCount = court.Teams.Length;
            var teams = new MiniGameTeamInfo[teamCount];
            hasCharacter = false;

            for (Int32 i = 0; i < teamCount; i++)
            {
                ClubTeam team = court.Teams[i];
                team.ValidateMembers();

                MiniGameTeamInfo miniGameTeamInfo = teams[i] = new MiniGameTeamInfo(player, court.Config.ClubMemberCount,
                    court.StrategyCategoryRuntime.GetStrategyRuntime());
                for (Int32 j = 0; j < team.students.Length; j++)
                {
                    ClubMember student = team.students[j]?.clubMember;
                    // Auto-fill takes the first member in MemberDict order whose hasTrainPos is
                    // false. The break limits this to one member per empty slot.
                    if (student == null && clubWidget.AutoFillPoint)
                    {
                        // 自动填补社团训练角色位
                        foreach (var member in clubWidget.MemberDict.Values)
                        {
                            if (!member.hasTrainPos)
                            {
                                team.SetMember(member, j);
                                student = member;
                                break;
                            }
                        }
                    }

                    // A member who is not in school keeps the team slot but is not handed to the
                    // mini game, and does not count toward hasCharacter.
                    if (student != null && student.Student.CharacterEntity.IsInSchool)
                    {
                        miniGameTeamInfo.Entities[j] = student.Student.CharacterEntity;
                        hasCharacter = true;
                    }
                }
            }
            return teams;
        }
        private void ClearCharacaterActivity()
        {
            // 结束活动
            foreach (IClubTrainCourt court in clubWidget.Courts)
            {
                court.EndTrain();
            }
        }

        /// <summary>
        /// For each team, adds score*teamScoreFactor, coach ability*teacherAbilityFactor and
        /// average talent*talentFactor. It multiplies that sum by the court factor, sqrt(member
        /// count), organization efficiency, finalFactor and lessonRewardFactor. Example: 5+2+3=10;
        /// with 4 members (sqrt 2) and all other factors at 1 the result is 20. A second team with
        /// peilianFactor 0.5 would add 10.
        /// </summary>
        private void ApplyTrainStrategyResult()
        {
            var clubModule = Module<ClubModule>.Instance;
            var config = clubModule.config.strategyProficiencyTrainParameters;

            float lessonRewardFactor = clubModule.lessonRewardFactor;
            float teacherFactor =
                (clubWidget.coach?.TeachingAbility.Value ?? 0f) * config.teacherAbilityFactor;
            float currentEfficiency = clubWidget.organization.efficiency;
            foreach (var court in clubWidget.Courts)
            {
                // Courts with no strategy runtime or no running game give no proficiency at all.
                if (court.StrategyCategoryRuntime == null)
                    continue;
                if (court.Game == null)
                    continue;

                for (int index = 0; index < court.Teams.Length; index++)
                {
                    var team = court.Teams[index];
                    team.ValidateMembers();

                    // nMember counts every filled slot, but talent is summed only for members
                    // found in MemberDict who are in game. Absent members therefore pull the
                    // average down: 3 filled slots with in-game talents 6 and 9 give 15/3=5.
                    int nMember = team.students.Count(s => s != null);
                    if (nMember == 0)
                        continue;

                    // The square root makes team size give diminishing returns: 1, 4 and 9 members
                    // give factors 1, 2 and 3.
                    float memberNumBonus = Mathf.Sqrt(nMember);
                    float teamTalent = 0;
                    foreach (var student in team.students)
                    {
                        if (student != null && clubWidget.MemberDict.TryGetValue(student, out var member) && court.Game != null && court.Game.InGame(student.CharacterEntity))
                        {
                            teamTalent += member.talent;
                        }
                    }

                    float averageTelent = teamTalent / nMember;

                    // 分数
                    float scoreAddtion = team.GetScore() * config.teamScoreFactor;
                    float tempFactor = court.Config.StrategyTrainProficiencyFactor;

                    #region 数值计算
                    float talentValue = averageTelent * config.talentFactor;

                    float finalAdd = (scoreAddtion + teacherFactor + talentValue) * tempFactor *
                                     memberNumBonus * currentEfficiency * config.finalFactor;
                    finalAdd *= lessonRewardFactor;
                    // Only the first team gets the full amount; every later team is scaled by
                    // peilianFactor.
                    if (index > 0)
                    {
                        // 陪练加成
                        finalAdd *= config.peilianFactor;
                    }
                    clubModule.AddStrategyProficiency(court.StrategyCategoryRuntime, finalAdd);
                    #endregion 数值计算
                }
            }
        }

        /// <summary>
        /// Returns the same per-team sum as ApplyTrainStrategyResult without granting it. Three
        /// differences apply: the teacher term here is 1 plus ability*factor, lessonRewardFactor is
        /// not applied, and courts without a runtime or game are not skipped. With no game, every
        /// team's talent term is 0 but score and teacher terms still count.
        /// </summary>
        public Single GetTrainProficiency(IClubCourt court)
        {
            var clubModule = Module<ClubModule>.Instance;
            Single currentProficiency = 0;
            var config = clubModule.config.strategyProficiencyTrainParameters;

            float teacherFactor =
                1f + (clubWidget.coach?.TeachingAbility.Value ?? 0f) * config.teacherAbilityFactor;
            float currentEfficiency = clubWidget.organization.efficiency;
            for (int index = 0; index < court.Teams.Length; index++)
            {
                var team = court.Teams[index];
                team.ValidateMembers();

                int nMember = team.students.Count(s => s != null);
                if (nMember == 0)
                    continue;

                float memberNumBonus = Mathf.Sqrt(nMember);
                float teamTalent = 0;
                foreach (var student in team.students)
                {
                    if (student != null && clubWidget.MemberDict.TryGetValue(student, out var member) && court.Game != null && court.Game.InGame(student.CharacterEntity))
                    {
                        teamTalent += member.talent;
                    }
                }

                float averageTelent = teamTalent / nMember;

                // 分数
                float scoreAddtion = team.GetScore() * config.teamScoreFactor;
                float tempFactor = court.Config.StrategyTrainProficiencyFactor;

                #region 数值计算
                float talentValue = averageTelent * config.talentFactor;

                float finalAdd = (scoreAddtion + teacherFactor + talentValue) * tempFactor *
                                 memberNumBonus * currentEfficiency * config.finalFactor;
                if (index > 0)
                {
                    // 陪练加成
                    finalAdd *= config.peilianFactor;
                }
                currentProficiency += finalAdd;
                #endregion 数值计算
            }
            return currentProficiency;
        }

        /// <summary>
        /// For each in-game member on a strategy court, the gain is talent + court
        /// AbilityTrainEffect + coachFactor + (efficiency-1) + optional additions, times
        /// trainpowerRate and lessonRewardFactor. Example: 3+1+0.5+0.2=4.7, times rate 0.5 gives
        /// 2.35, so power goes from 9.8 to 12.15.
        /// </summary>
        private void ApplyTrainAbilityResultV2()
        {
            var clubModule = Module<ClubModule>.Instance;
            Single lessonRewardFactor = Module<ClubModule>.Instance.lessonRewardFactor;

            if (tempAbility == null)
                tempAbility = new ClubAbilityPlus();
            // tempAbility is created before this check, so a club without an organization still
            // allocates it but grants nothing.
            if (clubWidget.organization == null)
            {
                return;
            }

            // Efficiency 1 adds nothing; efficiency 0.8 subtracts 0.2 from each member's power
            // gain.
            Single offset = clubWidget.organization.efficiency - 1f;
            Single classFactor = clubWidget.coachFactor;
            foreach (var item in clubWidget.MemberDict)
            {
                Student student = item.Key;
                ClubMember member = item.Value;

                #region 效果发放
                if (member.HasStrategyPos && member.StrategyCourt.Game != null && member.StrategyCourt.Game.InGame(student.CharacterEntity))
                {
                    tempAbility.power = member.talent;
                    tempAbility.power += member.StrategyCourt.Config.AbilityTrainEffect;
                    tempAbility.power += classFactor;
                    tempAbility.power += offset;
                    if (clubWidget.TrainEffectAddition != null)
                    {
                        tempAbility.power += clubWidget.TrainEffectAddition.Value;
                    }
                    if (clubWidget.TeacherSlotEffectAddition != null)
                    {
                        tempAbility.power += clubWidget.TeacherSlotEffectAddition.Value;
                    }

                    tempAbility.power *= Module<ClubModule>.Instance.config.trainpowerRate;

                    Single rate = tempAbility.power;

                    Single previousAbility = member.ability.power;

                    var increment = rate * lessonRewardFactor;
                    member.ability.power += increment;

                    // Counts whole-number boundaries crossed: 9.8 to 12.15 gives 12-9=3 icons. A
                    // gain that stays within the same integer shows no icon.
                    Int32 counter = Mathf.FloorToInt(member.ability.power) - Mathf.FloorToInt(previousAbility);
                    if (counter > 0)
                    {
                        var config = clubModule.config.powerSceneIconParameters;

                        SceneIconElementGroup.CreateIconCount(config.iconName, counter, student.CharacterEntity,
                            (AudioManager.Instance.AudioConfig.SecondPropertyGetAudioEffect),
                            (_) => ColorPlatteUtil.GlobalTable.CourseColor_comprehensive);
                    }
                }
                #endregion 效果发放
            }
        }
        /// <summary>
        /// For each in-game member on a strategy court, every TelentUsage entry that implements
        /// IGrowExtendedPropertyDefinition adds its GrowValue to that extended property of the
        /// character. Other usage kinds are ignored here.
        /// </summary>
        private void ApplyExtendedPropertyResult()
        {
            if (clubWidget.organization == null)
            {
                return;
            }
            var config = Module<ClubModule>.Instance;

            foreach (var item in clubWidget.MemberDict)
            {
                Student student = item.Key;
                ClubMember member = item.Value;

                #region 效果发放
                if (member.HasStrategyPos && member.StrategyCourt.Game != null && member.StrategyCourt.Game.InGame(student.CharacterEntity))
                {
                    foreach (var element in this.clubConfig.TelentUsage)
                    {
                        if (element is IGrowExtendedPropertyDefinition elementValue1)
                        {
                            var currentValue = student.CharacterEntity.CharacterInfo.ExtendedProperty[elementValue1.Id];
                            var newValue = currentValue + elementValue1.GrowValue;

                            student.CharacterEntity.CharacterInfo.ExtendedProperty[elementValue1.Id] = newValue;
                        }
                    }
                }
                #endregion 效果发放
            }
        }

        /// <summary>
        /// Reports 0 while no widget is registered.
        /// </summary>
        public Int32 totalPower { get { return this.clubWidget == null ? 0 : this.clubWidget.totalPower; } }

        #endregion gameStart

        #region 升级管理
        /// <summary>
        /// True only between Register and Unregister of a widget that has an organization.
        /// </summary>
        public bool IsBuild => this.clubWidget != null;

        public Int32 Level { get; private set; } = 0;

        /// <summary>
        /// Level is zero-based and indexes clubConfig.levels through GetValueSafe.
        /// </summary>
        public ClubLevelConfig currentLevelConfig
        {
            get
            {
                return clubConfig.levels.GetValueSafe(this.Level);
            }
        }

        /// <summary>
        /// Shows Level+1 to Level+2 as the player-facing levels, so Level 0 displays 1 to 2. The
        /// rewards of the current level config are invoked before Level increments, so both the box
        /// and the rewards use the pre-increment config. OnClubLevelUp runs only when the box
        /// closes.
        /// </summary>
        public void LevelUp()
        {
            var title = Framework.I18nMgr.GetText("社团升级");
            var content = Framework.I18nMgr.GetText("社团升级Formart", "等级{0} → 等级{1}");
            var currentLev = Level + 1;
            (CommonMessageBox.NewBox(this.clubWidget.organization.GetName(), string.Format(content, currentLev, currentLev + 1),
                this.clubWidget.organization.GetIcon(false), null, true, onCloseCall: () => Module<ClubModule>.Instance.OnClubLevelUp(this), templateKey: "ClubLevelUpMessageBox"
                ) as ClubLevelUpMessageBox).SetClubData(title, this.currentLevelConfig.rewards);

            // 高亮社团房间
            Zennerix.ObjectTable.GetGameObjectDataInstanceComponment<RoomShineLine>("RoomShineLine_Open").SetData(clubWidget.organization.MapFacility.Room);
            // A null reward list or null reward entries are skipped.
            if (currentLevelConfig.rewards != null)
            {
                foreach (var element in currentLevelConfig.rewards)
                {
                    element?.Invoke();
                }
            }
            Level += 1;
        }
        #endregion 升级管理

        #region Inherit
        /// <summary>
        /// 社团id
        /// </summary>
        public long Id => clubConfig.id;
        public ClubConfig ClubConfig => clubConfig;
        /// <summary>
        /// Set only by Init; most members read it without a null check, so Init must come first.
        /// </summary>
        protected ClubConfig clubConfig;

        public ClubType ClubType => clubConfig.ClubType;

        public ClubWidget ClubWidget => clubWidget;
        /// <summary>
        /// Saved widget data kept from Load until Register applies it to a widget of the same
        /// organization.
        /// </summary>
        protected ClubWidgetPO clubWidgetPO;

        /// <summary>
        /// Null while no widget is registered.
        /// </summary>
        protected ClubWidget clubWidget;
        #endregion Inherit

        #region 比赛相关
        /// <summary>
        /// 玩家院校
        /// </summary>
        public ClubMatchSchool player { get; private set; }

        /// <summary>
        /// Set by StartMatch and restored by Load from a saved rank other than -1. Save writes the
        /// real player rank only when this is true.
        /// </summary>
        public bool HavePlayedMatch { get; set; } = false;

        /// <summary>
        /// 当前社团的赛事冷却时间
        /// </summary>
        public float MatchCoolDown
        {
            get
            {
                // Scales the module cooldown by (1+addition); with cooldown 100 and addition 0.25
                // the result is 125.
                if (coolDownAddtion != null)
                {
                    return Module<ClubModule>.Instance.MatchCoolDown * (1f + coolDownAddtion.Value);
                }
                else
                {
                    return Module<ClubModule>.Instance.MatchCoolDown;
                }
            }
        }

        /// <summary>
        /// 当前剩余冷却时间
        /// </summary>
        public float MatchCoolDownTime
        {
            get
            {
                // Elapsed time since the last match, subtracted from the cooldown and clamped at
                // 0. With cooldown 100 and 30 elapsed, 70 remains.
                var time = Module<TimeNs.TimeModule>.Instance.totalTime - LastMatchTime;
                return Mathf.Max(MatchCoolDown - time, 0);
            }
        }

        /// <summary>
        /// 冷却时间的进度(0-1)
        /// </summary>
        public float MatchCoolDownProgress
        {
            get
            {
                // Elapsed time is capped at the cooldown, so progress runs from 0 to 1. Thirty of
                // 100 gives 0.3, and any longer wait gives 1.
                return Mathf.Min(Module<TimeNs.TimeModule>.Instance.totalTime - LastMatchTime, MatchCoolDown) / MatchCoolDown;
            }
        }

        /// <summary>
        /// 当前社团是否能够比赛
        /// </summary>
        public bool CanMatch => Module<TimeNs.TimeModule>.Instance.totalTime - LastMatchTime > MatchCoolDown;

        /// <summary>
        /// 社团的最近一次比赛时间
        /// </summary>
        public Single LastMatchTime;

        /// <summary>
        /// One MatchSpot per configured match spot, in config order. The index is also the
        /// MatchSpotEnum value used to match rank configs, and the player school is added to one of
        /// them.
        /// </summary>
        public MatchSpot[] Spots;

        /// <summary>
        /// 对应的策略类型
        /// </summary>
        public IClubStrategyCategoryRuntime[] StrategyCategoryRuntimes { get; set; }

        IClubStrategyCategoryRuntime defaultStrategyCategoryRuntime;
        /// <summary>
        /// Uses the first runtime unless the config's default category id matches one in the list.
        /// A found result is cached and never recomputed. With an empty list the result is null and
        /// is recomputed on every call.
        /// </summary>
        public IClubStrategyCategoryRuntime DefaultStrategyCategoryRuntime
        {
            get
            {
                if (defaultStrategyCategoryRuntime != null) return defaultStrategyCategoryRuntime;
                defaultStrategyCategoryRuntime = StrategyCategoryRuntimes.Length > 0 ? StrategyCategoryRuntimes[0] : null;
                if (clubConfig.defaultStrategyCategory == null) return defaultStrategyCategoryRuntime;
                var runtime = StrategyCategoryRuntimes
                    .Find(t => t.Id == this.clubConfig.defaultStrategyCategory.Id);
                if (runtime != null)
                {
                    defaultStrategyCategoryRuntime = runtime;
                }
                return defaultStrategyCategoryRuntime;
            }
        }
        #endregion 比赛相关


        #region 生命周期控制
        /// <summary>
        /// Must run before Load, because loading reads clubConfig for the fake and friendly school
        /// ranks.
        /// </summary>
        public void Init(ClubConfig clubConfig)
        {
            this.clubConfig = clubConfig;

            OnInit();
        }

        /// <summary>
        /// Re-sorts every spot's schools; this needs Spots to be built first.
        /// </summary>
        public void Sort()
        {
            foreach (MatchSpot spot in Spots)
            {
                spot.Sort();
            }
        }
        /// <summary>
        /// A null save means a new club. LastMatchTime is set to -MatchCoolDown so CanMatch turns
        /// true as soon as total time passes 0, and rank -1 marks the player as never having
        /// played. Spots are built before InitMatchRank because it adds the player to one, and
        /// sorting follows so the player is ordered among rivals.
        /// </summary>
        public void Load(ClubDataPO clubDataPO)
        {
            if (clubDataPO == null)
            {
                LastMatchTime = -MatchCoolDown;
            }

            MatchRank playerRank = clubDataPO == null
                ? new MatchRank(level: 0, rank: -1)
                : clubDataPO.PlayerMatchRank;

            HavePlayedMatch = playerRank.Rank != -1;
            #region SaveData
            if (clubDataPO != null)
            {
                LastMatchTime = clubDataPO.LastMatchTime;
                Level = clubDataPO.Level;
            }

            // Default spots are regenerated when the save has none or their count differs from the
            // configured spot count.
            if (clubDataPO?.Spots == null || NeedCreateDefaultMatchSpots(clubDataPO))
            {
                CreateDefaultMatchSpots();
            }
            else
            {
                CreateMatchSpots(clubDataPO.Spots);
            }
            #endregion SaveData

            // 初始化赛区记录
            InitMatchRank(playerRank);
            Sort();

            clubWidgetPO = null;

            // Only the first saved widget is kept; any others are ignored.
            if (clubDataPO != null)
            {
                var clubWidgetPOs = clubDataPO.ClubWidgets;
                if (clubWidgetPOs != null && clubWidgetPOs.Length > 0)
                {
                    clubWidgetPO = clubWidgetPOs[0];
                }
            }

            OnLoad(clubDataPO);
        }

        /// <summary>
        /// The base class rebuilds whenever the saved spot count differs from the configured count.
        /// CreateMatchSpots pairs saved and config spots by index, which relies on this check.
        /// </summary>
        protected virtual Boolean NeedCreateDefaultMatchSpots(ClubDataPO clubDataPO)
        {
            if (clubDataPO.Spots.Length != (Module<ClubModule>.Instance.config.matchSpots.Length))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The player school has no strategy runtime, score 0 and id 0. Level 0 or below uses spot
        /// 0. Rank -1 puts the player last: with 10 rivals, adding the player makes 11 schools and
        /// rank 10.
        /// </summary>
        private void InitMatchRank(MatchRank matchRank)
        {
            player = new ClubMatchSchool(null, 0, 0L);

            Int32 spotLevel = matchRank.Level <= 0 ? 0 : matchRank.Level;

            Spots[spotLevel].AddSchool(player);

            Int32 rank = matchRank.Rank == -1 ? Spots[spotLevel].schools.Count - 1 : matchRank.Rank;

            player.rank = rank;
        }

        /// <summary>
        /// Each spot is stored in Spots before InitDefaultMatchSchools runs, because that method
        /// finds the spot's index by looking it up in Spots.
        /// </summary>
        private void CreateDefaultMatchSpots()
        {
            var matchSpots = Module<ClubModule>.Instance.config.matchSpots;
            Spots = new MatchSpot[matchSpots.Length];
            for (Int32 i = 0; i < matchSpots.Length; i++)
            {
                MatchSpotConfig spotConfig = matchSpots[i];
                var matchSpot = Spots[i] = new MatchSpot(this, spotConfig, i);

                // 创建历史赛区数据
                InitDefaultMatchSchools(matchSpot);
            }
        }

        /// <summary>
        /// Saved spot i is paired with config spot i.
        /// </summary>
        private void CreateMatchSpots(MatchSpotPO[] spots)
        {
            var matchSpots = Module<ClubModule>.Instance.config.matchSpots;
            Spots = new MatchSpot[spots.Length];
            for (Int32 i = 0; i < spots.Length; i++)
            {
                MatchSpotPO spotPO = spots[i];
                MatchSpotConfig spotConfig = matchSpots[i];

                // 创建对手院校信息的赛区数据
                var matchSpot = Spots[i] = new MatchSpot(this, spotConfig, i);

                InitMatchSpotSchools(spotPO, matchSpot);
            }
        }

        // 初始化默认历史赛区数据
        protected virtual void InitDefaultMatchSchools(MatchSpot spot)
        {
            // Fake rival schools are taken from configs whose spot equals this spot's index. One
            // school is drawn per score range until the ids run out. Friendly
            // schools then overwrite the ids at their one-based rank, which needs sorting first.
            spot.schools.Clear();
            // Identity lookup of the spot in Spots gives its index, which is compared against each
            // rank config's spot.
            var spotEnum = (MatchSpotEnum)Array.IndexOf(Spots, spot);

            // The pooled id list is returned when the using scope ends, including on the early
            // return below.
            using (CollectionPool.GetCollectionScope<List<long>>(out var tempIdCache))
            {
                if (clubConfig.fakeSchoolRanks != null && clubConfig.fakeSchoolRanks.Length > 0)
                {
                    var fakeSchoolRanks = clubConfig.fakeSchoolRanks;
                    foreach (var element in fakeSchoolRanks)
                    {
                        if (element.spot == spotEnum)
                        {
                            tempIdCache.Add(element.schoolID);
                        }
                    }

                    foreach (var scoreRange in spot.SpotConfig.scoreRanges)
                    {
                        // With fewer ids than score ranges, later ranges get no school; ids left
                        // over after the last range are not used.
                        if (tempIdCache.Count <= 0) break;

                        var strategyRuntime = StrategyCategoryRuntimes.Random();
                        var schoolId = tempIdCache.RandomRemoveItem();

                        // The score is drawn from the range with its upper end included.
                        var rankScore = CydaLin.Kit.RandomVector2IntEndInclusive(scoreRange);
                        var school = new ClubMatchSchool(strategyRuntime, rankScore, schoolId);
                        spot.AddSchool(school);
                    }
                }

                spot.Sort();

                // Without friendly ranks the spot stays as generated; it has already been sorted.
                if (this.clubConfig.friendlySchoolRanks == null) return;

                foreach (var element in this.clubConfig.friendlySchoolRanks)
                {
                    // 覆盖临时数据
                    if (element.spot == spotEnum && spot.schools.TryGetValue(element.rank - 1, out var value2))
                    {
                        // 将院校指定为好友院校
                        value2.schoolID = element.schoolID;
                    }
                }
            }

        }

        // 初始化游戏过程中的历史赛区数据
        protected virtual void InitMatchSpotSchools(MatchSpotPO matchSpotPO, MatchSpot spot)
        {
            // Rebuilds rival schools from the save. Entries with id 0 are skipped. An unknown
            // strategy id falls back to a random runtime of this club, and a school whose runtime
            // is still null is dropped.
            foreach (var schoolInfo in matchSpotPO.Schools)
            {
                if (schoolInfo.SchoolID == 0) continue;

                if (!Module<ClubModule>.Instance.TryGetStrategyCategoryRuntime(schoolInfo.StrategyCategoryID,
                    out var runtime))
                {
                    runtime = StrategyCategoryRuntimes.Random();
                }
                if (runtime != null)
                {
                    var school = new ClubMatchSchool(runtime, schoolInfo.Score, schoolInfo.SchoolID);
                    spot.AddSchool(school);
                }
            }
        }

        /// <summary>
        /// Writes level, at most one widget, every spot's rival schools and the last match time.
        /// The player school is excluded, and a missing strategy runtime is saved as id 0. OnSave
        /// runs last, so subclasses can add to or replace the base fields.
        /// </summary>
        public ClubDataPO Save()
        {
            ClubDataPO clubDataPO = new ClubDataPO();

            clubDataPO.Id = clubConfig.id;
            clubDataPO.Level = Level;

            // 保存社团组件数据
            if (clubWidget != null)
            {
                clubDataPO.ClubWidgets = new ClubWidgetPO[]
                {
                    this.clubWidget.SavePO()
                };
            }

            // 历史赛区数据
            clubDataPO.Spots = new MatchSpotPO[Spots.Length];
            clubDataPO.LastMatchTime = LastMatchTime;

            for (Int32 i = 0; i < Spots.Length; i++)
            {
                MatchSpot spot = Spots[i];

                MatchSpotPO spotPO = clubDataPO.Spots[i] = new MatchSpotPO();

                spotPO.Schools.ExpansionCapacity(spot.schools.Count);
                foreach (ClubMatchSchool clubMatchSchool in spot.schools)
                {
                    // 排除玩家院校
                    if (!clubMatchSchool.isPlayer)
                    {
                        spotPO.Schools.Add(new ClubMatchSchoolPO() { Score = clubMatchSchool.score, SchoolID = clubMatchSchool.schoolID, StrategyCategoryID = clubMatchSchool.StrategyCategoryRuntime?.Id ?? 0 });
                    }
                }
            }

            // 玩家赛区数据
            clubDataPO.PlayerMatchRank = HavePlayedMatch == false ? new MatchRank(0, -1) : new MatchRank(player.spotLevel, player.rank);

            OnSave(clubDataPO);

            return clubDataPO;
        }

        /// <summary>
        /// A widget without an organization is ignored and does not become the registered widget.
        /// The saved data is applied only when organization ids match; otherwise the widget loads
        /// defaults from null. clubWidgetPO is not cleared, so registering the same organization
        /// again reloads it.
        /// </summary>
        public void Register(ClubWidget clubWidget)
        {
            if (clubWidget.organization == null)
            {
                return;
            }

            this.clubWidget = clubWidget;

            if (clubWidgetPO != null && clubWidget.organization.Id == clubWidgetPO.OrganizationId)
            {
                clubWidget.LoadPO(clubWidgetPO);
            }
            else
            {
                clubWidget.LoadPO(null);
            }

            OnRegister();
        }

        /// <summary>
        /// Only the currently registered instance is detached. OnUnregister runs while clubWidget
        /// is still set.
        /// </summary>
        public void Unregister(ClubWidget clubWidget)
        {
            if (this.clubWidget != clubWidget)
            {
                return;
            }

            OnUnregister();

            this.clubWidget = null;
        }

        public void Setup(ClubWidget clubWidget)
        {
            OnSetup();
        }

        public void Shutdown(ClubWidget clubWidget)
        {
            OnShutdown();
        }

        /// <summary>
        /// HavePlayedMatch is set before the hook runs, so a later Save records the player's real
        /// rank.
        /// </summary>
        public void StartMatch(MatchSpot spot, bool showGame, ClubMatchSchool rival)
        {
            HavePlayedMatch = true;
            OnStartMatch(spot, showGame, rival);
        }

        /// <summary>
        /// The default match takes the rival through the IClubMatch interface before Start is
        /// called.
        /// </summary>
        protected virtual void OnStartMatch(MatchSpot spot, bool showGame, ClubMatchSchool rival)
        {
            DefaultClubMatch clubMatch = new DefaultClubMatch(this, spot, showGame);
            ((IClubMatch)clubMatch).Rival = rival;
            ((IClubMatch)clubMatch).Start();
        }

        /// <summary>
        /// Empty hooks for subclasses; the base class calls them at the points named by their
        /// public counterparts.
        /// </summary>
        protected virtual void OnInit()
        {

        }

        protected virtual void OnSetup()
        {

        }

        protected virtual void OnShutdown()
        {
        }


        protected virtual void OnRegister()
        {

        }

        protected virtual void OnUnregister()
        {
        }

        protected virtual void OnLoad(ClubDataPO clubDataPo)
        {
        }

        protected virtual void OnSave(ClubDataPO clubDataPo)
        {
        }

        /// <summary>
        /// Both furniture calls do nothing while no widget is registered.
        /// </summary>
        public void SaveFurniturPO()
        {
            clubWidget?.SaveFurniturPO();
        }

        public void ApplyFurniturePO()
        {
            clubWidget?.ApplyFurniturePO();
        }

        public virtual void InitJobSlot()
        {
        }
        #endregion 生命周期控制
    }
    #endregion ClubBase

    #region ClubAudioEvent

    /// <summary>
    /// Being a struct, each copy holds its own event handle. Play and Dispose must be called on the
    /// same variable, as in a using block, or the started instance is never stopped.
    /// </summary>
    public struct ClubAudioEventPlayer : IDisposable
    {
        /// <summary>
        /// Set on the Studio system, so this is a global FMOD parameter affecting all events: 1 for
        /// a match, 0 otherwise.
        /// </summary>
        const string matchParamterName = "Bisai-Xunlian";
        public ClubAudioEventPlayer(String eventPath, bool isMatch)
        {
            this.eventPath = eventPath;
            this.isMatch = isMatch;
            this.parameterName = null;
            this.parameterValue = 0;
            this.eventInstance = default;
        }

        public ClubAudioEventPlayer(ClubAudioEvent clubAudioEvent, bool isMatch)
        {
            this.eventPath = clubAudioEvent.EventPath;
            this.isMatch = isMatch;
            this.parameterName = clubAudioEvent.ParameterName;
            this.parameterValue = clubAudioEvent.ParameterValue;
            this.eventInstance = default;
        }

        private String eventPath;
        private String parameterName;
        private float parameterValue;

        private bool isMatch;

        private FMOD.Studio.EventInstance eventInstance;


        /// <summary>
        /// Keeps the started instance so Dispose can stop it with fade-out and release it. An empty
        /// path plays nothing and leaves the handle unset.
        /// </summary>
        public void Play(Vector3 pos)
        {
            if (string.IsNullOrEmpty(eventPath))
            {
                return;
            }

            this.eventInstance = AudioManager.Instance.CreateInstance(eventPath, pos);

            var system = FMODUnity.RuntimeManager.StudioSystem;
            system.setParameterByName(matchParamterName, isMatch ? 1 : 0);

            if (!string.IsNullOrEmpty(parameterName))
            {
                eventInstance.setParameterByName(parameterName, parameterValue);
            }

            eventInstance.start();
        }

        /// <summary>
        /// Releases right after starting, which in FMOD lets the event finish and then free itself.
        /// The handle is cleared, so a later Dispose does nothing.
        /// </summary>
        public void PlayOneShot(Vector3 pos)
        {
            if (string.IsNullOrEmpty(eventPath))
            {
                return;
            }

            this.eventInstance = AudioManager.Instance.CreateInstance(eventPath, pos);

            var system = FMODUnity.RuntimeManager.StudioSystem;
            system.setParameterByName(matchParamterName, isMatch ? 1 : 0);

            if (!string.IsNullOrEmpty(parameterName))
            {
                eventInstance.setParameterByName(parameterName, parameterValue);
            }

            eventInstance.start();

            eventInstance.release();
            this.eventInstance = default;
        }

        /// <summary>
        /// The hasHandle check and the reset to default make repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            if (eventInstance.hasHandle())
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                eventInstance.release();
                this.eventInstance = default;
            }
        }
    }
    #endregion ClubAudioEvent

    [CreateAssetMenu(menuName = "DataTable/Misc/ClubConfig")]
    public class ClubConfig : ScriptableObject
    {
        [UniqueId]
        public Int64 id;

        [OrganizationSelector]
        public List<Int64> OrgTemplateIDs = new List<Int64>();
        /// <summary>
        /// Only the first template id is used; an empty list gives 0.
        /// </summary>
        public Int64 OrgTemplateId { get { return this.OrgTemplateIDs.Count <= 0 ? 0 : this.OrgTemplateIDs[0]; } }

        public ClubType ClubType;
        public Single matchDuration = 60;

        public Int32 defaultJobIndex;
        [SerializeField]
        public I18nText shortNameI18n;

        public String GetShortName()
        {
            return shortNameI18n.GetText();
        }

        public String GetMatchName()
        {
            return Framework.I18nMgr.GetFormartText("key社团比赛", "{0}比赛", shortNameI18n.GetText());
        }
        public String GetTalentName()
        {
            return Framework.I18nMgr.GetFormartText("key社团天赋", "{0}天赋", shortNameI18n.GetText());
        }

        [SerializeField]
        public Sprite TrainIcon;

        [SerializeField]
        public Sprite StrategyPreviewBG;
        public ClubStrategyCategory defaultStrategyCategory;

        // 训练加成相关
        public Zennerix.CharacterSystem.BasePropertyType basePropertyType;

        [SerializeReference]
        public ClubPropertyUsage[] TelentUsage = null;

        public List<InteractiveSlotSelectorV2> TrainInteractiveSlotTypeList = new List<InteractiveSlotSelectorV2>();

        [FurnitureSelector]
        public List<Int64> CourtFurnitureIds = new List<Int64>();

        /// <summary>
        /// Sums every talent usage for the character, then adds the student's talent and ability
        /// additions when present. A non-student character gets only the usage sum. Example: usages
        /// 2 and 3 plus additions 1 and 0.5 give 6.5.
        /// </summary>
        public Single CalculateTalent(Character character)
        {
            var job = (character.Job as Student);
            Single talent = 0;
            foreach (var item in this.TelentUsage)
            {
                talent += item.GetFinalValue(character);
            }

            if (job != null && job.clubTalentAddtion != null)
            {
                talent += job.clubTalentAddtion.Value;
            }

            if (job != null && job.clubAbilityAddtion != null)
            {
                talent += job.clubAbilityAddtion.Value;
            }
            return talent;
        }

        public MemberJobDefinition[] jobDefinitions;
        public ClubStrategyCategory[] strategyCategories;
        public ClubLevelConfig[] levels;
        public ClubRecommendSchool[] recommendSchools;

        public GameObject matchCutscene;
        public ClubFriendlySchoolRankConfig[] friendlySchoolRanks;
        public ClubFakeSchoolRankConfig[] fakeSchoolRanks;
        public ProjectSchoolNs.CameraNs.CameraControlSimpleOptions CameraOptions;
        public ProjectSchoolNs.CourseNs.CategoryType FreeTrainSecondPropertyType;
        public Single[] freeTrainvalue;
        public Single[] freeTrainMaxValuePerDay;

        public bool Unlock;

        [MultilineAttribute]
        public I18nText petitionText;

        public List<StarCharacterSubModuleConfig.GameitemReward> createClubReward;
    }

    [Serializable]
    [I18nText]
    public class MemberJobDefinition
    {
        public I18nText nameI18n;

        [Multiline(3)]
        public I18nText descriptionI18n;

        [SerializeReference]
        public PowerAddtionCondition[] PAC;

        public Color color;
    }

    [Serializable]
    public class ClubAbility
    {
        public Single power;

        /// <summary>
        /// Moves an old save's per-entry values into the single power total, then nulls the array
        /// so a second call adds nothing. For example, [1,2,3] adds 6. An empty array is left in
        /// place.
        /// </summary>
        public void UpgradeData()
        {
            var values = this.values;
            if(values != null && values.Length > 0)
            {
                foreach(var item in values)
                {
                    power += item;
                }
                this.values = null;
            }
        }

        /// <summary>
        /// Kept only so older saves still deserialize into it before UpgradeData folds them into
        /// power.
        /// </summary>
        [Obsolete("已废弃，仅用于存档升级")]
        [SerializeField, HideInInspector]
        private float[] values = System.Array.Empty<float>();
    }

    [Serializable]
    public class ClubAbilityPlus : ClubAbility
    {
        /// <summary>
        /// Subclass type of the scratch object used in ApplyTrainAbilityResultV2.
        /// </summary>
        public Single recommendPoint;
    }

    [Serializable]
    public class ClubLevelConfig
    {
        /// <summary>
        /// Each entry is invoked once by LevelUp when the club leaves this level.
        /// </summary>
        [SerializeReference]
        public List<GameEvent> rewards;
    }

    [Serializable]
    [I18nText]
    public class ClubRecommendSchool
    {
        public I18nText nameI18n;
        public Int32 pointNeeded;
        public ProjectSchoolNs.SchoolNs.CurrencyPacket reward;
        public Sprite icon;
        public Sprite smallIcon;

        public String GetName()
        {
            return nameI18n.GetText();
        }
    }

    [Serializable]
    public class FurnitureTrainingPO
    {
        public Int64 FurnitureID;
        public Int32 SlotIndex;
        public Int64 CharacterId;
    }

    [Serializable]
    public abstract class ClubSchoolRankConfig
    {
        public MatchSpotEnum spot;
    }
}
