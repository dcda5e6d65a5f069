/*
 * Keeps the school's running state: currencies, the level derived from the school score, unlocked
 * furniture, wall, ground, structure and building styles, purple star totals, badge, name and
 * school songs, and moves that state to and from the archive. Money enters through AddMoney or the
 * currency methods. These update the packet, raise the change events and pin values again when
 * infinity money is on. Score changes call RefreshLvData, which on a level change grants base
 * funds and applies each level's unlocks through the same Unlock methods used at startup and on
 * archive load. Unlock methods set dirty flags that OnLateUpdate turns into at most one change
 * event per frame, and the purple star recount is also throttled there. Archive loading relies on
 * SchoolLoopConfig and the default unlocks that OnLoad has already set up.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.Map;
using Zennerix.Map.Object;
using ProjectSchoolNs.WorldNs.WallNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.SchoolScoreNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.MusicEditorNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using FMODUnity;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using FMOD.Studio;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.AudioNs;
using static ProjectSchoolNs.CommonButton;
using ProjectSchoolNs.DLCNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.DataNs;
using ProjectSchoolNs;

namespace ProjectSchoolNs.SchoolNs
{
    [FrameworkNs.After(typeof(SchoolScoreModule))]
    public sealed class SchoolModule : FrameworkNs.Module<SchoolModule>, FrameworkNs.ArchiveNs.IArchiveableModule, ILateUpdatable, FrameworkNs.ArchiveNs.IArchiveAfterLoadProcessModule
    {

        /// <summary>
        /// Reads gold straight from currencyPacket, so it always shows the balance that AddMoney
        /// and the currency methods last wrote.
        /// </summary>
        public int money { get { return currencyPacket.Gold; } }
        /// <summary>
        /// Not serialized with the module; the archive handlers copy it to and from
        /// SchoolModuleArchiveData, and at runtime only SetSchoolName changes it.
        /// </summary>
        [NonSerialized]
        private string schoolName;

        /// <summary>
        /// Holds every currency balance; on a new archive it comes from the game start preset,
        /// otherwise it is taken whole from the archive data and saved back as is.
        /// </summary>
        private CurrencyPacket currencyPacket;

        /// <summary>
        /// Index into SchoolLoopConfig.lvTable; RefreshLvData derives it from the total school
        /// score, while archive load restores it directly without running the level-up unlocks
        /// again.
        /// </summary>
        public int schoolLv;

        /// <summary>
        /// 学期
        /// </summary>
        public int Term;

        /// <summary>
        /// Game day on which the current level was reached; dayInLevel subtracts it from TotalDay,
        /// e.g. reached on day 40 and now day 47 gives 7, and gives 0 when no TimeModule instance
        /// exists.
        /// </summary>
        private int firstDayInLevel;

        /// <summary>
        /// While false, the emergency subsidy can still be offered; OnLoad sets it to the inverse
        /// of the mode's haveFirstSubsidy, so modes without a subsidy start with it already marked
        /// as used.
        /// </summary>
        public bool FirstSubsidy;
        /// <summary>
        /// Amount that GiveFirstSubsidy pays, taken from the current game mode config in OnLoad.
        /// </summary>
        public int FirstSubsidyMoneyCount;

        /// <summary>
        /// 校园信息
        /// </summary>
        public SchoolUpgradeInfo UpgradeInfo;

        /// <summary>
        /// Level table, unlock tables and satisfaction lookup, assigned from SchoolModuleConfig in
        /// OnLoad before anything indexes it.
        /// </summary>
        public SchoolLoopConfig SchoolLoopConfig;

        public SchoolModuleConfig SchoolModuleConfig;

        /// <summary>
        /// 游戏是否提前关闭
        /// </summary>
        public bool ended = false;

        /// <summary>
        /// On load a nonzero legacy song id takes precedence over the stored MUV value, and saving
        /// always writes the ids as zero, so later loads use the MUV fields.
        /// </summary>
        [NonSerialized]
        public MUV<long> SchoolSongMuv;
        [NonSerialized]
        public MUV<long> LessonStartSongMuv;
        [NonSerialized]
        public MUV<long> LessonEndSongMuv;
        public CurrencyPacket CurrencyPacket => currencyPacket;

        public int MaxSchoolLevel => SchoolModuleConfig.MaxSchoolLv;

        /// <summary>
        /// True once schoolLv reaches the configured maximum, e.g. level 5 with MaxSchoolLv 5.
        /// </summary>
        public bool isMaxLevel => schoolLv >= MaxSchoolLevel;

        public int TechnologyLevel => Module<TechnologyModule>.Instance.mainLevel;

        /// <summary>
        /// 是否初始化完成
        /// </summary>
        bool isInitedNotifyPurpleStar = false;

        /// <summary>
        /// 当前级别开始的天数
        /// </summary>
        public int dayInLevel => Module<TimeModule>.Instance?.TotalDay - firstDayInLevel ?? 0;

        /// <summary>
        /// Indexes lvTable with schoolLv, so the table needs an entry for every level CalLvData can
        /// return.
        /// </summary>
        public string SchoovTitleText => SchoolLoopConfig.lvTable[schoolLv].GetTitle();
        public string moneyText => TextTable.GetShortMoneyText(money);

        public float LevelProgress => UpgradeInfo.LevelProgress;

        public int CurrentStudentCount => Module<CharacterModule>.Instance.StudentSubModule.GetStudentCount();
        public int CurrentGraduateCount => ExaminationModule.Instance.GraduateCount;

        /// <summary>
        /// Both satisfaction levels go through the same GlobalConfig lookup; this one feeds it the
        /// student average, the teacher one below feeds it the employee satisfaction value.
        /// </summary>
        public SchoolLoopConfig.SatisfactionConfig curStudentSatisfactionLevel => SchoolLoopConfig.GlobalConfig.GetSatisfactionConfig(Module<CharacterModule>.Instance.SatisfactionSubModule.Ave);

        public SchoolLoopConfig.SatisfactionConfig curTeacherSatisfactionLevel => SchoolLoopConfig.GlobalConfig.GetSatisfactionConfig(Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction);

        /// <summary>
        /// 金钱改变事件
        /// </summary>
        public event OnMoneyChanged onMoneyChange;

        /// <summary>
        /// Receives the currency type, the signed change and the use type, while
        /// OnCurrencyChangedV2 receives the balances before and after instead of the change.
        /// </summary>
        public event OnCurrencyChanged OnCurrencyChanged;

        public event OnCurrencyChangedV2 OnCurrencyChangedV2;

        /// <summary>
        /// 当升级时调用
        /// </summary>
        public event OnValueChanged onLevelChange;


        /// <summary>
        /// 已解锁地面的序号集合 (实际图片资源的序号列表)
        /// </summary>
        public IReadOnlyCollection<int> UnlockGroundStyles => unlockground;
        /// <summary>
        /// A set, so repeated unlocks of the same ground are ignored; UnlockGround only ever adds
        /// positive ids.
        /// </summary>
        private HashSet<int> unlockground = new HashSet<int>();


        /// <summary>
        /// 已解锁墙壁的序号集合 (实际图片资源的序号列表)
        /// </summary>
        public IReadOnlyCollection<int> UnlockWallStyles => unlockwall;
        /// <summary>
        /// Same rules as the ground set: no duplicates, and only positive ids are added by
        /// UnlockWall.
        /// </summary>
        private HashSet<int> unlockwall = new HashSet<int>();

        public IReadOnlyCollection<int> UnlockBuildingStyles => unlockBuildingStyles;

        /// <summary>
        /// 已解锁的流程化建筑结构
        /// </summary>
        /// <value>The unlockprocedure structure.</value>
        public IReadOnlyCollection<long> UnlockprocedureStructure => unlockprocedureStructure;
        /// <summary>
        /// Filled by UnlockProcedureStructure, which only adds positive structure ids.
        /// </summary>
        private HashSet<long> unlockprocedureStructure = new HashSet<long>();

        /// <summary>
        /// Holds concrete style ids; class ids passed with currentGroup are first mapped to the
        /// style of the current group.
        /// </summary>
        private HashSet<int> unlockBuildingStyles = new HashSet<int>();

        /// <summary>
        /// 已解锁的家具
        /// </summary>
        private HashSet<PlaceableBase> unlockFurniture = new HashSet<PlaceableBase>();

        /// <summary>
        /// These flags let many unlocks in one frame collapse into a single
        /// OnUnlockFurnitureChanged or OnUnlockBuildingStyleChanged call from OnLateUpdate.
        /// </summary>
        private DirtyFlag unlockFurnitureDirtyFlag = new DirtyFlag();
        private DirtyFlag unlockBuildingStyleDirtyFlag = new DirtyFlag();


        public event Action OnUnlockFurnitureChanged;
        public event Action OnUnlockBuildingStyleChanged;

        public event Action OnCurrencyChange;

        /// <summary>
        /// Raised on every change of the total except the first one after startup;
        /// OnPurpleStarChangeAlways below is raised on every change, the first included.
        /// </summary>
        public event Action<int, int> OnPurpleStarChange;

        public event Action<int, int> OnPurpleStarChangeAlways;

        /// <summary>
        /// Sum of the facility, outside and building star totals, rewritten only by
        /// CalculatePurpleStar.
        /// </summary>
        public int purpleStar { get; private set; } = 0;
        /// <summary>
        /// Other code sets this to request a recount; OnLateUpdate washes it only on a throttled
        /// frame and outside build editing, so the request waits until then.
        /// </summary>
        public readonly DirtyFlag purpleStarUpdateFlag = new DirtyFlag();

        /// <summary>
        /// Partial total from school furniture outside rooms; like the two fields below it is reset
        /// and refilled on each recount.
        /// </summary>
        public int purpleStar_Outside;

        public int purpleStar_Building;

        public int purpleStar_Facility;

        /// <summary>
        /// Default uniform suit ids, kept on load when the archive stores zero for them.
        /// </summary>
        public long maleSuitID = 5068821777150150641;
        public long femaleSuitID = 5140633921900629444;

        public event Action<Zennerix.CharacterSystem.CharacterEntity> OnRecommendStudentGraduate;

        /// <summary>
        /// Only forwards the character to subscribers of OnRecommendStudentGraduate.
        /// </summary>
        public void NotifyRecommendStudentGraduate(CharacterEntity characterEntity)
        {
            OnRecommendStudentGraduate?.Invoke(characterEntity);
        }

        /// <summary>
        /// These three lists are allocated once in OnLoad and cleared and refilled by each recount;
        /// sources that give zero stars are left out.
        /// </summary>
        public List<(I_Selecteable selecteable, int star)> FacilityPurpleStarData;

        public List<(I_Selecteable selecteable, int star)> OutsideStarData;

        public List<(I_Selecteable selecteable, int star)> BuildingStarData;

        /// <summary>
        /// Unlocks, with red points, every id in the group that resolves to a furniture template;
        /// ids with no template are skipped silently.
        /// </summary>
        private void AddUnlockFurniture(FurnitureIdGroup group)
        {
            foreach (var id in group.Ids)
            {
                if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var r))
                {
                    UnlockFurniture(r, true);
                }
            }
        }

        /// <summary>
        /// Lazily yields only the Furniture entries of the unlocked set; it walks the live HashSet,
        /// so unlocking or locking furniture during enumeration makes the enumerator throw.
        /// </summary>
        public IEnumerable<Furniture> GetUnlockFurnitures()
        {
            foreach (var furniture in unlockFurniture)
            {
                if (furniture is Furniture f)
                {
                    yield return f;
                }
            }
        }

        /// <summary>
        /// Invoked by SetSchoolName and again after an archive load with the loaded name.
        /// </summary>
        [NonSerialized]
        public Action<string> onChangeSchoolName;

        private SchoolBadgeData schoolBadgeData;
        public SchoolBadgeData SchoolBadgeData => schoolBadgeData;

        public event Action OnSchoolBadgeChanged;

        /// <summary>
        /// Replaces the badge, configures its material before listeners are told, then raises
        /// OnSchoolBadgeChanged.
        /// </summary>
        private void SetNewSchoolBadge(SchoolBadgeData schoolBadgeData)
        {
            this.schoolBadgeData = schoolBadgeData;
            this.schoolBadgeData.ConfigMaterial();
            OnSchoolBadgeChanged?.Invoke();
        }

        /// <summary>
        /// Reconfigures the material of the current badge in place, for use after its data has been
        /// edited, and notifies listeners.
        /// </summary>
        public void RefreshSchoolBadge()
        {
            schoolBadgeData.ConfigMaterial();
            OnSchoolBadgeChanged?.Invoke();
        }

        /// <summary>
        /// 每个学生的基础学费
        /// </summary>
        public int BasicTuitionPerStudent => this.SchoolLoopConfig.lvTable[schoolLv].tuitionPerStudent;
        /// <summary>
        /// Floors base tuition times the grade factor, e.g. base 100 with factor 1.25 gives 125,
        /// and with factor 1.244 gives 124.
        /// </summary>
        public int GetTuitionFeePerStudent(int gradeIndex)
        {
            return Mathf.FloorToInt(this.SchoolLoopConfig.lvTable[schoolLv].tuitionPerStudent * this.SchoolLoopConfig.StudentGradeTuitionFeeFactor[gradeIndex]);
        }

        /// <summary>
        /// The student's own fee plus the extra fee configured for the student's commuting type.
        /// </summary>
        public int GetTuitionFee(Student student)
        {
            return student.fee + Module<CharacterModule>.Instance.commutingSubModule.commutingExtraFeeDict[student.CharacterEntity.CharacterInfo.CommutingType].Value;
        }

        /// <summary>
        /// 直接真的拿到报名费
        /// </summary>
        public int GetEntryFee(Student student)
        {
            return GetEntryFee(student.fee);
        }

        /// <summary>
        /// Entry fee is four daily fees, e.g. a daily fee of 30 gives 120.
        /// </summary>
        public int GetEntryFee(int dailyFee)
        {
            return dailyFee * 4;
        }

        public string SchoolName => schoolName;
        /// <summary>
        /// Level plus progress toward the next one, e.g. level 2 with progress 0.35 gives 2.35.
        /// </summary>
        public float SmoothLv => schoolLv + LevelProgress;

        /// <summary>
        /// Count may be negative for spending; the balance changes first, then DataModule records
        /// it and the events fire, with the V2 old value rebuilt as new balance minus Count.
        /// </summary>
        public void AddMoney(int Count, MoneyUseType useType, I_FinancialUser user = null)
        {
            currencyPacket.Gold += Count;
            Module<DataModule>.Instance.AddMoney(Count, useType, user);
            onMoneyChange?.Invoke(Count, useType);
            OnCurrencyChanged?.Invoke(CurrencyType.Gold, Count, useType);
            OnCurrencyChangedV2?.Invoke(CurrencyType.Gold, currencyPacket.Gold - Count, currencyPacket.Gold, useType);
            OnCurrencyChange?.Invoke();
            // The infinity reset runs after the events, so listeners still see the real change,
            // but the stored gold is then put back to 9999999.
            if (Module<GameModeModule>.Instance.IsInfinityMoney)
            {
                currencyPacket.Set(CurrencyType.Gold, 9999999);
            }
        }

        /// <summary>
        /// Registered in OnLoad for the 12:00 game day time point; compares gold with the current
        /// level's brokeMoney, e.g. gold 40 against brokeMoney 50 ends the game.
        /// </summary>
        private void CheckGameOver(GameDayTimePoint gameDayTimePoint)
        {
            if (currencyPacket.Gold < SchoolLoopConfig.lvTable[schoolLv].brokeMoney)
            {
                GameOver();
            }
        }

        /// <summary>
        /// Switches the music to its game over state and shows a box whose only button returns to
        /// the main menu.
        /// </summary>
        private void GameOver()
        {
            Singleton<BGMManager>.Instance.GameOver();
            string title = Framework.I18nMgr.GetText("废校 游戏结束");
            string content = Framework.I18nMgr.GetText("由于您的经营，学园已经负债破产无法继续运营，学园被迫废弃。");
            CommonMessageBox.NewBox(title, content, null,
                     new CommonButton.CommonButtonConfig[] {
                        CommonButton.NewConfirmConfig(Singleton<GameManagerV2>.Instance.MainMenu),
                      }
                     );
        }

        /// <summary>
        /// 计算职员总工资
        /// </summary>
        public int CalculateTotalStaffSalary()
        {
            // Each salary is negated before rounding and the total negated back after, e.g.
            // salaries 10.6 and 20.2 round to -11 and -20, sum -31, and 31 is returned; only
            // characters whose job is Staff count.
            int totalSalary = 0;
            foreach (var entity in Module<CharacterModule>.Instance.StaffSubModule.allStaffList)
            {
                if (entity.CharacterInfo.Job is Staff staff)
                {
                    totalSalary += Mathf.RoundToInt(-staff.Salary);
                }
            }
            return -totalSalary;
        }

        /// <summary>
        /// 计算学费
        /// </summary>
        public int CalculateStudentTuition()
        {
            // Adds one per-student fee for each of grades 1 to 3 without multiplying by student
            // counts, e.g. base 100 with factors 1, 1.1 and 1.2 gives 100 + 110 + 120 = 330.
            int totalTuition = 0;
            for (int i = 1; i <= 3; i++)//只算三个年级
            {
                totalTuition += GetTuitionFeePerStudent(i);
            }
            return totalTuition;
        }

        /// <summary>
        /// 设施的维护费
        /// </summary>

        public int CalculateFacilityMaintenanceFee()
        {
            // Rounds each facility's cost before summing, e.g. two costs of 2.4 give 2 + 2 = 4,
            // not 5.
            int totalMaintenanceFee = 0;
            foreach (var kvp in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
            {
                totalMaintenanceFee += Mathf.RoundToInt(kvp.Value.maintenanceCost);
            }
            return totalMaintenanceFee;
        }

        public int CalculateDailycost()
        {
            // Daily outgoings: facility maintenance plus staff salary, each computed fresh on
            // every call.
            return CalculateFacilityMaintenanceFee() + CalculateTotalStaffSalary();
        }

        public int CalculateRemain()
        {
            // Tuition minus both costs, e.g. 330 - 4 - 31 = 295; a negative result means costs
            // exceed the tuition estimate.
            return CalculateStudentTuition() - CalculateFacilityMaintenanceFee() - CalculateTotalStaffSalary();
        }


        /// <summary>
        /// Order matters here: the config must be loaded before InitUnlockList and RefreshLvData
        /// read it, and the star lists must exist before the first recount in OnLateUpdate.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            // Default badge built from the background and icon atlases until an archive supplies
            // one through SetNewSchoolBadge.
            schoolBadgeData = new SchoolBadgeData();

            schoolBadgeData.Bg = new ColorDynamicAtlasSelecter("", "Texture/SchoolIcon/BackGround", Color.black, Color.gray);
            schoolBadgeData.Icon = new ColorDynamicAtlasSelecter("", "Texture/SchoolIcon/Icon", Color.black, Color.gray);

            SchoolModuleConfig = GetConfig<SchoolModuleConfig>();
            SchoolLoopConfig = SchoolModuleConfig.SchoolLoopConfig;
            var mod = Module<GameModeModule>.Instance.CurGameModeConfig;
            FirstSubsidy = !mod.haveFirstSubsidy;
            FirstSubsidyMoneyCount = mod.FirstSubsidyMoneyCount;

            // Default unlocks are applied silently, without red points or message boxes.
            InitUnlockList(false);

            // Sets the starting level from the current score without paying base funds.
            RefreshLvData(false);

            FacilityPurpleStarData = new();//只生成一次 减少gc
            OutsideStarData = new();
            BuildingStarData = new();

            // Bankruptcy is checked once at each 12:00 time point, not on every money change.
            Module<TimeModule>.Instance.AddGameDayTimePointEvent(new GameDayTimePoint(12, 0), CheckGameOver);
            // Each score change may move the level; that path pays the base funds of the levels
            // passed.
            Module<SchoolScoreModule>.Instance.OnScoreChanged += OnSchoolScoreChanged;
        }

        void OnSchoolScoreChanged()
        {
            RefreshLvData(true);
        }

        /// <summary>
        /// The redPoint flag reaches only the furniture unlocks; ground, wall, structure and
        /// building style unlocks here are always silent.
        /// </summary>
        void InitUnlockList(bool redPoint = true)
        {
            var mod = Module<GameModeModule>.Instance.CurGameModeConfig;

            SchoolModuleConfig config = GetConfig<SchoolModuleConfig>();

            // Building styles are cleared and furniture is rebuilt from the config list, but the
            // ground, wall and structure sets keep whatever they already hold.
            unlockBuildingStyles.Clear();

            // Replaces the set with a copy, so the config's own collection is never changed by
            // later unlocks or locks.
            unlockFurniture = new HashSet<PlaceableBase>(config.unlockFurniture);

            if (config.initialFurnitureIds != null)
            {
                foreach (var group in config.initialFurnitureIds)
                {
                    for (int i = 0; i < group.Ids.Count; i++)
                    {
                        var id = group.Ids[i];
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var r))
                        {
                            UnlockFurniture(r, redPoint);
                        }
                    }
                }
            }

            if (mod.initialFurnitureId != null)
            {
                foreach (var group in mod.initialFurnitureId)
                {
                    foreach (var id in group.Ids)
                    {
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out PlaceableBase r))
                        {
                            UnlockFurniture(r, redPoint);
                        }
                    }
                }
            }

            // Level 0 group of the mode's building style group; its ids are resolved as furniture
            // templates, not as building style ids.
            var buildingStyleGroup = Module<GameModeModule>.Instance.buildingStyleGroup.GetFurnitrueGroupByLevel(0);
            if (buildingStyleGroup != null)
            {
                foreach (var id in buildingStyleGroup.Ids)
                {
                    if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var r))
                    {
                        UnlockFurniture(r, redPoint);
                    }
                }
            }

            if (mod.initialGround != null)
            {
                foreach (var i in mod.initialGround.groundList)
                {
                    UnlockGround(i, false);
                }
            }
            if (mod.InitialWall != null)
            {
                foreach (var i in mod.InitialWall.wallList)
                {
                    UnlockWall(i, false);
                }
            }
            if (mod.InitialProcedureStructure != null)
            {
                foreach (var i in mod.InitialProcedureStructure)
                {
                    UnlockProcedureStructure(i, false);
                }
            }
            // The pooled set drops duplicate style ids before unlocking and goes back to the pool
            // when the scope is disposed at the end of the method.
            using var tmpScope = CollectionPool.GetHashSetScope<int>();
            if (mod.initialBuildingStyle != null)
            {
                tmpScope.Collection.AddRange(mod.initialBuildingStyle);
            }
            if (tmpScope.Collection.Count > 0)
            {
                foreach (var i in tmpScope.Collection)
                {
                    // currentGroup is true, so each class id is mapped to the style of the current
                    // group; ids with no such style are skipped.
                    UnlockBuildingStyle(i, true, false);
                }
            }

        }

        protected override void OnStart()
        {
            base.OnStart();

            // Subscribed here and removed in OnStop, so both handlers are live only while the
            // module runs.
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += OnStudentCountChanged;
            onMoneyChange += CheckFirstSubsidy;
        }

        protected override void OnStop()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= OnStudentCountChanged;
            onMoneyChange -= CheckFirstSubsidy;
            base.OnStop();
        }

        /// <summary>
        /// Removes the score subscription added in OnLoad and empties the furniture and building
        /// style sets.
        /// </summary>
        protected override void OnUnload()
        {
            Module<SchoolScoreModule>.Instance.OnScoreChanged -= OnSchoolScoreChanged;
            unlockFurniture.Clear();
            unlockBuildingStyles.Clear();
            base.OnUnload();
        }

        /// <summary>
        /// Runs after every gold change made by AddMoney; the 100 threshold is checked against the
        /// balance after that change.
        /// </summary>
        private void CheckFirstSubsidy(int Count, MoneyUseType useType)
        {
            if (currencyPacket.Gold < 100 && !FirstSubsidy)
            {
                CommonButtonConfig[] commonButtonConfigs = new CommonButtonConfig[]
                {
                    CommonButton.NewConfig(Framework.I18nMgr.GetText("接受资金"),GiveFirstSubsidy),
                };

                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("即将破产"), Framework.I18nMgr.GetText("负债提示", @"学园的资金不足即将负债，好在老校长未雨绸缪的为您预备了一笔应急资金，仅此一次，以后要好好注意资金使用情况！"), "Subsidy", commonButtonConfigs, true, null, "CommonMessageBox3", false, false);

                // The flag is set as soon as the box appears, so the offer is never repeated, and
                // the AddMoney call in GiveFirstSubsidy does not offer it again.
                FirstSubsidy = true;
            }
        }

        void GiveFirstSubsidy()
        {
            // Pays the mode's subsidy amount, recorded as an event income.
            AddMoney(FirstSubsidyMoneyCount, MoneyUseType.Event);
        }

        void OnStudentCountChanged()
        {

        }

        /// <summary>
        /// Recomputes UpgradeInfo on every call so LevelProgress stays current, but resets
        /// firstDayInLevel, runs OnLevelUp and raises onLevelChange only when the level actually
        /// changes.
        /// </summary>
        public void RefreshLvData(bool giveBaseFund)
        {
            UpgradeInfo = this.SchoolLoopConfig.CalLvData(Module<SchoolScoreModule>.Instance.GetTotalScore());
            var curLv = UpgradeInfo.Level;
            if (schoolLv == curLv) return;

            // A drop in level is also handled here; OnLevelUp's loops then do nothing, so no funds
            // or unlocks are given.
            var oldLv = schoolLv;
            schoolLv = curLv;
            firstDayInLevel = Module<TimeModule>.Instance.TotalDay;
            OnLevelUp(oldLv, schoolLv, giveBaseFund);
            onLevelChange?.Invoke(schoolLv);

        }

        public void SetSchoolName(string newName)
        {
            this.schoolName = newName;
            this.onChangeSchoolName?.Invoke(newName);
        }

        /// <summary>
        /// Walks every level passed, from old up to but not including the new one, e.g. 1 to 3 uses
        /// index 1 and 2 of both lvTable and LvUnlockConfig.
        /// </summary>
        private void OnLevelUp(int oldSchoolLv, int curSchoolLv, bool giveBaseFund)
        {
            int baseFund = 0;
            for (int i = oldSchoolLv; i < curSchoolLv; i++)
            {
                var elementObj = SchoolLoopConfig.lvTable[i];
                baseFund += elementObj.GetBaseFund();
            }
            for (int i = oldSchoolLv; i < curSchoolLv; i++)
            {
                var element = SchoolLoopConfig.LvUnlockConfig[i];
                // unlock furniture
                if (element.UnlockPlaceableId != null)
                {
                    var ids = element.UnlockPlaceableId.Ids;
                    for (int j = 0; j < ids.Count; j++)
                    {
                        var id = ids[j];
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var r))
                        {
                            // Furniture and building style unlocks show red points; organization
                            // and course unlocks below are silent.
                            UnlockFurniture(r, true);
                        }
                    }
                }
                // unlock organization
                if (element.UnlockOrganization != null)
                {
                    for (int j = 0; j < element.UnlockOrganization.Count; j++)
                    {
                        var organization = element.UnlockOrganization[j];
                        Module<OrganizationModule>.Instance.UnlockOrganization(organization.Id, false);
                    }
                }
                // unlock course
                if (element.UnlockCourse != null)
                {
                    for (int j = 0; j < element.UnlockCourse.Count; j++)
                    {
                        var id = element.UnlockCourse[j];
                        Module<LessonModule>.Instance.UnlockCourse(id, false);
                    }
                }

                // unlock buildingStyle
                if (element.UnlockBuildingStyle != null)
                {
                    for (int j = 0; j < element.UnlockBuildingStyle.Count; j++)
                    {
                        var id = element.UnlockBuildingStyle[j];
                        UnlockBuildingStyle(id.buildingId, true, true);
                    }
                }
                if (element.UnlockFriendlyIds != null)
                {
                    for (int j = 0; j < element.UnlockFriendlyIds.Count; j++)
                    {
                        var id = element.UnlockFriendlyIds[j];
                        Module<OtherForcesModule>.Instance.UnlockFriendlySchool(id, true);
                    }
                }

                if (element.UnlockCharacterCustomPropertyTypes != null)
                {
                    for (int j = 0; j < element.UnlockCharacterCustomPropertyTypes.Count; j++)
                    {
                        var type = element.UnlockCharacterCustomPropertyTypes[j];
                        Module<CharacterModule>.Instance.UnlockCharacterPropertyType(type);
                    }
                }
            }
            // Funds are paid only when the caller asks for them, which is the score change path,
            // and never for a zero total.
            if (giveBaseFund && baseFund > 0)
            {
                AddMoney(baseFund, MoneyUseType.bonus);
            }

        }

        #region 基建体系

        public void UnlockWall(int group, bool redPoint, I_GameContentSources sources = null)
        {
            // Ids of zero or less are never stored, and a repeated unlock adds no red point or
            // message.
            if (!unlockwall.Contains(group) && group > 0)
            {
                unlockwall.Add(group);
                if (redPoint)
                {
                    string content = Framework.I18nMgr.GetText("新室内墙面样式已解锁");
                    CommonMessageBox.NewSoftMessageBoxV2("", content);
                    Singleton<RedPointManager>.Instance.AddRedPointPrompt($"Build.Envirounment.Wall.{group}");
                }
            }
            // The wall's source is filled even if the wall was already unlocked, but only when
            // none is set, so the first source passed is kept.
            var wall = Module<MapModule>.Instance.WallSubModule.GetWall(group);
            if (wall != null)
            {
                if (wall.sources == null)
                {
                    wall.sources = sources;
                }
            }
        }

        /// <summary>
        /// Removes the wall from the unlocked set and clears its source, so a later unlock can set
        /// a new one.
        /// </summary>
        public void RelockWall(int group)
        {
            unlockwall.Remove(group);
            var wall = Module<MapModule>.Instance.WallSubModule.GetWall(group);
            if (wall != null)
            {
                wall.sources = null;
            }
        }

        public void UnlockGround(int group, bool redPoint, I_GameContentSources sources = null)
        {
            // Same rules as UnlockWall: only positive new ids are stored and announced, and the
            // display's source is set only if still empty.
            if (!unlockground.Contains(group) && group > 0)
            {
                unlockground.Add(group);
                if (redPoint)
                {
                    string content = Framework.I18nMgr.GetText("新地面样式已解锁");
                    CommonMessageBox.NewSoftMessageBoxV2("", content);
                    Singleton<RedPointManager>.Instance.AddRedPointPrompt($"Build.Envirounment.Ground.{group}");
                }
            }
            var ground = Module<MapModule>.Instance.MapGroundDisplaySubModule.GetGround(group);
            if (ground != null)
            {
                if (ground.sources == null)
                {
                    ground.sources = sources;
                }
            }
        }

        /// <summary>
        /// Removes the ground from the unlocked set and clears its display source.
        /// </summary>
        public void RelockGround(int group)
        {
            unlockground.Remove(group);
            var d = Module<MapModule>.Instance.MapGroundDisplaySubModule.GetGround(group);
            if (d != null)
            {
                d.sources = null;
            }
        }

        /// <summary>
        /// 解锁流程化的建筑结构
        /// </summary>
        /// <param name="structure">Structure.</param>
        public void UnlockProcedureStructure(long structure, bool redPoint, I_GameContentSources sources = null)
        {
            // Only positive new structure ids are stored and announced; the style's source is
            // filled only if it is still empty.
            if (!unlockprocedureStructure.Contains(structure) && structure > 0)
            {
                unlockprocedureStructure.Add(structure);
                if (redPoint)
                {
                    string content = Framework.I18nMgr.GetText("新结构样式已解锁");
                    CommonMessageBox.NewSoftMessageBoxV2("", content);
                    Singleton<RedPointManager>.Instance.AddRedPointPrompt($"Build.Structure.{structure}");
                }
            }
            var p = Module<MapModule>.Instance.ProcedureStructureSubModule;
            if (p.TryGetStyle(structure, out var style))
            {
                if (style.sources == null)
                {
                    style.sources = sources;
                }
            }
        }

        /// <summary>
        /// Removes the structure from the set and clears its style source, if the style exists.
        /// </summary>
        public void RelockProcedureStructure(long structure)
        {
            unlockprocedureStructure.Remove(structure);
            var p = Module<MapModule>.Instance.ProcedureStructureSubModule;
            if (p.TryGetStyle(structure, out var style))
            {
                style.sources = null;
            }
        }

        /// <summary>
        /// 解锁建筑风格
        /// <para>注意！！参数回调，参数的buildingStyle参数为无分组大类id而非具体风格ID</para>
        /// </summary>
        /// <param name="buildingStyle"></param>
        /// <param name="currentGroup">表示是否要转化成在当前分组中的风格</param>
        public void UnlockBuildingStyle(int buildingStyle, bool currentGroup, bool redPoint, I_GameContentSources sources = null)
        {
            // With currentGroup, the class id becomes the style id of the current group and its
            // source is overwritten unconditionally; with no such style nothing is unlocked, and
            // without currentGroup the sources argument is ignored.
            if (currentGroup)
            {
                var newStyle = BuildingStyleTable.globalConfig.GetStyleOfCurrentGroup(buildingStyle);
                if (newStyle != null)
                {
                    buildingStyle = newStyle.ID;
                    newStyle.sources = sources;
                }
                else
                {
                    return;
                }
            }
            // HashSet.Add returns false for a style already held, so a duplicate sets no dirty
            // flag and adds no red point.
            if (!unlockBuildingStyles.Add(buildingStyle)) return;

            unlockBuildingStyleDirtyFlag.SetDirty();
            if (redPoint)
            {
                Singleton<RedPointManager>.Instance.AddRedPointPrompt($"Build.Building.{buildingStyle}");
            }
        }

        public void RelockBuildingStyle(int buildingStyle, bool currentGroup)
        {
            // With currentGroup the class id is mapped to the style of the current group, whose
            // source is cleared and whose id is removed.
            if (currentGroup)
            {
                var newStyle = BuildingStyleTable.globalConfig.GetStyleOfCurrentGroup(buildingStyle);
                if (newStyle != null)
                {
                    buildingStyle = newStyle.ID;
                    newStyle.sources = null;
                }
            }
            // The dirty flag is set only when an id was actually removed, so relocking an unknown
            // style raises no event.
            if (unlockBuildingStyles.Remove(buildingStyle))
            {
                unlockBuildingStyleDirtyFlag.SetDirty();
            }
        }

        /// <summary>
        /// A null furniture counts as locked; otherwise membership in the unlocked set decides.
        /// </summary>
        public bool CheckFurnitureIsUnlock(Furniture furniture)
        {
            if (furniture == null) return false;
            return unlockFurniture.Contains(furniture);
        }

        /// <summary>
        /// 解锁家具
        /// </summary>
        public void UnlockFurniture(PlaceableBase furniture, bool redPoint, I_GameContentSources sources = null)
        {
            // The source is filled before the platform and duplicate checks, so furniture rejected
            // below still keeps the source.
            if (furniture.sources == null)
            {
                furniture.sources = sources;
            }
            if (furniture is Furniture f)
            {
                // A non-empty LimitPlatforms list needs at least one enabled entry matching the
                // running platform, or nothing is unlocked; a null or empty list means no
                // restriction.
                if (f.LimitPlatforms is { Length: > 0 } platform)
                {
                    bool isInLimit = false;
                    for (int i = 0; i < platform.Length; i++)
                    {
                        var t = platform[i];
                        if (t.Enable && t.Value.IsPlatform())
                        {
                            isInLimit = true;
                            break;
                        }
                    }
                    if (!isInLimit)
                    {
                        //当前家具在不允许的平台中
                        return;
                    }
                }
            }
            // A duplicate unlock leaves the set as it was and raises no event or red point.
            if (!unlockFurniture.Add(furniture))
                return;

            unlockFurnitureDirtyFlag.SetDirty();
            if (redPoint)
            {
                // Especial furniture skips the panel prompt; storage items get no prompt, and
                // hidden items return here, which also skips the special prompts below.
                if (!furniture.IsEspecial)
                {
                    switch (furniture.uIPanelType)
                    {
                        case PlaceableBase.UIPanelType.storage:
                            break;
                        case PlaceableBase.UIPanelType.hidden:
                            return;
                        default:
                            Singleton<RedPointManager>.Instance.AddRedPointPrompt("Build.Furniture.{0}.{1}", new object[] { furniture.uIPanelType, furniture.Id });
                            break;
                    }
                }
                // Furniture listed as special gets one extra red point under each especial id it
                // belongs to.
                if (Module<MapModule>.Instance.MapFurnitureSubModule.SpecialFurnitureDict.TryGetValue(furniture.Id, out var t))
                {
                    foreach (var especalId in t)
                    {
                        Singleton<RedPointManager>.Instance.AddRedPointPrompt($"BuildS.{especalId}.Furniture.especial.{furniture.Id}");
                    }
                }

            }
        }

        /// <summary>
        /// Only removes the item from the set; no dirty flag is set, so OnUnlockFurnitureChanged is
        /// not raised.
        /// </summary>
        public void LockFurniture(PlaceableBase item)
        {
            unlockFurniture.Remove(item);
        }
        #endregion

        /// <summary>
        /// Each flag is washed before its event is raised, so a handler that unlocks more content
        /// marks the flag dirty again for the next frame.
        /// </summary>
        void ILateUpdatable.OnLateUpdate(float dt)
        {
            if (unlockFurnitureDirtyFlag)
            {
                unlockFurnitureDirtyFlag.Wash();
                OnUnlockFurnitureChanged?.Invoke();
            }
            if (unlockBuildingStyleDirtyFlag)
            {
                unlockBuildingStyleDirtyFlag.Wash();
                OnUnlockBuildingStyleChanged?.Invoke();
            }
            if (purpleStarUpdateFlag)
            {
                // The recount runs only when frameCount % 13 is 1, e.g. frames 1, 14 and 27; the
                // flag stays dirty, so skipped frames only delay it.
                if (Time.frameCount % 13 != 1) return;
                // While the build panel is editing, the recount waits, and the flag is kept for
                // later.
                if (UI_BuildMode_BasePanel.current && UI_BuildMode_BasePanel.current.isEditing)
                {
                    return;
                }
                purpleStarUpdateFlag.Wash();
                CalculatePurpleStar();
            }
        }

        /// <summary>
        /// Rebuilds all three partial totals and their lists from scratch, then compares the new
        /// total with the old one to decide which events fire.
        /// </summary>
        private void CalculatePurpleStar()
        {
            int s = 0;

            FacilityPurpleStarData.Clear();
            OutsideStarData.Clear();
            BuildingStarData.Clear();

            purpleStar_Facility = 0;
            foreach (var d in Module<OrganizationModule>.Instance.OrganizationDict.Values)
            {
                // An Organization with no map facility gives no stars; star values are truncated
                // toward zero by the int cast.
                if (d is Organization o && o.MapFacility == null) continue;
                var star = (int)d.organizationPorperty.LevelPoints;
                s += star;
                purpleStar_Facility += star;
                var o1 = (Organization)d;
                if (star != 0)
                {
                    FacilityPurpleStarData.Add((o1, star));
                }

            }
            purpleStar_Outside = 0;
            foreach (var d in Module<MapModule>.Instance.MapFurnitureSubModule.GuidLink.Values)
            {
                //墙内无效
                if (d.Owner is Room r && !r.isBuildingPad) continue;
                if (d.isInSchool)
                {
                    var star = (int)d.furniture.organizationProperty.LevelPoints;
                    s += star;
                    purpleStar_Outside += star;
                    if (star != 0)
                    {
                        OutsideStarData.Add((d, star));
                    }
                }
            }
            purpleStar_Building = 0;
            foreach (var d in Module<MapModule>.Instance.BuildingSubModule.buildingDic.Values)
            {
                // A building's stars are the sum over its styles divided by 4 and truncated, e.g.
                // 3 + 2 + 2 + 1 = 8 gives 2, while a sum of 3 gives 0 and is not counted.
                float u = 0;
                foreach (var p in d.styleDict.Values)
                {
                    u += p.purpleStar;
                }
                u /= 4;
                var star = (int)u;
                if (star > 0)
                {
                    purpleStar_Building += star;
                    s += star;
                    BuildingStarData.Add((d, star));
                }

            }
            // The first change only sets isInitedNotifyPurpleStar, so OnPurpleStarChange stays
            // quiet at startup, while OnPurpleStarChangeAlways fires on every change.
            var old = purpleStar;
            purpleStar = s;
            if (old != purpleStar)
            {
                if (isInitedNotifyPurpleStar)
                {
                    OnPurpleStarChange?.Invoke(old, purpleStar);
                }
                else
                {
                    //写在这里可以确保背景音乐管理器第一次监听的时候不会触发回调事件 可以起到不会在开局就触发回调的效果
                    isInitedNotifyPurpleStar = true;
                }
                OnPurpleStarChangeAlways?.Invoke(old, purpleStar);
            }
        }

        /// <summary>
        /// Archive entry that holds the map screenshot shown as the save preview; OnSaveArchive
        /// fills its texture.
        /// </summary>
        [FrameworkNs.ArchiveNs.ArchiveDataIdentityAttribute("MapSavePreview")]
        [Serializable]
        public class MapSavePreview : FrameworkNs.ArchiveNs.TextureArchiveData
        {
            public MapSavePreview()
            {

            }
        }

        /// <summary>
        /// Stops any song first, then plays the custom score once from the start if a player can be
        /// built from SchoolSongMuv, otherwise the configured FMOD event.
        /// </summary>
        public void PlaySchoolSong()
        {
            StopSchoolSong();
            if (!Module<MusicEditorModule>.Instance.TryCreateMusicScorePlayer(SchoolSongMuv, false, out schoolSongPlayer))
            {
                schoolSongEventInstance = Singleton<AudioManager>.Instance.Play(SchoolModuleConfig.SchoolSong);
            }
            else
            {
                schoolSongPlayer.Loop = false;
                schoolSongPlayer.Play(fromStart: true);
            }
        }

        /// <summary>
        /// Only one of these two is used per playback; StopSchoolSong releases both through ref, so
        /// either path is covered.
        /// </summary>
        private EventInstance schoolSongEventInstance;
        private MusicScorePlayer schoolSongPlayer;

        public void StopSchoolSong()
        {
            Singleton<AudioManager>.Instance.Stop(ref schoolSongEventInstance);
            Module<MusicEditorModule>.Instance.ReleaseMusicPlayer(ref schoolSongPlayer);
        }

        /// <summary>
        /// Gold is handed to AddMoney and returns early, so OnCurrencyChange fires once; other
        /// types are changed in the packet and raise all three events here.
        /// </summary>
        public void ModifyCurrency(CurrencyType type, int value, MoneyUseType moneyUseType)
        {
            if (type == CurrencyType.Gold)
            {
                AddMoney(value, moneyUseType);
                return;
            }
            else
            {
                var oldValue = currencyPacket.Get(type);
                currencyPacket.Modify(type, value);
                //强制开启无限货币
                if (Module<GameModeModule>.Instance.IsInfinityMoney)
                {
                    currencyPacket.Set(type, 9999999);
                }
                var newValue = currencyPacket.Get(type);
                OnCurrencyChanged?.Invoke(type, value, moneyUseType);
                OnCurrencyChangedV2?.Invoke(type, oldValue, newValue, moneyUseType);
            }
            OnCurrencyChange?.Invoke();
        }

        public int GetCurrency(CurrencyType currencyType)
        {
            return currencyPacket.Get(currencyType);
        }

        public bool HasCurrency(IReadOnlyList<Currency> currencies)
        {
            return currencyPacket.Has(currencies);
        }

        public bool HasCurrency(Currency currency)
        {
            return currencyPacket.Has(currency);
        }

        public bool HasCurrency(CurrencyPacket currency)
        {
            // Every valid item of the packet must be held in at least that amount; an empty packet
            // returns true.
            foreach (var (type, value) in currency.GetValidItems())
            {
                if (!currencyPacket.Has(type, value))
                {
                    return false;
                }
            }
            return true;
        }

        public bool HasCurrency(CurrencyType type, int value)
        {
            return currencyPacket.Has(type, value);
        }

        /// <summary>
        /// Amounts are costs, so they are subtracted; zero amounts are skipped, and
        /// OnCurrencyChange fires once at the end even when nothing changed.
        /// </summary>
        public void CostCurrency(IList<Currency> currencies, MoneyUseType moneyUseType)
        {
            for (int i = 0; i < currencies.Count; i++)
            {
                if (currencies[i].Amount != 0)
                {
                    if (currencies[i].Type == CurrencyType.Gold)
                    {
                        AddMoney(-currencies[i].Amount, moneyUseType);
                    }
                    else
                    {
                        var oldValue = currencyPacket.Get(currencies[i].Type);
                        currencyPacket.Modify(currencies[i].Type, -currencies[i].Amount);
                        //强制开启无限货币
                        if (Module<GameModeModule>.Instance.IsInfinityMoney)
                        {
                            currencyPacket.Set(currencies[i].Type, 9999999);
                        }
                        var newValue = currencyPacket.Get(currencies[i].Type);
                        OnCurrencyChanged?.Invoke(currencies[i].Type, -currencies[i].Amount, moneyUseType);
                        OnCurrencyChangedV2?.Invoke(currencies[i].Type, oldValue, newValue, moneyUseType);
                    }
                }
            }
            OnCurrencyChange?.Invoke();
        }

        /// <summary>
        /// Reads every currency type from the packet; a gold change raises OnCurrencyChange inside
        /// AddMoney and again here, while an all-zero packet raises nothing.
        /// </summary>
        public void ModifyCurrency(CurrencyPacket modify, MoneyUseType moneyUseType)
        {
            var haveChanged = false;
            foreach (var type in EnumUtil<CurrencyType>.values)
            {
                var value = modify.Get(type);
                if (value != 0)
                {
                    haveChanged = true;
                    if (type == CurrencyType.Gold)
                    {
                        AddMoney(value, moneyUseType);
                    }
                    else
                    {
                        var oldValue = currencyPacket.Get(type);
                        currencyPacket.Modify(type, value);
                        //强制开启无限货币
                        if (Module<GameModeModule>.Instance.IsInfinityMoney)
                        {
                            currencyPacket.Set(type, 9999999);
                        }
                        var newValue = currencyPacket.Get(type);
                        OnCurrencyChanged?.Invoke(type, value, moneyUseType);
                        OnCurrencyChangedV2?.Invoke(type, oldValue, newValue, moneyUseType);
                    }
                }
            }
            if (!haveChanged) return;
            OnCurrencyChange?.Invoke();
        }

        /// <summary>
        /// Delegates to the packet's own Contains check against the full cost.
        /// </summary>
        public bool CanConsume(CurrencyPacket cost)
        {
            return currencyPacket.Contains(cost);
        }

        /// <summary>
        /// A new archive takes the InitNewArchiveData path and skips every restore step below.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                InitNewArchiveData();
                return;
            }
            var schoolModuleArchiveData = archiveContext.GetData<SchoolModuleArchiveData>();

            schoolLv = schoolModuleArchiveData.SchoolLevel;
            schoolName = schoolModuleArchiveData.SchoolName;

            // A nonzero legacy id is used for each song, otherwise the stored MUV value.
            if (schoolModuleArchiveData.SchoolSongId != 0)
            {
                SchoolSongMuv = schoolModuleArchiveData.SchoolSongId;
            }
            else
            {
                SchoolSongMuv = schoolModuleArchiveData.SchoolSongMuv;
            }
            if (schoolModuleArchiveData.LessonStartSongId != 0)
            {
                LessonStartSongMuv = schoolModuleArchiveData.LessonStartSongId;
            }
            else
            {
                LessonStartSongMuv = schoolModuleArchiveData.LessonStartSongMuv;
            }
            if (schoolModuleArchiveData.LessonEndSongId != 0)
            {
                LessonEndSongMuv = schoolModuleArchiveData.LessonEndSongId;
            }
            else
            {
                LessonEndSongMuv = schoolModuleArchiveData.LessonEndSongMuv;
            }

            // Raised before currency, badge and unlocks are restored, so handlers should rely on
            // the name only.
            onChangeSchoolName?.Invoke(schoolName);

            currencyPacket = schoolModuleArchiveData.CurrencyPacket;

            firstDayInLevel = schoolModuleArchiveData.firstDayInLevel;

            // A zero suit id in the archive keeps the current default.
            maleSuitID = schoolModuleArchiveData.MaleSuitID == 0 ? maleSuitID : schoolModuleArchiveData.MaleSuitID;
            femaleSuitID = schoolModuleArchiveData.FemaleSuitID == 0 ? femaleSuitID : schoolModuleArchiveData.FemaleSuitID;
            Term = schoolModuleArchiveData.Term;

            SetNewSchoolBadge(schoolModuleArchiveData.SchoolBadgeData);

            FirstSubsidy = schoolModuleArchiveData.FirstSubsidy;

            // Archived unlocks are added on top of the defaults from InitUnlockList, silently;
            // furniture ids with no template are dropped.
            for (int i = 0; i < schoolModuleArchiveData.UnlockFurnitures.Length; i++)
            {
                long item = schoolModuleArchiveData.UnlockFurnitures[i];
                if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(item, out var r))
                {
                    UnlockFurniture(r, false);
                }
            }
            for (int j = 0; j < schoolModuleArchiveData.UnlockGround.Length; j++)
            {
                UnlockGround(schoolModuleArchiveData.UnlockGround[j], false);
            }
            for (int k = 0; k < schoolModuleArchiveData.UnlockWall.Length; k++)
            {
                var i = schoolModuleArchiveData.UnlockWall[k];
                UnlockWall(i, false);
            }
            if (schoolModuleArchiveData.unlockprocedureStructure != null)
            {
                for (int k = 0; k < schoolModuleArchiveData.unlockprocedureStructure.Length; k++)
                {
                    UnlockProcedureStructure(schoolModuleArchiveData.unlockprocedureStructure[k], false);
                }
            }
            // Building style ids are added straight to the set without group mapping, dirty flag
            // or red points.
            unlockBuildingStyles.AddRange(schoolModuleArchiveData.UnlockBuildingStyles);
            Singleton<DLCManager>.Instance.UnlockDlcContent(false);
            // An exception from the level unlock content is logged, so the remaining load steps
            // still run.
            try
            {
                SchoolLoopConfig.UnlockOnLoad?.UnlockContent(false);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            this.ended = schoolModuleArchiveData.ended;
        }

        void InitNewArchiveData()
        {
            var mod = Module<GameModeModule>.Instance.CurGameModeConfig;

            SchoolModuleConfig config = GetConfig<SchoolModuleConfig>();

            // Starting balances come from the game start preset; sandbox modes then overwrite gold
            // and the four contribution currencies.
            currencyPacket = Module<GameModeModule>.Instance.GameStartParameter.Preset.StartCurrency;

            if (mod.isSandBox)
            {
                currencyPacket.Gold = 9999999;
                currencyPacket.CorporeityContribution = 99999;
                currencyPacket.IntelligenceContribution = 99999;
                currencyPacket.MemoryContribution = 99999;
                currencyPacket.PerceptivityContribution = 99999;
            }

            if (config.initialGameItem != null)
            {
                foreach (var group in config.initialGameItem)
                {
                    foreach (var item in group.itemGroup)
                    {
                        Module<SchoolBagModule>.Instance.AddItem(item);
                    }
                }
            }
            if (mod.initialGameItem != null)
            {
                foreach (var group in mod.initialGameItem)
                {
                    foreach (var item in group.itemGroup)
                    {
                        Module<SchoolBagModule>.Instance.AddItem(item);
                    }
                }
            }

            if (mod.initialSaleableItems != null)
            {
                foreach (var item in mod.initialSaleableItems)
                {
                    Module<GameItemModule>.Instance.UnlockItem(item);
                }
            }

            if (mod.initialManagermentCoreItems != null)
            {
                foreach (var item in mod.initialManagermentCoreItems)
                {
                    Module<GameItemModule>.Instance.UnlockItem(item);
                }
            }


            // Every male and female uniform group from the character creation config is unlocked
            // at the start.
            var createCharacterConfig = ResourcesLoader.characterConfig.createCharacterConfig;
            //解锁全部制服
            foreach (var group in createCharacterConfig.femaleUniforms.Concat(createCharacterConfig.maleUniforms))
            {
                Module<ClothModule>.Instance.UnlockGroup(group);
            }
            Singleton<DLCManager>.Instance.UnlockDlcContent(false);
            try
            {
                SchoolLoopConfig.UnlockOnLoad?.UnlockContent(false);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Sets the starting level from the current score without paying base funds, after all
            // initial content is unlocked.
            RefreshLvData(false);
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var schoolModuleArchiveData = archiveContext.GetData<SchoolModuleArchiveData>();
            schoolModuleArchiveData.SchoolName = schoolName;
            schoolModuleArchiveData.CurrencyPacket = currencyPacket;

            // Legacy song ids are zeroed so that the next load reads the MUV fields.
            schoolModuleArchiveData.SchoolSongId = 0;
            schoolModuleArchiveData.LessonStartSongId = 0;
            schoolModuleArchiveData.LessonEndSongId = 0;
            schoolModuleArchiveData.SchoolSongMuv = SchoolSongMuv;
            schoolModuleArchiveData.LessonStartSongMuv = LessonStartSongMuv;
            schoolModuleArchiveData.LessonEndSongMuv = LessonEndSongMuv;

            schoolModuleArchiveData.SchoolBadgeData = SchoolBadgeData;

            // Furniture is stored by template Id; loading resolves the ids back through
            // TryGetFurnitureTemplate.
            schoolModuleArchiveData.UnlockFurnitures = unlockFurniture.Select((PlaceableBase tmp) => tmp.Id).ToArray();

            schoolModuleArchiveData.UnlockGround = unlockground.ToArray();
            schoolModuleArchiveData.unlockprocedureStructure = unlockprocedureStructure.ToArray();
            schoolModuleArchiveData.UnlockWall = unlockwall.ToArray();

            schoolModuleArchiveData.UnlockBuildingStyles = unlockBuildingStyles.ToArray();

            schoolModuleArchiveData.FirstSubsidy = FirstSubsidy;

            schoolModuleArchiveData.SchoolLevel = schoolLv;
            schoolModuleArchiveData.firstDayInLevel = firstDayInLevel;

            schoolModuleArchiveData.ended = ended;


            schoolModuleArchiveData.Term = Term;
            schoolModuleArchiveData.MaleSuitID = maleSuitID;
            schoolModuleArchiveData.FemaleSuitID = femaleSuitID;

            // Summary data for the save listing: name, gold, character count and level.
            var detailData = archiveContext.GetData<ArchiveDetailArchiveData>();

            detailData.SchoolName = schoolName;
            detailData.SchoolMoney = currencyPacket.Gold;
            // A failure while counting students and teachers is logged and leaves the count unset,
            // without stopping the save.
            try
            {
                detailData.SchoolCharacterCount = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count +
                Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            detailData.SchoolLevel = schoolLv;


            // Instanced drawer groups are forced to draw before the preview camera renders.
            GPUInstanceDrawerGroup.ForceDraw();
            GPUInstanceDrawerGroupV3.ForceDraw();

            var map = Module<MapModule>.Instance;
            // The preview is rendered at 256 by 128 only when the map and its preview camera
            // exist; otherwise no preview is written.
            if (map != null && map.MapRoot != null && map.MapRoot.mapPreviewCamera)
            {
                map.MapRoot.mapPreviewCamera.size = new Vector2Int(256, 128);
                map.MapRoot.mapPreviewCamera.InltTexture(RenderTextureFormat.ARGB32);
                map.MapRoot.mapPreviewCamera.CameraSync();
                map.MapRoot.mapPreviewCamera.RenderByFormort(TextureFormat.ARGB4444);
                var preview = archiveContext.GetData<MapSavePreview>();
                preview.Texture2D = map.MapRoot.mapPreviewCamera.screenShot;
                ArchiveUtility.SaveAndRead(preview);
            }
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // DLC content unlocked during load is relocked one frame after the load finishes.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(1, Singleton<DLCManager>.Instance.RelockDlcContent);
        }

        /// <summary>
        /// Signature of onLevelChange, which receives the new school level.
        /// </summary>
        public delegate void OnValueChanged(int count);
    }
}
