/*
 * Generates job applicants for school staff over time and manages the list of candidates the
 * player can hire. StaffRecruiter builds up progress at a speed taken from curves keyed on school
 * level and influence ratio. Each time progress reaches 1 it works out a batch size with a
 * smoothed random deviation, has its sub-module add that many candidates, then drops the oldest
 * ones above the hold cap. StaffRecruitSubModuleBase owns the candidate list, the notification box
 * and red points, and turns candidates into character entities when they are hired. StaffMarket
 * lets the player buy a targeted batch tied to its market index. OnStart builds the recruiter from
 * config, which OnLoad assigns, so it relies on OnLoad having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class StaffRecruiter
    {
        private readonly StaffRecruiterConfig config;
        
        /// <summary>
        /// Fraction from 0 up to 1 toward the next automatic batch. Update resets it to 0 when it
        /// reaches 1 and also when it is NaN.
        /// </summary>
        public float progress;
        /// <summary>
        /// Floors the cap curve at the current school level, so a curve value of 7.8 allows 7
        /// waiting candidates.
        /// </summary>
        public int CurMaxHoldCount => Mathf.FloorToInt(config.maxHoldCount.Evaluate(Module<SchoolModule>.Instance.schoolLv));
        public int NextMaxHoldCount
        {
	        get
	        {
		        // At or past the last level of the level table there is no next level, so the
		        // current cap is returned.
		        if (Module<SchoolModule>.Instance.schoolLv >= Zennerix.ResourcesLoader.schoolLoopConfig.lvTable.Count)
			        return CurMaxHoldCount;
		        return Mathf.FloorToInt(config.maxHoldCount.Evaluate(Module<SchoolModule>.Instance.schoolLv + 1));
	        }
        }

        private StaffRecruitSubModuleBase subModule;

        #region 历史历史数据记录

        private float currentSpeed;
        /// <summary>
        /// Holds the most recent random deviations, at most historyLength of them, oldest first.
        /// Their mean is used to offset the next roll.
        /// </summary>
        readonly Queue<float> deviationQueue = new Queue<float>();
        private const int historyLength = 5;

        #endregion

        #region 构造函数

        public StaffRecruiter(StaffRecruiterConfig config, StaffRecruitSubModuleBase subModule)
        {
            this.config = config;
            this.subModule = subModule;
        }

        #endregion

        public void Update(float dt)
        {
            // While resting, progress does not advance.
            if (Module<TimeModule>.Instance.IsRest) return;
            // A NaN progress would never pass the >= 1 test and would stall recruiting for good,
            // so it is reset.
            if (float.IsNaN(progress)) progress = 0;
            currentSpeed = CurrentSpeedRangePerLevel();
            progress += currentSpeed * dt;
            if (progress >= 1)
            {
                // Any overshoot past 1 is thrown away rather than carried over to the next batch.
                progress = 0;
                var expect = config.ExpectationCurve.Evaluate(Module<SchoolModule>.Instance.SmoothLv);
                var deviationRange = config.DeviationCurve.Evaluate(Module<SchoolModule>.Instance.SmoothLv);
                var deviation = UnityEngine.Random.Range(-deviationRange, deviationRange);
                
                // 计算历史均值
                var averageDeviation = 0f;
                // The average comes from earlier rolls only, since the current deviation is queued
                // after this point. With an empty queue it stays 0.
                if (deviationQueue.Any()) averageDeviation = deviationQueue.Average();

                // 更新记录
                deviationQueue.Enqueue(deviation);
                // Keeps only the last five deviations by dropping the oldest.
                if (deviationQueue.Count > historyLength)
                    deviationQueue.Dequeue();
                
                // 修正误差，使得玩家相应的等级能保证至少有一定数量的招生量
                var count = (int)(expect + deviation - averageDeviation);
                if (count < 1) count = 1;
                
                subModule.AddStaff(count);
                // The cap is read after the new candidates have been added, so the batch itself
                // can push the list over the limit and be trimmed.
                int maxHoldCount = Mathf.FloorToInt(config.maxHoldCount.Evaluate(Module<SchoolModule>.Instance.schoolLv));

                // AddStaffCharacter appends, so index 0 is always the oldest candidate. With 8
                // candidates and a cap of 6, two are removed. A zero or negative difference skips
                // the loop.
                var removeCount = subModule.RecruitableStaffList.Count - maxHoldCount;
                for (int i = 0; i < removeCount; i++)
                    subModule.RemoveStaff(subModule.RecruitableStaffList[0], true);
            }
        }

        /// <summary>
        /// The correction factor comes from the influence expectation ratio and is passed with
        /// SmoothLv to EvMinMaxCurveAndLerp, which gives the progress per second used in Update.
        /// </summary>
        private float CurrentSpeedRangePerLevel()
        {
	        var speedCorrectionFactor = config.SpeedCorrectionCurve.Evaluate(Module<InfluenceModule>.Instance.InfluenceExpectRatio);
	        return config.SpeedRangePerLevel.EvMinMaxCurveAndLerp(Module<SchoolModule>.Instance.SmoothLv, speedCorrectionFactor);
        }
    }
    
    /// <summary>
    /// 3.0招生机
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Character/StaffRucruit/MemberRecruiterConfigV2",
		    fileName = "MemberRecruiterConfigV2")]
    public class StaffRecruiterConfig : ScriptableObject
    {
	    public ParticleSystem.MinMaxCurve SpeedRangePerLevel = new ParticleSystem.MinMaxCurve();
	    public AnimationCurve             SpeedCorrectionCurve;

	    /// <summary>
	    /// Samples the cap curve at levels 0 through 12 and keeps only the levels where the floored
	    /// cap rises above every earlier value. Caps 3, 3, 4, 4, 6 give (0,3), (2,4) and (4,6).
	    /// Because maxValue starts at 0, a cap of 0 is never listed.
	    /// </summary>
	    public RecruitMemberLevelCount[] Convert()
	    {
		    var result = new List<RecruitMemberLevelCount>();
		    int maxValue = 0;
		    for (int i = 0; i <= 12; i++)
		    {
			    var count = Mathf.FloorToInt(maxHoldCount.Evaluate(i));
			    if (count > maxValue)
			    {
				    result.Add(new RecruitMemberLevelCount()
				    {
					    Level = i,
					    Count = count
				    });                    
				    maxValue = count;
			    }
		    }
		    return result.ToArray();
	    }

	    public AnimationCurve ExpectationCurve;

	    public AnimationCurve DeviationCurve;

	    public AnimationCurve maxHoldCount;
    }

    [CreateAssetMenu(menuName = "DataTable/GamePlay/StaffRecruitModuleConfig")]
    public class StaffRecruitModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public StaffRecruiterConfig staffRecruiterConfigV2;


        /// <summary>
        /// OnLoad copies these into a dictionary keyed by level. For a repeated level, the later
        /// entry wins.
        /// </summary>
        public StaffLevelConfig[] staffLevelConfigs;

        public StaffRecruitConfig<TeacherRaceConfig> teacherRecruitConfig;
        public StaffRecruitConfig<OtherStaffRaceConfig> otherStaffRecruitConfig;
    }

    [Serializable]
    public abstract class StaffRecruitConfig
    {
        public float salaryFactor = 40;
        public float commissionSalaryFactor = 0.1f;
        /// <summary>
        /// StaffRecruitSubModuleBase&lt;T&gt; indexes this list with schoolLv - 1.
        /// </summary>
        public abstract IReadOnlyList<StaffGenerationLevel> GenerationLevels { get; }
        public StaffMarketConfig[] markets;
    }

    [Serializable]
    public class StaffRecruitConfig<T> : StaffRecruitConfig
        where T : StaffRaceConfig
    {
        public StaffGenerationLevel<T>[] generationLevels;
        /// <summary>
        /// Array covariance lets the derived-level array be exposed as a read-only list of the base
        /// level type.
        /// </summary>
        public override IReadOnlyList<StaffGenerationLevel> GenerationLevels => generationLevels;
    }

    [Serializable]
    public class StaffLevelConfig
    {
        public int level;

        public RandomListItem<Zennerix.CharacterSystem.CommutingType>[] commutingPool;

        public Zennerix.CharacterSystem.CommutingType GetRandomCommutingType()
        {
            // If the pool is null or empty, the method falls back to walking.
            return commutingPool is { Length: > 0 }
                ? commutingPool.GetRandomOne()
                : Zennerix.CharacterSystem.CommutingType.Foot;
        }
    }

    [Serializable]
    public abstract class StaffGenerationLevel
    {
        [Tooltip("超过的无法招募")] public int maxAbility;
        
        public float maxDayInLevel = 10;
    }

    [Serializable]
    public class StaffGenerationLevel<T> : StaffGenerationLevel
        where T : StaffRaceConfig
    {
        public List<RandomListItem<T>> races;
        /// <summary>
        /// AddStaff skips entries whose item is null, and people who are already candidates or
        /// already exist as entities.
        /// </summary>
        public List<RandomListItem<SecificCharacterAsset>> greatPeople = new();
    }

    // 招教模块
    public abstract class StaffRecruitSubModuleBase : CharacterSubModule, IUpdatable
    {
        /// <summary>
        /// Candidates in arrival order, oldest at index 0. StaffRecruiter trims the list from the
        /// front.
        /// </summary>
        public readonly List<RecruitableCharacter> RecruitableStaffList = new List<RecruitableCharacter>();


        private readonly Dictionary<int, StaffLevelConfig> staffLevelConfigs = new Dictionary<int, StaffLevelConfig>();
        public readonly List<CharacterConfig> eliteStaffConfigs = new List<CharacterConfig>();

        public event Action OnStaffListChanged;
        public event Action<IReadOnlyList<Zennerix.CharacterSystem.CharacterEntity>> OnRecruitStaffs;

        public StaffRecruitModuleConfig config { get; private set; }

        /// <summary>
        /// Dirty flag. OnUpdate raises OnStaffListChanged once and clears the flag, so several
        /// changes within one update give one event.
        /// </summary>
        public bool onStaffListChangedTag;
        public StaffMarket[] markets { get; private set; }
        public StaffRecruiter recruiter { get; private set; }
        public abstract string redPointKey { get; }
        protected abstract int recruitPanelTabIndex { get; }
        public abstract StaffRecruitConfig recruitConfig { get; }

        protected override void OnStart()
        {
            base.OnStart();
	        
            // Reads config.staffRecruiterConfigV2, which is only set in OnLoad.
            recruiter = new StaffRecruiter(config.staffRecruiterConfigV2, this);
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<StaffRecruitModuleConfig>();

            // idx is captured by the lambda and goes up by one for each converted market, so each
            // StaffMarket gets its position as index. Candidates are later tagged with that index.
            var idx = 0;
            markets = recruitConfig.markets
                .ConvertArray(m => new StaffMarket(m, idx++, this));
            foreach (var levelConfig in config.staffLevelConfigs)
                staffLevelConfigs[levelConfig.level] = levelConfig;

            // Each monthly change resets every market's weeklyCount to 1, and that count sets the
            // market's price.
            Module<TimeModule>.Instance.OnMonthChanged.AddListener(OnWeekChange);
        }

        protected override void OnUnload()
        {
            RecruitableStaffList.Clear();
            base.OnUnload();
        }

        void OnWeekChange(int month, int arg1)
        {
            foreach (var market in markets)
                market.weeklyCount = 1;
        }

        public bool CanRecruitElite(long id)
        {
            // True only when no character entity with this id exists yet.
            return Module<CharacterModule>.Instance.CharacterEntities.ContainsKey(id) == false;
        }

        public StaffLevelConfig GetLevelConfig(int level)
        {
            return staffLevelConfigs.GetOrAddNew(level);
        }

        public void StartGreatPersonMission(string code)
        {
            // A code matches either the raw i18n value or its localized text.
            var scc = eliteStaffConfigs.FirstOrDefault(c =>
                    c.codeI18n.Value == code || c.codeI18n.GetText() == code);

            if (scc == null) return;

            if (CanRecruitElite(scc.UniqueId) == false)
            {
                UINs.UIManager.Instance.ShowTips(
                    Framework.I18nMgr.GetFormartText("keyX已招募过", "{0}已招募过", scc.CharacterNameI18n.GetText()));
                return;
            }
            

            UI_Main.Instance.PopAllStates();
            // A non-zero mission id opens that mission graph. Without one, the person goes
            // straight onto the candidate list, not into the school.
            if (scc.greatPersonMission != 0)
            {
                Module<MissionNs.MissionModule>.Instance.OpenGraphMission(scc.greatPersonMission);
            }
            else
            {
                var currentCharacter = Character.CreateCharacterFromConfig(scc);
                CharacterGeneratorConfig.GenStaffCustomProperty(currentCharacter);
                AddStaffCharacter(currentCharacter);
            }
        }

        public void NotifyAddStaff(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            if (characterEntity == null) return;
            // Wraps the single entity in a list so listeners get the same shape as a batch
            // recruit.
            OnRecruitStaffs?.Invoke(new List<Zennerix.CharacterSystem.CharacterEntity>{characterEntity});
        }

        /// <summary>
        /// Adds a candidate and announces it. An existing message box only has its counter raised,
        /// while a new box starts at 1 and opens the recruit panel when clicked.
        /// </summary>
        public RecruitableCharacter AddStaffCharacter(Character current)
        {
            var data = new RecruitableCharacter(current);
            RecruitableStaffList.Add(data);     

            if (staffTempBox != null)
            {
                totalStaffCount += 1;
                staffTempBox.InfoMessage.text = Framework.I18nMgr.GetFormartText("人数：求职申请", "新的求职申请已送达（{0}人）。", totalStaffCount);
            }
            else
            {
                totalStaffCount = 1;
                staffTempBox = UINs.CommonMessageBox
                    .NewSoftMessageBoxV2(Framework.I18nMgr.GetText("人才市场"),
                        Framework.I18nMgr.GetFormartText("人数：求职申请", "新的求职申请已送达（{0}人）。", totalStaffCount),
                        AssetNs.SpriteTable.GetSprite("Icon_求职申请"), OpenRecruitPanel);
            }

            // The red point is keyed by redPointKey and the character id. RecruitStaff and
            // RemoveStaff clear it under the same key.
            RedPointNs.RedPointHelper.AddRedPointPrompt(RedPointNs.RedPointManager.Instance, redPointKey, current.Id);

            onStaffListChangedTag = true;
            return data;
        }

        private void OpenRecruitPanel()
        {
            UI_Main.Instance.PopAllStates();
            var tabsPanel = UIPanelsCollecter.GetPanel("招募录取面板");
            UI_Main.Instance.PushState(tabsPanel);
            var tabControl = tabsPanel.GetComponent<FrameworkNs.UINs.TabControl>();
            tabControl.SelectTab(recruitPanelTabIndex);
        }

        public abstract void AddStaff(int count);

        /// <summary>
        /// staffTempBox and totalStaffCount back the shared applicant notice in AddStaffCharacter.
        /// </summary>
        ProjectSchoolNs.UINs.CommonMessageBox staffTempBox;
        int totalStaffCount;

        /// <summary>
        /// 添加指定花名册的教师
        /// </summary>
        public void AddStaff(SecificCharacterAsset specific)
        {
            // When no character can be built from the asset, nothing is added.
            var character = Character.CreateCharacterFromConfig(specific);
            if (character == null)
            {
                return;
            }

            CharacterGeneratorConfig.GenStaffCustomProperty(character);

            AddStaffCharacter(character);
        }

        public void AddStaff(CharacterConfig specific)
        {
            // Same flow as the asset overload. StaffRecruitSubModuleBase<T>.AddStaff uses it for
            // picked great people.
            var character = Character.CreateCharacterFromConfig(specific);
            if (character == null)
            {
                return;
            }

            CharacterGeneratorConfig.GenStaffCustomProperty(character);

            AddStaffCharacter(character);
        }

        public void RecruitAllStaff()
        {
            // The pooled list lives only until the scope is disposed when the method exits, which
            // happens after OnRecruitStaffs has run.
            using var scope = CollectionPool.Scope<List<Zennerix.CharacterSystem.CharacterEntity>>.Get(out var characterEntities);
            foreach (var recruitableCharacter in RecruitableStaffList)
            {
                try
                {
                    // Passing false suppresses the per-candidate event and notification. One
                    // batched OnRecruitStaffs and one event are raised after the loop instead. A
                    // candidate that throws is logged and skipped, and the other candidates are
                    // still hired.
                    var split = RecruitStaff(recruitableCharacter.Character, false);
                    if (split != null) characterEntities.Add(split);
                }
                catch (Exception e)
                {
                    LogNs.Log.CLogger.LogException(e);
                }
            }
            OnRecruitStaffs?.Invoke(characterEntities);

            // The list is cleared only after the loop, because changing it during the foreach
            // would throw. Candidates whose hire failed are dropped too.
            RecruitableStaffList.Clear();
            
            Module<EventDirectorModule>.Instance.OnOtherEventHappen("招募教师");
        }

        public void RecruitStaff(RecruitableCharacter recruitableCharacter)
        {
            if (recruitableCharacter == null) return;
            // Remove returns false when the candidate is already gone, for example trimmed by the
            // recruiter or replaced by a market re-roll. The player is then told the offer
            // expired.
            if (RecruitableStaffList.Remove(recruitableCharacter))
            {
                RecruitStaff(recruitableCharacter.Character);
            }
            else
            {
                UINs.CommonMessageBox.NewBox(Framework.I18nMgr.GetText("错失良机"),
                    Framework.I18nMgr.GetText("这个应聘信息已经过期。"),
                    "attentionIcon");
            }
        }

        /// <summary>
        /// Needs curCharacter.Job to be a Staff, because its Commission is charged. Makes the
        /// character a live entity, charges the fee and marks both staff lists as changed.
        /// </summary>
        public Zennerix.CharacterSystem.CharacterEntity RecruitStaff(Character curCharacter, bool triggerEvent = true)
        {
            var job = curCharacter.Job as Staff;
            var characterEntity = Module<CharacterModule>.Instance.AddCharacterInstance(curCharacter);

            // The commission is passed as a negative amount, so money goes down.
            Module<SchoolModule>.Instance.AddMoney(-job.Commission, MoneyUseType.RecruitStaff, job);
            characterEntity.WakeUp(false);

            Module<CharacterModule>.Instance.commonRecruitSubModule.onStaffChangeTag = true;
            onStaffListChangedTag = true;

            if (triggerEvent)
            {
                Module<EventDirectorModule>.Instance.OnOtherEventHappen("招募教师");
                NotifyAddStaff(characterEntity);
            }
            
            
            RedPointNs.RedPointHelper.ClearAllRedPoint(RedPointNs.RedPointManager.Instance, redPointKey, curCharacter.Id);

            return characterEntity;
        }

        /// <summary>
        /// Does nothing for null or for a candidate not in the list. With notifyChanged false the
        /// red point is still cleared, but no change flags are set.
        /// </summary>
        public void RemoveStaff(RecruitableCharacter recruitableCharacter, bool notifyChanged = true)
        {
            if (recruitableCharacter == null) return;
            if (!RecruitableStaffList.Remove(recruitableCharacter)) return;

            RedPointNs.RedPointHelper.ClearAllRedPoint(RedPointNs.RedPointManager.Instance, redPointKey,
                recruitableCharacter.Character.Id);

            if (notifyChanged)
            {
                Module<CharacterModule>.Instance.commonRecruitSubModule.onStaffChangeTag = true;
                onStaffListChangedTag = true;
            }
        }

        #region 回调
        void IUpdatable.OnUpdate(float dt)
        {
            // The recruiter advances only when time is neither resting nor paused. Pending
            // list-change events are still sent while paused.
            if (Module<TimeModule>.Instance.IsRestOrPause == false)
            {
                recruiter.Update(dt);
            }

            if (onStaffListChangedTag)
            {
                OnStaffListChanged?.Invoke();
                onStaffListChangedTag = false;
            }
        }
        #endregion
    }
    
    public abstract class StaffRecruitSubModuleBase<T> : StaffRecruitSubModuleBase
        where T : StaffRaceConfig
    {
        protected abstract CharacterJobType JobType { get; }

        /// <summary>
        /// schoolLv is 1-based here, so level 1 reads element 0. The as cast gives null if that
        /// element is not a StaffGenerationLevel&lt;T&gt;.
        /// </summary>
        public StaffGenerationLevel<T> currentGenerationLevel =>
            recruitConfig.GenerationLevels[Module<SchoolModule>.Instance.schoolLv - 1] as StaffGenerationLevel<T>;

        public sealed override void AddStaff(int count)
        {
            var fisrtTeacher = false;
            // Special case for other staff on day 0 before hour 12: exactly two candidates are
            // made, the first Music and the second Performance.
            if (this is OtherStaffRecruitSubModule && Module<TimeModule>.Instance.TotalDay == 0 &&
                Module<TimeModule>.Instance.DayHours < 12)
            {
                fisrtTeacher = true;
                count        = 2;
            }

            var generationLevel = currentGenerationLevel;
            var racesWeightSum = generationLevel.races.Sum(item => item.chance);

            using var scope = CollectionPool.Scope<List<RandomListItem<CharacterConfig>>>.Get(out var greatConfigs);
            // Great people count only if they are neither on the candidate list nor already an
            // entity. Each keeps its configured chance.
            greatConfigs.AddRange(generationLevel.greatPeople.Where(t => t.item != null)
                         .Where(item => RecruitableStaffList.All(rc => rc.Character.Id != item.item.Id) &&
                                        CanRecruitElite(item.item.Id))
                         .Select(t => new RandomListItem<CharacterConfig>(t.chance, t.item.CharacterConfig)));
            // Elites of this module's job type are added with a fixed weight of 55.
            greatConfigs.AddRange(Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.Elites
                                                         .Where(t => t.Profession.JobType == JobType)
                                                         .Select(t => new RandomListItem<CharacterConfig>(55, t)));
            var greatConfigSum = greatConfigs.Sum(item => item.chance);
            var pickSpecific = false;
            for (int i = 0; i < count; i++)
            {
                // A roll at or below racesWeightSum produces a generated race. Once a great person
                // has been picked, pickSpecific forces every later slot in this batch to use
                // races, so a batch holds at most one great person. If the roll goes to great
                // people but none are eligible, that slot adds nothing.
                if (pickSpecific || fisrtTeacher || UnityEngine.Random.Range(0, racesWeightSum + greatConfigSum) <= racesWeightSum)
                {
                    List<RandomListItem<T>> list = generationLevel.races;
                    if (fisrtTeacher)
                    {
                        var type = i == 0 ? OtherStaffType.Music : OtherStaffType.Performance;
                        // Keeps only other-staff races whose type matches the slot's required
                        // type.
                        list = generationLevel.races.Where(
                                r => (r.item as OtherStaffRaceConfig) is OtherStaffRaceConfig { type: var t } &&
                                     t == type)
                            .ToList();
                    }

                    var pickRace = list.GetRandomOne();
                    Character character;
                    // The race type decides the generator: teacher races use GenerateTeacherV2,
                    // and everything else is treated as other staff.
                    if (pickRace is TeacherRaceConfig tac)
                    {
                        character = Owner.CharacterGeneratorConfig.GenerateTeacherV2(race: tac);
                    }
                    else
                    {
                        character = Owner.CharacterGeneratorConfig.GenerateOtherStaff(race: pickRace as OtherStaffRaceConfig);
                    }

                    AddStaffCharacter(character);
                }
                else if (greatConfigs.Count > 0)
                {
                    var picket = greatConfigs.GetRandomOne();
                    AddStaff(picket);
                    pickSpecific = true;
                }
            }
        }
    }

    // 教师-可招教员工不止教师
    public class StaffMarket
    {
        /// <summary>
        /// Owns a pool of races and a batch size from config. Its index tags the candidates it
        /// produces, so a new purchase can replace them.
        /// </summary>
        public readonly StaffMarketConfig config;
        public readonly int index;
        readonly StaffRecruitSubModuleBase subModule;

        public bool isTeacher => subModule is TeacherRecruitSubModule;
        public StaffMarket(StaffMarketConfig config, int index, StaffRecruitSubModuleBase subModule)
        {
            this.config = config;
            this.index = index;
            this.subModule = subModule;
        }

        public bool IsUnlocked()
        {
            // A market with no unlocking technology is always open. Otherwise the technology must
            // be researched.
            if (!config.unlockedBy) return true;
            return Module<TechnologyModule>.Instance.CheckIsResearched(config.unlockedBy);
        }

        public void StartRecruit(IList<Zennerix.School.CertificateSystem.CertificateData> certificates,
            ProjectSchoolNs.CourseNs.CategoryType category, OtherStaffType otherStaffType)
        {
            // Each purchase raises the count that GetPrice passes to the price table, until the
            // monthly reset sets it back to 1.
            weeklyCount++;
            // The list is copied first because RemoveStaff changes it. Only this market's earlier
            // candidates are removed.
            foreach (var recruitableCharacter in subModule.RecruitableStaffList.ToArray())
            {
                if (recruitableCharacter.marketIndex == index)
                {
                    subModule.RemoveStaff(recruitableCharacter);
                }
            }

            // Reseeds UnityEngine.Random from the clock. This affects every later call on the
            // shared Unity random state, not just this market.
            UnityEngine.Random.InitState((int)(DateTime.Now.Ticks % int.MaxValue));

            var pool = config.pool;
            if (!isTeacher)
            {
                // Non-teacher markets keep only races of the requested other-staff type.
                pool = config.pool.Where(pair =>
                            (pair.item as OtherStaffRaceConfig) is OtherStaffRaceConfig {type: var t} && t == otherStaffType)
                        .ToArray();
            }
            for (var i = 0; i < config.count; i++)
            {
                var pickRace = pool.GetRandomOne();
                Character currentCharacter;
                if (pickRace is TeacherRaceConfig tac)
                {
                    currentCharacter =
                            Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenerateTeacherV2(
                                categoryType: category, race: tac);
                }
                else
                {
                    currentCharacter = Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenerateOtherStaff(race: pickRace as OtherStaffRaceConfig);
                }

                var currentStaff = currentCharacter.Job as Staff;

                // Null certificates are skipped. After all are unlocked,
                // RemoveInferiorCertificates runs once.
                if (certificates != null)
                {
                    foreach (var certData in certificates)
                    {
                        if (certData)
                            currentStaff.UnlockCertificate(certData.Id, false);
                    }

                    currentStaff.RemoveInferiorCertificates();
                }

                // marketIndex is set after adding, which lets the next StartRecruit on this market
                // find and replace these candidates.
                var data = subModule.AddStaffCharacter(currentCharacter);
                data.marketIndex = index;
            }
        }

        public ProjectSchoolNs.SchoolNs.CurrencyPacket GetPrice()
        {
            return config.price.GetPrice(weeklyCount);
        }

        /// <summary>
        /// Starts at 1, goes up on each StartRecruit and is reset to 1 by the sub-module's monthly
        /// handler.
        /// </summary>
        public int weeklyCount = 1;
    }

    [CreateAssetMenu(fileName = "StudentRecruitModuleConfig", menuName = "DataTable/GamePlay/StudentRecruitModuleConfig")]
    public class StudentRecruitModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig, FrameworkNs.ConfigNs.IBeforeBuildConfig
    {
        public List<StudentRaceConfig> StudentRaceConfigs;
    }
}
