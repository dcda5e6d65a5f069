/*
 * Implements an abstract organization node that links a graph of organizations to a map facility,
 * its job slots and its widget modules. Each OnUpdate recomputes bear stress, then give stress,
 * then the stress state; that step also rebuilds the facility score, and the score drives the star
 * rank, which sets the room's wall and ground. Parents read the GiveStress and BearStress values
 * their children stored on their own last update. OnInitOrganization collects and registers job
 * slots and widgets. SetEnable(true) then subscribes to real-time seconds, which drive the
 * schedule and module ticks. OnReleaseOrganization undoes all of these, and OnReadWidget and
 * OnWriteWidget move widget data to and from the save object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterBehaviour;
using UnityEngine;
using UnityEngine.Serialization;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using static ProjectSchoolNs.TextUtility;
using ProjectSchoolNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// Set by CheckStressState: 托管 when BearStress difficulty is zero, 管理正常 when ability surplus is
    /// zero or more, 管理压力超负荷 when surplus is negative, and 失控 whenever any staffed leader slot has
    /// a member whose WorkStress has crashed, which overrides the other three.
    /// </summary>
    public enum OrganizationStressState
    {
        托管,
        管理正常,
        管理压力超负荷,
        失控
    }
    
    /// <summary>
    /// Abstract base for every organization; subclasses supply the job slots, the schedule and seat
    /// lookup, while this class owns stress, score, star rank, widget lifecycle, persistence of
    /// widget data and the map selection and breakable behaviour.
    /// </summary>
    public abstract class Organization : OrganizationBase, I_CommonGraphElement, IEventListener,
        I_FinancialUser, IBreakable, I_Selecteable, I_SelectableOctreeAgent, I_FollowableTarget, I_GetDataText
    {
        [NonSerialized] public FrameworkNs.Property<float> maintenanceCostByProperty = new();
        /// <summary>
        /// Added to efficiency at every star rank; OnInitOrganization replaces it with a fresh
        /// Property, so modifiers attached before initialization are discarded.
        /// </summary>
        [NonSerialized] public FrameworkNs.Property<float> efficiencyAddtion = new();
        [NonSerialized] public readonly FrameworkNs.Property<float> relationFactor = new() { RawValue = 1f };
        [NonSerialized] public readonly FrameworkNs.Property<float> favorFactor = new() { RawValue = 1f };
        
        /// <summary>
        /// Keyed by slot name and filled by the subclass in OnCollectJobSlot; every stress, score,
        /// red point and membership query walks this dictionary.
        /// </summary>
        protected Dictionary<string, JobSlot> jobSlotDict = new();
        private MapFacility mapFacility;
        [FormerlySerializedAs("Icon")] [SerializeField] private Sprite icon;
        [FormerlySerializedAs("BigIcon")] [SerializeField] private Sprite bigIcon;
        public OrganizationType type;
        public int priority;
        public List<OrganizationWidget> modules;
        public int MaxBuildCount = -1;
        [SerializeField] private float baseInfluence;
        [SerializeField] private float baseFacilityScore = 5f;
        public OrganizationEfficiencyType efficiencyType;
        [SerializeField] public bool lockDestroy;
        [SerializeField] public bool canSelect = true;
        [NonSerialized] protected Sprite customSetIcon;
        public bool isObsolete;
        [I18nText(true)] public FacilityOrganizationAgent BuildFacility;
        public bool ChildHoldAnyOrganization;
        public bool canChangeName;
        [OrganizationSelector] public List<long> ChildHoldOrganizations;

        public float organizationBlockSizeX = 200f;

        /// <summary>
        /// Lowest-priority schedule: UpdateSchedule and OnCharacterIdleFindJob use it only when
        /// neither the module-wide ScheduleOverWrider nor OverrideSchedule is set.
        /// </summary>
        public abstract ScheduleInstance Schedule { get; }
        public ScheduleInstance OverrideSchedule { get; set; }
        public bool HideLine { get; set; }
        public bool Folded { get; set; }

        public abstract InteractiveSlot GetSit(JobSlot jobSlot, CharacterEntity character);
        /// <summary>
        /// Must add the subclass's slots to jobSlotDict; CollectJobSlot clears the dictionary
        /// before calling it, then may assign fresh Ids to whatever was added.
        /// </summary>
        protected abstract void OnCollectJobSlot();

        /// <summary>
        /// Scratch modifiers that back GiveStressHistory and BearStressHistory, kept apart from the
        /// live GiveStress and BearStress so that opening the history view does not overwrite the
        /// values other organizations read.
        /// </summary>
        private ValueModifier giveStressHistory = new ValueModifier(true);
        private ValueModifier bearStressHistory = new ValueModifier(true);
        /// <summary>
        /// Stays false until the first CheckStarRank that has a facility, so that first run applies
        /// wall and ground even when the rank did not move.
        /// </summary>
        private bool isSetupStar;

        [NonSerialized] public Action OnScoreChanged;
        [NonSerialized] public Action OnStarRankChanged;
        public I18nText CustomEfficiencyI18nText;
        
        public string efficiencyTitle
        {
            get
            {
                // Looks up the display texts for this organization's efficiencyType in the global
                // text table; efficiencyDescription below reads the same entry.
                WorkEfficiencyText workEfficiencyText =
                    TextTable.GlobalTable
                        .organizationEfficiencyTextDict[efficiencyType];
                return workEfficiencyText.titleI18n.GetText();
            }
        }

        public string efficiencyDescription
        {
            get
            {
                WorkEfficiencyText workEfficiencyText =
                    TextTable.GlobalTable
                        .organizationEfficiencyTextDict[efficiencyType];
                return workEfficiencyText.descriptionI18n.GetText();
            }
        }
        
        /// <summary>
        /// Null both for a root node and when the parent is an OrganizationBase that is not an
        /// Organization.
        /// </summary>
        public Organization Parent => parent as Organization;

        /// <summary>
        /// True when any module is a Wonder; canBreak uses this, so a wonder can never be broken.
        /// </summary>
        public bool isWonder => TryGetModule(out Wonder _);
        public Sprite RawIcon
        {
            get => icon;
            set => icon = value;
        }

        public Sprite RawBigIcon
        {
            get => bigIcon;
            set => bigIcon = value;
        }

        public Sprite CustomIcon => customSetIcon;

        /// <summary>
        /// Priority is the raw icon when ignoreCustomIcon is set, else the custom icon if one was
        /// resolved, else the raw icon.
        /// </summary>
        public virtual Sprite GetIcon(bool ignoreCustomIcon = false)
        {
            if (ignoreCustomIcon)
                return icon;
            
            if (customSetIcon != null)
            {
                return customSetIcon;
            }

            return icon;
        }

        /// <summary>
        /// The same single custom icon also replaces the big icon; there is no separate custom big
        /// icon.
        /// </summary>
        public virtual Sprite GetBigIcon(bool ignoreCustomIcon = false)
        {
            if (ignoreCustomIcon)
                return bigIcon;
            
            if (customSetIcon != null)
            {
                return customSetIcon;
            }

            return bigIcon;
        }

        public string CustomSetIconName
        {
            get; 
            protected set;
        }
        
        /// <summary>
        /// Live values recomputed in OnUpdate; a parent's CalculateBearStress reads each child's
        /// GiveStress.Ability and BearStress.abilitySurplus from these fields.
        /// </summary>
        [NonSerialized] public ValueModifier GiveStress = new ValueModifier();
        [NonSerialized] public ValueModifier BearStress = new ValueModifier();
        /// <summary>
        /// Shown only for a node with a parent and a positive surplus on the give-stress modifier.
        /// </summary>
        public bool DisplayGiveStress => parent != null && GiveStress.abilitySurplus > 0;
        public bool DisplayStressBearStress => BearStress.Difficulty > 0;

        bool I_Selecteable.canSelect => canSelect;
        
        /// <summary>
        /// BaseGiveStressAddtion is null until OnInitOrganization creates it, so the base value
        /// alone is returned before then.
        /// </summary>
        public float totalBaseGiveStress
        {
            get
            {
                if (BaseGiveStressAddtion == null)
                {
                    return BaseGiveStress;
                }
                return BaseGiveStress + BaseGiveStressAddtion.Value;
            }
        }

        /// <summary>
        /// Returns 0 when the organization module does not exist yet. The root node scales its base
        /// by the game preset's difficulty factor; e.g. base 10, factor 1.5 and addition 2 give 17,
        /// while a non-root node with the same numbers gets 12.
        /// </summary>
        public float totalBaseBearStress
        {
            get
            {
                var organizationModule = Module<OrganizationModule>.Instance;
                if (organizationModule == null)
                    return 0;
                
                if (organizationModule.IsRoot(this))
                    return BaseBearStress * 
                           Module<GameModeModule>.Instance.GameStartParameter.Preset.ManageDifficultyFactor +
                           BaseBearStressAddtion.Value;
                
                return BaseBearStress + BaseBearStressAddtion.Value;
            }
        }

        public int StarRank { get; private set; }

        /// <summary>
        /// StarRank counts how many levels are met, so the current level sits at index StarRank -
        /// 1; e.g. StarRank 2 reads levels[1] and nextLevel reads levels[2].
        /// </summary>
        public OrganizationLevel currentLevel =>
            levels.GetValueSafe(StarRank - 1);

        public OrganizationLevel nextLevel =>
            levels.GetValueSafe(StarRank);

        /// <summary>
        /// Bounds are checked by hand here, giving null for StarRank below 2 or past the end of
        /// levels.
        /// </summary>
        public OrganizationLevel lastLevel
        {
            get
            {
                var index = StarRank - 2;
                if (index < 0 || index >= levels.Length)
                {
                    return null;
                }

                return levels[index];
            }
        }

        /// <summary>
        /// Requirement of the level at index StarRank, which is the one CheckStarRank tests next.
        /// </summary>
        public OrganizationPorperty NextLevelRequirement =>
            levels.ClampIndexGetValue(StarRank).requirement;

        /// <summary>
        /// Rank 0 has no level entry, so the factor falls back to 1.
        /// </summary>
        public float maintenanceFactor
        {
            get
            {
                if (StarRank <= 0)
                {
                    return 1;
                }

                return currentLevel.maintenanceCostFactor;
            }
        }

        /// <summary>
        /// Example: rank 2 with a level buff of 0.2 and an addition of 0.1 gives 1.3; at rank 0
        /// only 1 plus the addition remains.
        /// </summary>
        public float efficiency
        {
            get
            {
                if (StarRank <= 0)
                {
                    return 1 + efficiencyAddtion.Value;
                }

                return (1 + currentLevel.efficiencyBuff + efficiencyAddtion.Value);
            }
        }
        
        /// <summary>
        /// Used by CalculateBearStress to scale base bear stress for Manage-type organizations, and
        /// by the efficiency result below.
        /// </summary>
        public float efficiencyBuff
        {
            get
            {
                if (StarRank <= 0)
                {
                    return 0;
                }

                return currentLevel.efficiencyBuff;
            }
        }

        public float efficiencyResualt => GetefficiencyResualt();

        /// <summary>
        /// The pooled modifier goes back to the pool when the scope is disposed at method exit, so
        /// the result must be read before returning, as done here.
        /// </summary>
        private float GetefficiencyResualt()
        {
            using var scope = ValueModifierPool.Pool.TakeScope(); 
            GetefficiencyResualt(scope.Object);
            return scope.Object.ResultWithoutDeltaTime;
        }
        
        /// <summary>
        /// Builds the result as a base of 1 plus an efficiency term for the star buff, each
        /// labelled with a localized history entry for display.
        /// </summary>
        private void GetefficiencyResualt(ValueModifier valueModifier)
        {
            valueModifier.ResetAndInit(1, -1)?.AddHistory(Framework.I18nMgr.GetText("基础效率"), "");
            valueModifier.AppendEfficiencyTerm(efficiencyBuff)?.AddHistory(Framework.I18nMgr.GetText("星级增益"), "");
        }
        
        public float Satisfaction { get; set; }

        public MapFacility MapFacility => mapFacility;
        public Dictionary<string, JobSlot> JobSlotDict => jobSlotDict;

        /// <summary>
        /// Requires graph to be an OrganizationGraph; the direct cast throws for any other graph
        /// type.
        /// </summary>
        [ContextMenu(nameof(SetRootNode))]
        public void SetRootNode()
        {
            ((OrganizationGraph)graph).SetRootNode(this);
        }

        /// <summary>
        /// Set by InitWidgets to the last ClubWidget found among modules; isClub depends on it.
        /// </summary>
        public ClubWidget club { get; private set; }
        public bool isClub => club != null;

        public float BaseGiveStress;
        public float BaseBearStress;

        /// <summary>
        /// Non-serialized and created fresh in OnInitOrganization; totalBaseBearStress reads
        /// BaseBearStressAddtion without a null check, so it needs initialization first.
        /// </summary>
        [NonSerialized] public Property<int> BaseBearStressAddtion;
        [NonSerialized] public Property<int> BaseGiveStressAddtion;
        /// <summary>
        /// Extra supervision added to both give and bear stress, but only when at least one leader
        /// slot has a member.
        /// </summary>
        private int managePoint;

        [NonSerialized] public OrganizationStressState organizationStressState;

        [NonSerialized] public OrganizationScore OrganizationScore;

        public int ManagePoint
        {
            get { return managePoint; }
            // Negative assignments are clamped to 0.
            set { managePoint = Mathf.Max(value, 0); }
        }
        
        /// <summary>
        /// Recomputes into the scratch modifier on every access and includes the child debuff term,
        /// unlike OnUpdate; returns null outside play mode.
        /// </summary>
        public ValueModifier GiveStressHistory
        {
            get
            {
                if (!Application.isPlaying)
                {
                    return null;
                }

                CalculateGiveStress(giveStressHistory, true);
                return giveStressHistory;
            }
        }

        /// <summary>
        /// Recomputed on every access, same as GiveStressHistory above.
        /// </summary>
        public ValueModifier BearStressHistory
        {
            get
            {
                if (!Application.isPlaying)
                {
                    return null;
                }

                CalculateBearStress(bearStressHistory);
                return bearStressHistory;
            }
        }

        /// <summary>
        /// Builds this node's give stress from the rounded base value, then the rounded difficulty
        /// of each staffed regulator or upManagementStress slot, then managePoint when a leader
        /// slot is staffed, then the optional debuff. Example: base 3.4 gives 3, a staffed
        /// regulator slot of difficulty 2.6 gives 3, and managePoint 2 makes 8.
        /// </summary>
        public virtual void CalculateGiveStress(ValueModifier giveStress, bool appendChildDebuff = true)
        {
            giveStress.ResetAndInit(0, -1)?.AddHistory("", null);
            // Without a built facility only the base value is recorded, under a different history
            // label, and slot terms are skipped.
            if (mapFacility == null)
            {
                giveStress.AppendAdditionTerm(Mathf.RoundToInt(totalBaseGiveStress))?.AddHistory(
                    Framework.I18nMgr.GetText("设施未建造"), null);
                return;
            }

            giveStress.AppendAdditionTerm(Mathf.RoundToInt(totalBaseGiveStress))?.AddHistory(
                Framework.I18nMgr.GetText("设施管理难度"), null);
            foreach ((string _, var value) in jobSlotDict)
            {
                if (value.isRegulator || value.upManagementStress)
                {
                    // Difficulty is recalculated before being read even for empty slots, but only
                    // slots with members add a term.
                    value.CalculatemanagementDifficulty();
                    if (value.MemberCount != 0)
                        giveStress.AppendAdditionTerm(Mathf.RoundToInt(value.ManagementDifficulty))
                            ?.AddHistory(value.GetJobSlotName(), null);
                }
            }
            
            // The pooled list returns to the pool when the scope ends at method exit.
            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots); 
            GetLeaderJobSlots(jobSlots); 
            // Supervision points count only when some leader slot actually has a member.
            if (managePoint > 0)
            {
                var have = false;
                for (int i = 0; i < jobSlots.Count; ++i)
                {
                    if (jobSlots[i].GetMembers().Count > 0)
                    {
                        have = true;
                        break;
                    }
                }

                if (have)
                {
                    giveStress.AppendAdditionTerm(managePoint)?.AddHistory(Framework.I18nMgr.GetText("上级额外监管"),
                        null);
                }
            }
            
            // 添加设施异常传递压力
            if (appendChildDebuff)
            {
                // Adds this node's own bear-stress deficit (ChildManageDebuff); OnUpdate passes
                // false, so only GiveStressHistory shows this term.
                giveStress.AppendAdditionTerm(ChildManageDebuff)?.AddHistory(Framework.I18nMgr.GetText("管理异常"),
                    null);
            }
        }

        /// <summary>
        /// Magnitude of a negative bear-stress surplus, rounded, and 0 when the surplus is zero or
        /// more; e.g. a surplus of -3.6 gives 4.
        /// </summary>
        public int ChildManageDebuff => Mathf.RoundToInt(Mathf.Abs(Mathf.Min(BearStress.abilitySurplus, 0)));

        /// <summary>
        /// Ability side: staffed leader slots, supervision points, the principal widget and the
        /// base bear stress. Difficulty side: non-regulator slots plus what children pass up.
        /// CheckStressState compares the two through Difficulty and abilitySurplus.
        /// </summary>
        public virtual void CalculateBearStress(ValueModifier bearStress)
        {
            bearStress.ResetAndInit(0, -1)?.AddHistory("", null);

            var anyManager = false;
            
            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots);
            
            GetLeaderJobSlots(jobSlots);
            foreach (var jobSlot in jobSlots)
            {
                // Ability is recalculated for every leader slot, but only staffed slots add a term
                // and set anyManager.
                jobSlot.CalculateManagementAbility();

                if (jobSlot.MemberCount > 0)
                {
                    anyManager = true;
                    bearStress.AppendAdditionTerm(Mathf.RoundToInt(jobSlot.ManagementAbility))
                        ?.AddHistory(jobSlot.GetJobSlotName(), null);
                }
            }

            
            // Supervision points need a staffed leader slot, matching the rule in
            // CalculateGiveStress.
            if (anyManager && managePoint > 0)
            {
                bearStress.AppendAdditionTerm(managePoint)?.AddHistory(Framework.I18nMgr.GetText("上级额外监管"),
                    null);
            }

            // Applied whether or not any leader slot is staffed.
            if (TryGetModule(out PrincipalPowerWidget principalPowerWidget))
            {
                bearStress.AppendAdditionTerm(principalPowerWidget.modifyValue)?.AddHistory(Framework.I18nMgr.GetText("行业辅助监管"), null);
            }
            
            if (anyManager)
            {
                if (efficiencyType == OrganizationEfficiencyType.Manage)
                {
                    // Manage-type organizations boost base bear stress by their star buff; e.g.
                    // base 10 with buff 0.5 adds 15 instead of 10.
                    bearStress
                        .AppendAdditionTerm(
                            Mathf.RoundToInt(totalBaseBearStress * (1 + efficiencyBuff)))
                        ?.AddHistory(
                            Framework.I18nMgr.GetText("设施管理能力"), null);
                }
                else
                {
                    bearStress.AppendAdditionTerm(Mathf.RoundToInt(totalBaseBearStress))
                        ?.AddHistory(Framework.I18nMgr.GetText("设施管理能力"), null);
                }
            }
            else
            {
                // A zero term is recorded so the history still shows why there is no base ability.
                bearStress.Add0Term(Framework.I18nMgr.GetText("无管理人员"), null);
            }
            
            // Every slot that is neither a regulator nor flagged noManagementStress adds its
            // rounded difficulty, with no member-count check here.
            foreach ((string _, var value) in jobSlotDict)
            {
                if (value.isRegulator || value.noManagementStress)
                {
                    continue;
                }

                value.CalculatemanagementDifficulty();
                bearStress.AddDifficulty(Mathf.RoundToInt(value.ManagementDifficulty))
                    ?.AddHistory(value.GetJobSlotName(), null);
            }

            // Reads the values each child stored during its own last OnUpdate; nothing in this
            // method recomputes the children.
            var giveStress = 0f;
            var deBuff = 0f;

            // 需要的压力值 和 管理异常补偿值
            if (childs != null)
            {
                foreach (Organization child in childs)
                {
                    // Null children are skipped; each remaining child adds its give-stress ability
                    // and the size of its negative bear surplus, e.g. a surplus of -2 adds 2 to
                    // deBuff.
                    if (child != null && child.GiveStress != null)
                    {
                        var d = Mathf.Abs(Mathf.Min(child.BearStress.abilitySurplus, 0));
                        giveStress += child.GiveStress.Ability;
                        deBuff += d;
                    }
                }

                // Both child terms are added, even when zero, whenever childs exists.
                bearStress.AddDifficulty(Mathf.RoundToInt(giveStress))?.AddHistory(
                    Framework.I18nMgr.GetText("下属设施管理难度总和"), null);
                bearStress.AddDifficulty(Mathf.RoundToInt(deBuff))?.AddHistory(
                    Framework.I18nMgr.GetText("下级管理传递压力"), null);
            }
        }

        /// <summary>
        /// Takes the base state from BearStress, lets any crashed leader member force 失控, then
        /// updates per-slot red points. On a state change it fires the recovery hooks,
        /// OnStressChange and the new state's setter, and in every case it finishes by
        /// recalculating the score.
        /// </summary>
        private void CheckStressState()
        {
            var nowState = OrganizationStressState.管理正常;
            // Zero difficulty wins over every surplus check, so a node with nothing to manage
            // counts as 托管 before the crash loop runs.
            if (BearStress.Difficulty == 0)
            {
                nowState = OrganizationStressState.托管;
            }
            else if (BearStress.abilitySurplus >= 0)
            {
                nowState = OrganizationStressState.管理正常;
            }
            else
            {
                nowState = OrganizationStressState.管理压力超负荷;
            }

            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots);
                
            GetLeaderJobSlots(jobSlots);
            if (jobSlots.Count > 0)
            {
                var stressError = BearStress.abilitySurplus < 0;
                foreach (var job in jobSlots)
                {
                    var crashes = false;
                    var characterEntities = job.GetMembers();
                    for (var i = 0; i < characterEntities.Count; i++)
                    {
                        CharacterEntity characterEntity = characterEntities[i];
                        if (characterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress, out WorkStress workStress)
                            && workStress.isCrashes)
                        {
                            nowState = OrganizationStressState.失控;
                            crashes = true;
                        }
                    }

                    // Handlers are created once per slot with keys that embed the organization and
                    // slot Ids; the crash point is set when any member crashed, and the exception
                    // warning only when none crashed but the surplus is negative.
                    job.ManageCrashesRedPointHandler ??= new RedPointHandler(TypeRedPoint.Important,
                        "Organization.State.{0}.1.Manage.{1}.Crashes",
                        Id, job.Id);
                    job.ManageCrashesRedPointHandler.Set = crashes;
                    
                    job.ManageExceptionsRedPointHandler ??= new RedPointHandler(TypeRedPoint.Warning,
                        "Organization.State.{0}.1.Manage.{1}.Exceptions",
                        Id, job.Id);
                    job.ManageExceptionsRedPointHandler.Set = !crashes && stressError;
                }
            }

            // The new state is stored before any notification, so handlers already see it.
            var preState = organizationStressState;
            organizationStressState = nowState;

            if (nowState != preState)
            {
                // Recovery hooks fire only for transitions straight to 管理正常; e.g. going from 失控 to
                // 托管 calls no crash-recovery hook.
                switch (preState)
                {
                    case OrganizationStressState.管理压力超负荷:
                        if (nowState == OrganizationStressState.管理正常)
                        {
                            Module<OrganizationModule>.Instance.OrganizationStressSubModule.SetStressRecover(this);
                        }

                        break;
                    case OrganizationStressState.失控:
                        if (nowState == OrganizationStressState.管理正常)
                        {
                            Module<OrganizationModule>.Instance.OrganizationStressSubModule.SetStressCrashRecover(this);
                        }

                        break;
                }

                Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressChange?.Invoke(this);
                switch (nowState)
                {
                    case OrganizationStressState.托管:
                        Module<OrganizationModule>.Instance.OrganizationStressSubModule.SetManaged(this);
                        break;
                    case OrganizationStressState.管理正常:
                        Module<OrganizationModule>.Instance.OrganizationStressSubModule.SetStressNormal(this);
                        break;
                    case OrganizationStressState.管理压力超负荷:
                        Module<OrganizationModule>.Instance.OrganizationStressSubModule.SetStressOverflow(this);
                        break;
                    case OrganizationStressState.失控:
                        Module<OrganizationModule>.Instance.OrganizationStressSubModule.SetStressCrash(this);
                        break;
                }
            }
            
            // Runs on every check, so the score is rebuilt once per OnUpdate as well as on
            // facility events.
            CalculateScore();
        }

        /// <summary>
        /// Appends without clearing; every caller here passes a freshly pooled list. By default
        /// leaders are the regulator slots, and subclasses may override this.
        /// </summary>
        public virtual void GetLeaderJobSlots(List<JobSlot> jobSlots)
        {
            foreach (KeyValuePair<string, JobSlot> keyValuePair in jobSlotDict)
            {
                if (keyValuePair.Value.isRegulator)
                {
                    jobSlots.Add(keyValuePair.Value);
                }
            }
        }

        /// <summary>
        /// A slot loses its NoMember warning when it is ability-capable and is optional, has no
        /// capacity or has a member; otherwise the warning is added. E.g. a necessary slot with
        /// capacity 2 and no members, or any slot that is not ability-capable, gets the warning.
        /// </summary>
        public override void RefreshRedPoints()
        {
            base.RefreshRedPoints();
            
            foreach (JobSlot jobSlot in jobSlotDict.Values)
            {
                if (jobSlot.isAbilityCapable
                    && (!jobSlot.nessary || jobSlot.Capacity <= 0 || jobSlot.MemberCount > 0))
                {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "Organization.State.{0}.1.NoMember.{1}", Id, jobSlot.Id);
                    continue;
                }

                RedPointHelper.AddUnqiueRedPointWarning(Singleton<RedPointManager>.Instance,
                    "Organization.State.{0}.1.NoMember.{1}",
                    Id, jobSlot.Id);
            }
        }

        protected override void ClearRedPoints()
        {
            base.ClearRedPoints();
            // The organization-level key is the prefix of the per-slot keys used in
            // RefreshRedPoints and CheckStressState.
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "Organization.State.{0}", Id);
        }

        public override void RefreshInstanceName()
        {
            base.RefreshInstanceName();
            
            // Copies the instance name into BuildFacility's name override, which SetMapFacility
            // pushes to the map facility when valid.
            BuildFacility.overwriteNameI18n = new I18nText { Value = InstanceName };
        }

        /// <summary>
        /// Averages member satisfaction over all slots; e.g. members at 60 and 80 give 70, and no
        /// members give 0.
        /// </summary>
        public void CalculateSatisfaction()
        {
            float totalSatisfaction = 0;
            var peopleCount = 0;
            
            foreach ((string _, JobSlot jobSlot) in jobSlotDict)
            {
                var members = jobSlot.GetMembers();
                var count = members.Count;
                
                for (var i = 0; i < count; ++i)
                {
                    var member = members[i];

                    totalSatisfaction += member.CharacterInfo.Satisfaction;
                    peopleCount++;
                }
            }

            Satisfaction = peopleCount > 0 ? totalSatisfaction / peopleCount : 0;
        }
        
        public override void OnUpdate()
        {
            // Bear stress is computed first, without the child debuff on give stress, and
            // CheckStressState must come after both because it reads BearStress.
            CalculateBearStress(BearStress);
            CalculateGiveStress(GiveStress, false);
            
            // 计算一些东西的，不能删
            CheckStressState();
        }

        /// <summary>
        /// The same list is refilled and returned on every call, so a caller holding it sees it
        /// change on the next call.
        /// </summary>
        private List<CharacterEntity> debugResult = new (); 
        public List<CharacterEntity> GetMembers()
        {
            GetMembers(debugResult);
            return debugResult;
        }

        public void GetMembers(List<CharacterEntity> characterEntities)
        {
            // Clears the target first, so the list passed in ends up holding only this
            // organization's members.
            characterEntities.Clear();
            
            foreach (KeyValuePair<string, JobSlot> keyValuePair in jobSlotDict)
            {
                var jobSlot = keyValuePair.Value;
                var members = jobSlot.GetMembers();
                var count = members.Count;
                for (var i = 0; i < count; ++i)
                {
                    var member = members[i];
                    characterEntities.Add(member);
                }
            }
        }
        
        public bool CheckHaveJob(string slotName)
        {
            return jobSlotDict.ContainsKey(slotName);
        }

        public bool TryGetJobSlot(string slotName, out JobSlot jobSlot)
        {
            // Guards against a null key, which a Dictionary lookup would reject with an exception.
            if (string.IsNullOrEmpty(slotName))
            {
                jobSlot = null;
                return false;
            }

            return jobSlotDict.TryGetValue(slotName, out jobSlot);
        }

        /// <summary>
        /// Returns false when the slot exists but is not of type T.
        /// </summary>
        public bool TryGetJobSlot<T>(string slotName, out T jobSlot) where T : JobSlot
        {
            if (string.IsNullOrEmpty(slotName))
            {
                jobSlot = default;
                return false;
            }

            if (jobSlotDict.TryGetValue(slotName, out JobSlot raw))
            {
                jobSlot = raw as T;
                return jobSlot != null;
            }

            jobSlot = null;
            return false;
        }

        /// <summary>
        /// No-op when the state already matches; OnStart and OnEnd flip isEnable and handle
        /// subscriptions, then the map selection is refreshed if this node is selected.
        /// </summary>
        public virtual void SetEnable(bool enable)
        {
            if (isEnable == enable)
            {
                return;
            }

            if (enable)
            {
                OnStart();
                Module<OrganizationModule>.Instance.OnOrganizationOpen?.Invoke(this);
            }
            else
            {
                OnEnd();
                Module<OrganizationModule>.Instance.OnOrganizationClose?.Invoke(this);
            }

            Module<MapModule>.Instance.MapSelecterSubModule.ReselectIfSelect(this);
        }

        /// <summary>
        /// Detaches the old facility first; passing null just unlinks it. A valid BuildFacility
        /// name override is pushed to the new facility.
        /// </summary>
        public void SetMapFacility(MapFacility newMapFacility)
        {
            if (mapFacility != null)
            {
                mapFacility.SetOrganization(null);
            }

            mapFacility = newMapFacility;
            if (mapFacility == null)
            {
                return;
            }

            mapFacility.SetOrganization(this);
            if (BuildFacility != null && BuildFacility.overwriteNameI18n.IsValid)
            {
                mapFacility.SetFacilityName(BuildFacility.overwriteNameI18n);
            }
        }

        /// <summary>
        /// Order matters: fresh Properties, slot collection (new Ids for a new organization), slot
        /// registration, widget init and red points, which need the slots. Then facility events,
        /// the custom icon by stored name and unlocking the first listed wall, or the single
        /// wallID.
        /// </summary>
        protected override void OnInitOrganization(bool newOrganization)
        {
            base.OnInitOrganization(newOrganization);
            
            efficiencyAddtion = new();
            BaseBearStressAddtion = new();
            BaseGiveStressAddtion = new();
            CollectJobSlot(newOrganization);
            InitJobSlot();
            InitWidgets();
            RefreshRedPoints();
            
            EventHelper.Register<MapLogicEvent, FacilityDetailChangedEA>(this, MapLogicEvent.OnFacilityDetailChanged, OnFacilityChangedToCalcScore);
            EventHelper.Register<MapLogicEvent, FacilityOperationProgressChangedEA>(this, MapLogicEvent.OnFacilityOperationProgressChanged, OnFacilityChangedToCalcScore);

            customSetIcon = Module<OrganizationModule>.Instance.GetIconByName(CustomSetIconName);
            
            if (mapFacility != null)
            {
                if (mapFacility.Facility.wallIDList != null && mapFacility.Facility.wallIDList.Length > 0)
                {
                    Module<SchoolModule>.Instance.UnlockWall(mapFacility.Facility.wallIDList[0], newOrganization);
                }
                else
                {
                    Module<SchoolModule>.Instance.UnlockWall(mapFacility.Facility.wallID, newOrganization);
                }
            }
        }

        /// <summary>
        /// Subscribes to real-time seconds, scores, starts each module and runs necessity and
        /// ability checks on every slot.
        /// </summary>
        protected virtual void OnStart()
        {
            isEnable = true;
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);

            CalculateScore();
            
            if (modules != null)
            {
                foreach (OrganizationWidget module in modules)
                {
                    module?.Start();
                }
            }

            foreach (JobSlot jobSlot in jobSlotDict.Values)
            {
                if (jobSlot.nessary)
                {
                    jobSlot.NessaryCheck();
                }

                jobSlot.CheckAbilityCapable();
            }
        }

        /// <summary>
        /// Null entries are logged with the organization name but kept in the list; other loops
        /// skip them.
        /// </summary>
        private void InitWidgets()
        {
            if (modules != null)
            {
                foreach (OrganizationWidget module in modules)
                {
                    if (module != null)
                    {
                        module.Init(this);
                    }
                    else
                    {
                        Debug.LogError("设施模块丢失："+name);
                    }
                    if(module is ClubWidget clubWidget)
                    {
                        club = clubWidget;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores events for other facilities by comparing instance ids.
        /// </summary>
        private void OnFacilityChangedToCalcScore(FacilityEA args)
        {
            if (mapFacility != null && args.FailityInstanceId == mapFacility.InstanceId)
            {
                CalculateScore();
            }
        }

        /// <summary>
        /// Rebuilds organizationPorperty from the room's furniture, runs all five sub-scores and
        /// stores the total as level points. Only when a sub-score changed does it raise
        /// OnScoreChanged and recheck the star rank; tips need showtip and an enabled organization.
        /// </summary>
        private void CalculateScore(bool showtip = true)
        {
            organizationPorperty.Clear();
            if (MapFacility?.Room is {FurnitureInstances: { } furnitureInstances } && furnitureInstances.Count > 0)
            {
                foreach (FurnitureInstance furnitureInstance in furnitureInstances)
                {
                    if (furnitureInstance != null)
                    {
                        organizationPorperty += furnitureInstance.GetOrganizationPorperty();
                    }
                }
            }

            // Each check is stored before testing, so every sub-score is updated even when an
            // earlier one already changed; a chained || would stop at the first change.
            bool checkSizeScore = CheckSizeScore();
            bool checkBeautifulScore = CheckBeautifulScore();
            bool checkBrightnessScore = CheckBrightnessScore();
            bool checkFunctionScore = CheckFunctionScore();
            bool checkManageScore = CheckManageScore();

            organizationPorperty.LevelPoints = OrganizationScore.Total;
            
            if (!checkSizeScore
                && !checkBeautifulScore
                && !checkBrightnessScore
                && !checkFunctionScore
                && !checkManageScore)
            {
                return;
            }
            
            OnScoreChanged?.Invoke();
            CheckStarRank(showtip && isEnable);

            Module<SchoolModule>.Instance?.purpleStarUpdateFlag.SetDirty();
        }

        /// <summary>
        /// Scores 5 when the room occupies at least the facility minimum, else 0; e.g. a minimum of
        /// 4 with 3 occupied gives 0, and with no facility both counts are 0, so it scores 5.
        /// Returns whether the stored value changed.
        /// </summary>
        private bool CheckSizeScore()
        {
            var sizeScore = 0;
            var nowOccupyCount = 0;
            var minRequirementOccupyCount = 0;
            var maxRequirementOccupyCount = 0;
            if (MapFacility != null)
            {
                nowOccupyCount = MapFacility.Room.Occupy.Count;
                minRequirementOccupyCount = MapFacility.Facility.MinOccupy;
                maxRequirementOccupyCount = MapFacility.Facility.MaxOccupy;
            }

            if (nowOccupyCount >= minRequirementOccupyCount)
            {
                sizeScore = 5;
            }

            if (OrganizationScore.SizeScore != sizeScore)
            {
                OrganizationScore.SizeScore = sizeScore;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Without a beauty condition the previous score is left untouched and no change is
        /// reported; otherwise the first item of the condition's score is used.
        /// </summary>
        private bool CheckBeautifulScore()
        {
            var beautifulScore = 0;
            BeautifulNeeded beautifulNeeded = null;
            if (MapFacility != null)
            {
                beautifulNeeded = MapFacility.OperatingConditionsInstance.FirstT<BeautifulNeeded>();
            }

            if (beautifulNeeded == null)
            {
                return false;
            }

            var score = beautifulNeeded.GetScore();
            beautifulScore = score.Item1;

            // Only a different value is stored and reported, so CalculateScore can skip its events
            // when nothing moved.
            if (OrganizationScore.BeautifulScore != beautifulScore)
            {
                OrganizationScore.BeautifulScore = beautifulScore;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same pattern as CheckBeautifulScore, using the brightness condition.
        /// </summary>
        private bool CheckBrightnessScore()
        {
            var brightnessScore = 0;
            BrightnessNeeded brightnessNeeded = null;
            if (MapFacility != null)
            {
                brightnessNeeded = MapFacility.OperatingConditionsInstance.FirstT<BrightnessNeeded>();
            }

            if (brightnessNeeded == null)
            {
                return false;
            }

            var score = brightnessNeeded.GetScore();
            brightnessScore = score.Item1;

            if (OrganizationScore.BrightnessScore != brightnessScore)
            {
                OrganizationScore.BrightnessScore = brightnessScore;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors the facility's LevelPoint; without a facility the old value stays.
        /// </summary>
        private bool CheckFunctionScore()
        {
            if (MapFacility != null && OrganizationScore.FunctionScore != MapFacility.LevelPoint)
            {
                OrganizationScore.FunctionScore = MapFacility.LevelPoint;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Each leader slot contributes the count of members whose WorkStress exists and is not
        /// crashed, times the slot's ScoreProvided. E.g. 3 members with one crashed and
        /// ScoreProvided 2 give 4; members without WorkStress add nothing.
        /// </summary>
        private bool CheckManageScore()
        {
            var manageScore = 0;
            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots);
            GetLeaderJobSlots(jobSlots);
            foreach (var jobSlot in jobSlots)
            {
                var characterEntities = jobSlot.GetMembers();
                var score = 0;
                for (var i = 0; i < characterEntities.Count; i++)
                {
                    CharacterEntity characterEntity = characterEntities[i];
                    WorkStress workStress = characterEntity.GetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress);
                    if (workStress is {isCrashes: false})
                    {
                        score++;
                    }
                }
                var providedScore = score * jobSlot.ScoreProvided;
                manageScore += providedScore;
            }
            if (OrganizationScore.ManageScore != manageScore)
            {
                OrganizationScore.ManageScore = manageScore;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recounts the rank from 0, stepping while each next level's requirement is met, so it
        /// stops at the first unmet level. E.g. levels 0 and 1 met and level 2 unmet gives rank 2,
        /// even if level 3 would pass.
        /// </summary>
        private void CheckStarRank(bool showtip = true)
        {
            if (mapFacility == null)
            {
                return;
            }

            var originalStarRank = StarRank;
            StarRank = 0;
            
            int levelLength = levels?.Length ?? 0;

            while (StarRank < levelLength &&
                   organizationPorperty.MeetLevelRequirement(levels![StarRank].requirement))
            {
                StarRank++;
            }

            // Unchanged ranks return early after the first setup, skipping events and the wall and
            // ground refresh.
            if (StarRank == originalStarRank && isSetupStar)
            {
                return;
            }

            isSetupStar = true;
            Module<OrganizationModule>.Instance.HaveJobChanged = true;
            if (StarRank > originalStarRank)
            {
                mapFacility.OnFacilityLevelUp();
                // The upgrade tip needs showtip, no load or archive processing, and more than 5 of
                // the loading manager's StartGameTime.
                if (showtip 
                    && Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive == false 
                    && Singleton<GameLoadingManager>.Instance.StartGameTime > 5f)
                {
                    CommonMessageBox.NewSoftMessageBoxV2(
                        Framework.I18nMgr.GetText("设施升级"),
                        Framework.I18nMgr.GetFormartText("设施：星级提升", "{0}已达到{1}星", GetName(),
                            StarRank),
                        GetIcon());
                }

                OnStarRankChanged?.Invoke();
                Module<OrganizationModule>.Instance.OnOrganizationRankChanged?.Invoke(this);
            }
            else if (StarRank < originalStarRank)
            {
                mapFacility.OnFacilityLevelDown();
                OnStarRankChanged?.Invoke();
            }

            // The wall is chosen by indexing the list with StarRank, so rank 0 uses entry 0,
            // matching OnInitOrganization. Ranks past the list use the single wallID without
            // unlocking it, and a positive overwrideWallID replaces the choice.
            int[] wallIDList = mapFacility.Facility.wallIDList;
            int[] groundIDList = mapFacility.Facility.groundIDList;
            var wallID = mapFacility.Room.RoomWallID;
            if (wallIDList is {Length: > 0})
            {
                if (wallIDList.IsValidIndex(StarRank))
                {
                    Module<SchoolModule>.Instance.UnlockWall(wallIDList[StarRank], showtip);
                    wallID = wallIDList[StarRank];
                }
                else
                {
                    wallID = mapFacility.Facility.wallID;
                }
            }
            else
            {
                Module<SchoolModule>.Instance.UnlockWall(mapFacility.Facility.wallID, showtip);
                wallID = mapFacility.Facility.wallID;
            }

            if (mapFacility.overwrideWallID > 0)
            {
                wallID = mapFacility.overwrideWallID;
            }

            mapFacility.Room.SetWallID(wallID);

            // Ground follows the same rules as the wall: list entry by rank, single groundID
            // fallback, and a positive override wins.
            var insideGroundID = mapFacility.Room.inSideGroundID;
            if (groundIDList is {Length: > 0})
            {
                if (groundIDList.IsValidIndex(StarRank))
                {
                    Module<SchoolModule>.Instance.UnlockGround(groundIDList[StarRank], showtip);
                    insideGroundID = groundIDList[StarRank];
                }
                else
                {
                    insideGroundID = mapFacility.Facility.groundID;
                }
            }
            else
            {
                Module<SchoolModule>.Instance.UnlockGround(mapFacility.Facility.groundID, showtip);
                insideGroundID = mapFacility.Facility.groundID;
            }

            if (mapFacility.overwrideGroundID > 0)
            {
                insideGroundID = mapFacility.overwrideGroundID;
            }

            mapFacility.Room.SetInsideGroundID(insideGroundID);
            Module<OrganizationModule>.Instance.TriggerOrganizationStarChanged(StarRank);
        }
        
        /// <summary>
        /// Mirror of OnStart: clears isEnable, drops the time subscription and ends every non-null
        /// module.
        /// </summary>
        protected virtual void OnEnd()
        {
            isEnable = false;
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);

            if (modules != null)
            {
                foreach (OrganizationWidget module in modules)
                {
                    if (module != null)
                    {
                        module.End();
                    }
                }
            }
        }

        protected override void OnReleaseOrganization()
        {
            // Unregisters the facility events, disables, releases widgets and then job slots,
            // clears red points, and clears broken data only for a broken organization.
            base.OnReleaseOrganization();
            EventHelper.Unregister<MapLogicEvent, FacilityDetailChangedEA>(this,
                MapLogicEvent.OnFacilityDetailChanged, OnFacilityChangedToCalcScore);
            EventHelper.Unregister<MapLogicEvent, FacilityOperationProgressChangedEA>(this,
                MapLogicEvent.OnFacilityOperationProgressChanged, OnFacilityChangedToCalcScore);

            SetEnable(false);
            ReleaseWidgets();
            ReleaseJobSlot();
            ClearRedPoints();
            if (isBroken)
            {
                this.ClearBrokenData();
            }
        }
        
        private void CollectJobSlot(bool newId)
        {
            // Cleared before the subclass fills it, so re-initialization never keeps stale slots.
            JobSlotDict.Clear();
            OnCollectJobSlot();
            if (newId)
            {
                // A new organization gets a fresh unique Id per slot; otherwise the Ids set during
                // collection are kept.
                foreach ((string _, JobSlot jobSlot) in jobSlotDict)
                {
                    jobSlot.Id = Utilities.NewUniqueLongId();
                }
            }
        }

        /// <summary>
        /// Unhooks and unregisters the slot and clears its NoMember red point while jobSlot.Id
        /// still holds the old value, since the key embeds it. Then it re-registers and re-hooks
        /// under the new Id; equal Ids return at once.
        /// </summary>
        protected void SetJobSlotId(JobSlot jobSlot, long id)
        {
            if (jobSlot.Id == id)
            {
                return;
            }

            jobSlot.OnMemberChanged -= OnJobChanged;
            Module<OrganizationModule>.Instance.UnregisterJobSlot(jobSlot);

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,"Organization.State.{0}.1.NoMember.{1}", Id, jobSlot.Id);
            
            jobSlot.Id = id;
            jobSlot.SetOrganization(this);
            Module<OrganizationModule>.Instance.RegisterJobSlot(jobSlot);
            jobSlot.OnMemberChanged += OnJobChanged;
        }

        public event Action onJobChanged;
        
        /// <summary>
        /// Any slot membership change notifies listeners and refreshes the NoMember red points.
        /// </summary>
        private void OnJobChanged()
        {
            onJobChanged?.Invoke();
            RefreshRedPoints();
        }

        private void InitJobSlot()
        {
            foreach (KeyValuePair<string, JobSlot> keyValuePair in jobSlotDict)
            {
                JobSlot jobSlot = keyValuePair.Value;
                jobSlot.SetOrganization(this);
                Module<OrganizationModule>.Instance.RegisterJobSlot(jobSlot);
                // Removing before adding keeps exactly one subscription if initialization runs
                // again on the same slot.
                jobSlot.OnMemberChanged -= OnJobChanged;
                jobSlot.OnMemberChanged += OnJobChanged;
            }
        }

        private void ReleaseJobSlot()
        {
            foreach (KeyValuePair<string, JobSlot> keyValuePair in jobSlotDict)
            {
                JobSlot jobSlot = keyValuePair.Value;
                jobSlot.OnMemberChanged -= OnJobChanged;
                Module<OrganizationModule>.Instance.UnregisterJobSlot(jobSlot);
            }
        }

        /// <summary>
        /// Each release sits in its own try block, so one failing widget does not stop the rest.
        /// </summary>
        private void ReleaseWidgets()
        {
            if (modules == null)
            {
                return;
            }

            foreach (OrganizationWidget module in modules)
            {
                try
                {
                    module?.Release();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Remembers that the last tick fell in rest time, so the first tick after rest can reset
        /// the module clock.
        /// </summary>
        private bool oldIsRest;
        
        /// <summary>
        /// Does nothing without a facility or during rest. Leaving rest resets lastTime to 0 so
        /// UpdateModules re-bases instead of delivering the whole rest period as one delta, and
        /// schedule and modules fail independently.
        /// </summary>
        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            if (mapFacility == null)
            {
                return;
            }
            
            if (Module<TimeModule>.Instance.IsRest)
            {
                oldIsRest = true;
                return;
            }
            
            if (oldIsRest)
            {
                oldIsRest = false;
                lastTime = 0;
            }

            try
            {
                UpdateSchedule(cur);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                UpdateModules();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// -1 marks that no tick has run yet; any value of 0 or less makes the next UpdateModules
        /// re-base, giving a delta of 0.
        /// </summary>
        private float lastTime = -1;

        private void UpdateModules()
        {
            if (lastTime <= 0)
            {
                lastTime = Module<TimeModule>.Instance.totalTime;
            }


            // Example: totalTime 120 after a last value of 118 passes 2 to every module.
            var deltaTime = Module<TimeModule>.Instance.totalTime - lastTime;
            lastTime = Module<TimeModule>.Instance.totalTime;
            
            if (modules == null)
            {
                return;
            }

            var count = modules.Count;
            for (var i = 0; i < count; i++)
            {
                var module = modules[i];
                if (module != null)
                {
                    try
                    {
                        module.Update(deltaTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// The module-wide overwriter takes priority over OverrideSchedule, which takes priority
        /// over Schedule; only the first present one evaluates events and schedule.
        /// </summary>
        private void UpdateSchedule(int cur)
        {
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider != null)
            {
                Module<OrganizationModule>.Instance.ScheduleOverWrider.EvaluateEvent(cur, this, null, true);
                Module<OrganizationModule>.Instance.ScheduleOverWrider.EvaluateScheduleFromOrganization(
                    cur, this, true);
            }
            else if (OverrideSchedule != null)
            {
                OverrideSchedule.EvaluateEvent(cur, this, null, true);
                OverrideSchedule.EvaluateScheduleFromOrganization(cur, this, true);
            }
            else if (Schedule != null)
            {
                Schedule.EvaluateEvent(cur, this, null, true);
                Schedule.EvaluateScheduleFromOrganization(cur, this, true);
            }
        }

        /// <summary>
        /// Allocates a new list per call; the overload below lets callers reuse one.
        /// </summary>
        public List<(CharacterBehaviourGroupV2, float)> OnCharacterIdleFindJob(CharacterEntity character, JobSlot slot)
        {
            List<(CharacterBehaviourGroupV2, float)> result = new List<(CharacterBehaviourGroupV2, float)>();
            OnCharacterIdleFindJob(result, character, slot);
            return result;
        }

        /// <summary>
        /// Uses the time module's DayTime to pick the current block, with the same priority as
        /// UpdateSchedule.
        /// </summary>
        public virtual void OnCharacterIdleFindJob(
            List<(CharacterBehaviourGroupV2, float)> result,
            CharacterEntity character, JobSlot slot)
        {
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider != null)
            {
                Module<OrganizationModule>.Instance.ScheduleOverWrider.GetCurrentBlock(result,
                    Module<TimeModule>.Instance.DayTime, slot);
            }
            else if (OverrideSchedule != null)
            {
                OverrideSchedule.GetCurrentBlock(result, Module<TimeModule>.Instance.DayTime, slot);
            }
            else if (Schedule != null)
            {
                Schedule.GetCurrentBlock(result, Module<TimeModule>.Instance.DayTime, slot);
            }
        }
        
        public virtual void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            if (modules == null)
            {
                return;
            }

            foreach (OrganizationWidget module in modules)
            {
                if (module != null)
                {
                    module.GetInspectorWidgetProviders(inspectorWidgetProviders);
                }
            }
        }

        public virtual void CollectInteractiveSlot()
        {
        }

        /// <summary>
        /// Returns the first module assignable to T, so a subclass of T also matches.
        /// </summary>
        public bool TryGetModule<T>(out T module) where T : OrganizationWidget
        {
            if (modules == null)
            {
                module = null;
                return false;
            }

            for (var index = 0; index < modules.Count; index++)
            {
                var raw = modules[index];
                if (raw is T t)
                {
                    module = t;
                    return true;
                }
            }

            module = null;
            return false;
        }

        bool I_CommonGraphElement.HideLine { get => HideLine; set => HideLine = value; }

        /// <summary>
        /// Reports a parent only when it is an Organization.
        /// </summary>
        void I_CommonGraphElement.GetGraphParent(List<I_CommonGraphElement> list)
        {
            if (parent is Organization pNode)
            {
                list.Add(pNode);
            }
        }

        /// <summary>
        /// A folded node reports no children; OnReadWidget sets Folded on load.
        /// </summary>
        void I_CommonGraphElement.GetGraphChild(List<I_CommonGraphElement> list)
        {
            if (Folded)
            {
                return;
            }

            foreach (OrganizationBase child in childs)
            {
                if (child is Organization cNode)
                {
                    list.Add(cNode);
                }
            }
        }

        public MapLayer SelectedType => MapLayer.Organization;

        public void Select()
        {
            mapFacility?.Select();
        }

        /// <summary>
        /// Also asks the map field to refresh its layers after deselection.
        /// </summary>
        public void DeSelect()
        {
            mapFacility?.DeSelect();
            Module<MapModule>.Instance.mapFieldModule.NeedUpdateLayers();
            ClearRelationLine();
        }

        private void ClearRelationLine()
        {
        }

        public void OnOverTarget()
        {
            mapFacility?.OnOverTarget();
        }

        public void OnLeaveOverTarget()
        {
            mapFacility?.OnLeaveOverTarget();
        }

        public void Focus(float speed = 0.1f)
        {
            mapFacility?.Focus(0.1f);
        }

        /// <summary>
        /// True when any child is allowed or at least one template id is listed.
        /// </summary>
        public bool CanHaveChild()
        {
            return ChildHoldAnyOrganization || ChildHoldOrganizations?.Count > 0;
        }

        /// <summary>
        /// Matches the candidate by TemplateId against the allowed list; a refusal returns the
        /// localized message as its text.
        /// </summary>
        public (bool, string) CheckCanPutChildOrganization(Organization currentNodeOrganization)
        {
            if (ChildHoldAnyOrganization)
            {
                return (true, "");
            }

            if (ChildHoldOrganizations != null)
            {
                if (ChildHoldOrganizations.Contains(currentNodeOrganization.TemplateId))
                {
                    return (true, "");
                }
            }
            
            return (false, "无法容纳该类型的组织");
        }

        public bool canBreak => !isWonder;
        public bool isBroken { get; set; }
        public RepairBalloon repairBalloon { get; set; }
        float IBreakable.balloonHeight => 5f;
        
        /// <summary>
        /// The money is added even when the amount is zero; the floating icon shows only for
        /// non-zero amounts, and the event always fires.
        /// </summary>
        public void EffectMoney(int moneyCost, MoneyUseType type)
        {
            Module<SchoolModule>.Instance.AddMoney(moneyCost, type, this);
            if (moneyCost != 0)
            {
                SceneIconElementGroup.CreateIconCount("money", moneyCost, this,
                    "event:/Receiving/MoneyStudents", ColorPlatteUtil.GetColorByMoneyCount);
            }

            Module<OrganizationModule>.Instance.OnOrganizationGetMoney?.Invoke(this, moneyCost, type);
        }

        public bool IsDestroy => isDestroy;
        
        /// <summary>
        /// Requires a linked facility.
        /// </summary>
        public Vector3 GetPosition()
        {
            return mapFacility.GetFacilityWorldPosition();
        }

        /// <summary>
        /// The name is stored even when unchanged; the change notice fires only when the resolved
        /// icon differs, and clearing a name notifies only if an icon was set.
        /// </summary>
        public virtual void SetCustomSetIconName(string iconName)
        {
            CustomSetIconName = iconName;
            if (string.IsNullOrEmpty(iconName))
            {
                if (customSetIcon != null)
                {
                    customSetIcon = null;
                    Module<OrganizationModule>.Instance.NotifyOrganizationIconChanged(this);
                }

                return;
            }

            var icon = Module<OrganizationModule>.Instance.GetIconByName(iconName);
            if (icon != customSetIcon)
            {
                customSetIcon = icon;
                Module<OrganizationModule>.Instance.NotifyOrganizationIconChanged(this);
            }
        }

        /// <summary>
        /// Maps modules that save data by runtime type name, so a later module of the same type
        /// replaces an earlier one. Each saved entry with non-empty Json goes to the matching
        /// widget, failures are logged, then the custom icon is resolved and the change is
        /// announced.
        /// </summary>
        protected override void OnReadWidget(OrganizationItem_PO organizationPO)
        {
            base.OnReadWidget(organizationPO);
            
            if (modules == null || modules.Count <= 0)
                return;

            using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<Dictionary<string, OrganizationWidget>>(out var widDict);
            foreach (OrganizationWidget module in modules)
            {
                if (module != null && module.NeedSaveData)
                {
                    widDict[module.GetType().Name] = module;
                }
            }

            var count = organizationPO.WidgetDatas.Count;
            for (int i = 0; i < count; i++)
            {
                WidgetData widgetData = organizationPO.WidgetDatas[i];
                if (!string.IsNullOrEmpty(widgetData.Json)
                    && widDict.TryGetValue(widgetData.TypeName,
                        out OrganizationWidget widget))
                {
                    try
                    {
                        widget.OnReadWidgetData(widgetData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            
            CustomSetIconName = organizationPO.CustomIconName;
            Folded = true;
            // Class organizations resolve their custom icon through the class sub-module instead
            // of the general icon lookup.
            if (this is Class)
            {
                customSetIcon = Module<OrganizationModule>.Instance.ClassSubModule.GetIconByName(CustomSetIconName);
            }
            else
            {
                customSetIcon = Module<OrganizationModule>.Instance.GetIconByName(CustomSetIconName);
            }
            
            Module<OrganizationModule>.Instance.NotifyOrganizationIconChanged(this);
        }

        /// <summary>
        /// Each module that saves data adds one entry named by its runtime type, and the entry is
        /// still added if the module's writer throws.
        /// </summary>
        protected override void OnWriteWidget(OrganizationItem_PO organizationPO)
        {
            base.OnWriteWidget(organizationPO);
            if (modules == null || modules.Count <= 0)
                return;

            foreach (OrganizationWidget module in modules)
            {
                if (module != null && module.NeedSaveData)
                {
                    var widgetData = new WidgetData
                    {
                        TypeName = module.GetType().Name,
                    };

                    try
                    {
                        module.OnWriteWidgetData(ref widgetData);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    organizationPO.WidgetDatas.Add(widgetData);
                }
            }

            organizationPO.CustomName = CustomName;
            organizationPO.CustomIconName = CustomSetIconName;
            organizationPO.folded = Folded;
            organizationPO.isBroken = isBroken;
        }

        public override string ToString()
        {
            return organizationNameI18n.Value;
        }

        public string GetDataText(string key)
        {
            if (key == "name")
            {
                return GetName();
            }

            return null;
        }

        string I_FinancialUser.GetFinancialName()
        {
            return GetOrganizationTemplateName();
        }

        /// <summary>
        /// Example: 10 occupied cells at a buy price of 50 plus two broken furniture pieces at 30
        /// each give 560.
        /// </summary>
        public int GetRepairPrice()
        {
            return mapFacility.Room.Occupy.Count * mapFacility.Facility.GetBuyPrice +
                mapFacility.Room.FurnitureInstances.Where(f => f.isBroken)
                    .Sum(f => f.furniture.GetRepairPrice());
        }

        /// <summary>
        /// Swaps the room's inside ground between broken and normal, then walks a copy of the
        /// furniture so the loop is unaffected if deletion changes the room's collection. Furniture
        /// of type 18 is deleted on repair, and all other furniture breaks or repairs with the
        /// room.
        /// </summary>
        void IBreakable.OnSetBrokenState(bool broken)
        {
            var room = mapFacility?.Room;
            if (room != null)
            {
                room.inSideGroundID = broken ? 64 : mapFacility.Facility.groundID;
                room.RefreshRoomDisplay();
                foreach (FurnitureInstance furnitureInstance in room.FurnitureInstances.ToArray())
                {
                    if (furnitureInstance.furniture.FurnitureType.FurnitureTypeID == 18)
                    {
                        if(!broken)
                        {
                            Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(furnitureInstance);
                        }
                    }
                    else if (broken)
                    {
                        furnitureInstance.BreakWithRoom();
                    }
                    else
                    {
                        furnitureInstance.Repair();
                    }
                }
            }
        }

        /// <summary>
        /// Counts hits since the last break; compared against the room's occupied cell count in
        /// TakeDamage.
        /// </summary>
        [NonSerialized] public int damage;
        /// <summary>
        /// Ignored once broken. Each hit raises damage, and the facility breaks when the undamaged
        /// share falls below the disaster threshold and the map allows a break. E.g. 7 hits on 10
        /// cells leave 0.3, which breaks at a threshold of 0.4.
        /// </summary>
        public void TakeDamage()
        {
            if(isBroken)
            {
                return;
            }
            damage++;
            if((1.0f - (float)damage / mapFacility.Room.Occupy.Count) < Module<DisasterModule>.Instance.Config.FacilityBrokenThreashold
                && Module<MapModule>.Instance.brokenAssetSubModule.CanBreakSimpleFacility())
            {
                this.Break();
                Module<DisasterModule>.Instance.CurrentBrokenFacilityNumber++;
            }
        }
    }
}
