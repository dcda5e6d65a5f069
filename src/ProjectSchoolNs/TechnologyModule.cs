/*
 * Runs a school's technology tree: each node of the configured main and sub graphs gets a runtime
 * entry holding its unlock state, research state, purchase flag and progress. On each update, when
 * a target is chosen and the daily schedule is in a research block, the registered research
 * organizations add points to that target. Full progress finishes it, grants its unlock rewards,
 * may raise the main stage level and lets dependent nodes advance through RefreshUnlockState, from
 * front lock through stage lock and purchase to unlocked. OnLoad fills the tables that the archive
 * load, save and after-load steps read and write. Changes go out through C# events, logic-event
 * dispatches and red-point prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using FrameworkNs.RedPointNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using Zennerix.School.Subject;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;
using Zennerix.ScheduleSystem;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Serves as an archiveable module, a post-load processor, an event sender and an updatable;
    /// its explicit interface members below are the entry points those systems call.
    /// </summary>
    public class TechnologyModule : Module<TechnologyModule>, IArchiveableModule, IArchiveAfterLoadProcessModule, IEventSender, IUpdatable
    {
        /// <summary>
        /// Saved form of the module: the research-function flag, the current target id (0 when
        /// none), one record per node, and the main stage level with the day it was reached.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("TechnologyData")]
        private class TechnologyModuleArchiveData : ArchiveData
        {
            public bool IsUnlockResearch;
            public long CurrentResearchTechnologyId;
            public List<TechnologyItemInfo_PO> TechnologyItemInfoPOs = new List<TechnologyItemInfo_PO>();
            public int mainLevel;
            public int firstDayInLevel;
        }

        /// <summary>
        /// Per-node snapshot copied to and from TechnologyItemInfo on save and load; records are
        /// matched back to nodes by Id only.
        /// </summary>
        [Serializable]
        private struct TechnologyItemInfo_PO
        {
            public long Id;
            public float Progress;
            public bool HasBeenPurchased;
            public TechnologyItemUnlockState UnlockState;
            public TechnologyItemResearchState ResearchState;
        }

        /// <summary>
        /// Version1 is written on save as the latest version; Version0, left at its default of 0,
        /// is reported as the oldest compatible version.
        /// </summary>
        private class TechnologyArchiveVersionHolder : IArchiveVersionHolder
        {
            public readonly ulong Version0;
            public readonly ulong Version1 = 1UL;

            public ulong CompatibleVersion => this.Version0;

            public ulong LatestVersion => this.Version1;
        }

        private TechnologyArchiveVersionHolder archiveVersionHolder = new TechnologyArchiveVersionHolder();
        /// <summary>
        /// Every registered node from all graphs, keyed by node id; lookups, saving, unlock
        /// refreshes and reward replay all read this table.
        /// </summary>
        private readonly Dictionary<long, TechnologyItemInfo> technologyItemInfos = new Dictionary<long, TechnologyItemInfo>();
        /// <summary>
        /// Main-graph nodes only, keyed by Stage rather than by id, so a later node with the same
        /// stage replaces an earlier one; CheckStageComplete and IsStageUnlock read stages from
        /// here.
        /// </summary>
        private readonly Dictionary<long, TechnologyItemInfo> stageTechnologyItemInfos = new Dictionary<long, TechnologyItemInfo>();
        /// <summary>
        /// Keyed by organization id; registering the same organization again replaces its widget.
        /// </summary>
        private readonly Dictionary<long, ResearchWidget> researchWidgets = new Dictionary<long, ResearchWidget>();
        /// <summary>
        /// Finished flag per stage, filled by UpdateResearchCompletedState for non-endless stage
        /// nodes only.
        /// </summary>
        private readonly Dictionary<int, bool> stageAllResearchCompleted = new();
        /// <summary>
        /// Warning shown while research organizations exist but no target is chosen and unfinished
        /// research remains.
        /// </summary>
        private readonly RedPointHandler emptyResearchRedPoint = new RedPointHandler(TypeRedPoint.Warning, "Technology.NotResearch");
        private TechnologyUnlockMap technologyUnlockMap = new TechnologyUnlockMap();
        /// <summary>
        /// Node that receives research points, or null when nothing is being researched; an endless
        /// node stays the target after each completion.
        /// </summary>
        private TechnologyItemInfo currentTechnologyItemInfo;
        private bool allResearchCompleted;
        /// <summary>
        /// Built from the configured schedule in OnLoad and evaluated on each update to tell
        /// whether the current day time lies in a research block.
        /// </summary>
        private ScheduleInstance scheduleInstance;
        /// <summary>
        /// Sum of ability times efficiency over the registered organizations; changed only by
        /// RefreshTotalResearchPoint and read by the day estimates and IsCurrentSlow.
        /// </summary>
        private float totalResearchPoint;

        /// <summary>
        /// Unlocked by the first call to RegisterResearch, and restored from the saved flag on
        /// load.
        /// </summary>
        public GameFunction ResearchFunction { get; private set; } = new GameFunction();
        public readonly Dictionary<long, TechnologyFunctionBlock> functionBlocks = new Dictionary<long, TechnologyFunctionBlock>();
        /// <summary>
        /// Highest finished main-graph stage; raised only in FinishResearch and reset to 0 at the
        /// start of an archive load.
        /// </summary>
        public int mainLevel { get; private set; }
        public int firstDayInLevel { get; private set; }
        /// <summary>
        /// Example: TotalDay 12 with firstDayInLevel 9 gives 3. Without a TimeModule instance, the
        /// lifted subtraction yields null and the result is 0.
        /// </summary>
        public int dayInLevel => (Module<TimeModule>.Instance?.TotalDay - this.firstDayInLevel) ?? 0;

        public TechnologyUnlockMap TechnologyUnlockMap => this.technologyUnlockMap;

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // Target and level are cleared before anything is restored, so a save that lacks them
            // leaves no state from earlier play.
            this.currentTechnologyItemInfo = null;
            this.mainLevel = 0;
            this.firstDayInLevel = 0;
            // The game mode's initial technologies are finished before the save is read, with no
            // red points, message boxes or notifications; for a saved game, the saved records with
            // the same ids then overwrite their states.
            foreach (long initialTechnologyId in Module<GameModeModule>.Instance.CurGameModeConfig.initialTechnologies)
                this.ForceUnlockTechnology(initialTechnologyId, false, false, false);
            // A new game has no records, so unlock states come from the initial technologies
            // alone, with red points for each node that became unlocked.
            if (archiveContext.IsNewArchive)
            {
                this.RefreshUnlockState();
                return;
            }

            TechnologyModuleArchiveData technologyModuleArchiveData = archiveContext.GetData<TechnologyModuleArchiveData>();
            this.currentTechnologyItemInfo = null;
            // Records whose id matches no registered node are skipped, so nodes that are no longer
            // in the config drop out of the next save.
            for (int index = 0; index < technologyModuleArchiveData.TechnologyItemInfoPOs.Count; index++)
            {
                TechnologyItemInfo_PO technologyItemInfoPo = technologyModuleArchiveData.TechnologyItemInfoPOs[index];
                if (this.technologyItemInfos.TryGetValue(technologyItemInfoPo.Id, out TechnologyItemInfo technologyItemInfo))
                {
                    technologyItemInfo.UnlockState = technologyItemInfoPo.UnlockState;
                    technologyItemInfo.ResearchState = technologyItemInfoPo.ResearchState;
                    technologyItemInfo.HasBeenPurchased = technologyItemInfoPo.HasBeenPurchased;
                    technologyItemInfo.Progress = technologyItemInfoPo.Progress;
                    // A saved id of 0 means no target and matches only a node whose own id is 0.
                    if (technologyModuleArchiveData.CurrentResearchTechnologyId == technologyItemInfo.Id)
                        this.currentTechnologyItemInfo = technologyItemInfo;
                }
            }

            // The restored target is announced as researching through the logic event only; no C#
            // event is raised here.
            if (this.currentTechnologyItemInfo != null)
                this.Dispatch(TechnologyLogicEvent.OnResearchStateChanged, ResearchStateChangedEA.Get(this.currentTechnologyItemInfo.Id, TechnologyItemResearchState.Researching)).Recycle();
            this.mainLevel = technologyModuleArchiveData.mainLevel;
            this.firstDayInLevel = technologyModuleArchiveData.firstDayInLevel;
            this.ResearchFunction.SetDefaultState(technologyModuleArchiveData.IsUnlockResearch, true);
            // Unlock states are recomputed from the restored research states without red points,
            // so reloading raises no prompts.
            this.RefreshUnlockState(false);
            // The completion flags and the warning red point depend on the restored states, so
            // they are refreshed last.
            this.UpdateResearchCompletedState();
            this.UpdateResearchRedPointState();
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // After every module has loaded, the rewards of each finished node are granted again
            // without red points, so research-unlocked content is reapplied from the saved states;
            // endless nodes never reach Finish and are not replayed.
            foreach (KeyValuePair<long, TechnologyItemInfo> idTechPair in this.technologyItemInfos)
            {
                if (idTechPair.Value.ResearchState == TechnologyItemResearchState.Finish)
                    this.CollectTechnologyReward(idTechPair.Value, false);
            }
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            TechnologyModuleArchiveData data = archiveContext.GetData<TechnologyModuleArchiveData>();
            // Every node is written, untouched ones included, stamped with the latest archive
            // version.
            data.Version = this.archiveVersionHolder.LatestVersion;
            // 0 stands for no target and is the value OnLoadArchive compares node ids against.
            data.CurrentResearchTechnologyId = this.currentTechnologyItemInfo?.Id ?? 0L;
            // Clearing keeps records from doubling if the context returns a data object that
            // already holds them.
            data.TechnologyItemInfoPOs.Clear();
            data.IsUnlockResearch = this.ResearchFunction.IsUnlock;
            foreach (KeyValuePair<long, TechnologyItemInfo> technologyItemInfo in this.technologyItemInfos)
            {
                TechnologyItemInfo node = technologyItemInfo.Value;
                TechnologyItemInfo_PO technologyItemInfoPo = new TechnologyItemInfo_PO()
                {
                    Id = node.Id,
                    HasBeenPurchased = node.HasBeenPurchased,
                    Progress = node.Progress,
                    UnlockState = node.UnlockState,
                    ResearchState = node.ResearchState,
                };
                data.TechnologyItemInfoPOs.Add(technologyItemInfoPo);
            }

            data.mainLevel = this.mainLevel;
            data.firstDayInLevel = this.firstDayInLevel;
        }

        /// <summary>
        /// Total length of the schedule's Research clips times 60, set in OnLoad and used as the
        /// divisor in both day estimates.
        /// </summary>
        public float dailyResearchTime { get; private set; }

        public bool AllResearchCompleted => this.allResearchCompleted;

        /// <summary>
        /// A stage with no entry counts as not completed, as does a stage whose node is endless.
        /// </summary>
        public bool StageAllResearchCompleted(int stage)
        {
            return this.stageAllResearchCompleted.TryGetValue(stage, out bool result) && result;
        }

        /// <summary>
        /// Stage nodes are checked first, giving one flag per stage. Only when every non-endless
        /// stage is finished are all other non-endless nodes scanned, stopping at the first
        /// unfinished one. Example: stages 1 and 2 finished but one sub node paused gives true for
        /// both stage flags and false overall.
        /// </summary>
        private void UpdateResearchCompletedState()
        {
            bool oldState = this.allResearchCompleted;
            this.allResearchCompleted = true;
            foreach (var stageInfo in stageTechnologyItemInfos)
            {
                var node = stageInfo.Value;
                if (node.Data.isEndless)
                    continue;
                var stageResearchState = node.ResearchState == TechnologyItemResearchState.Finish;
                stageAllResearchCompleted[node.Stage] = stageResearchState;
                allResearchCompleted &= stageResearchState;
            }

            if (allResearchCompleted)
            {
                foreach (var info in technologyItemInfos)
                {
                    var node = info.Value;
                    if (node.Data.isEndless)
                        continue;
                    if (node.ResearchState != TechnologyItemResearchState.Finish)
                    {
                        allResearchCompleted = false;
                        return;
                    }
                }
            }

            // The event fires only when the overall flag has flipped on a path that reaches this
            // line.
            if (oldState != this.allResearchCompleted)
                this.OnResearchStateChanged?.Invoke();
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            // A fresh unlock map keeps entries from an earlier load from lingering.
            technologyUnlockMap = new TechnologyUnlockMap();
            var gameMode = this.Module<GameModeModule>().CurGameModeConfig;
            // The schedule, graphs and function blocks all come from this config, so it must be
            // set before anything is registered.
            this.TechnologyConfig = gameMode.TechnologyConfig;
            this.scheduleInstance = new ScheduleInstance(this.TechnologyConfig.schedule);
            // Only the main graph is registered as stages; sub graphs feed the id table and the
            // unlock map only.
            this.RegisterTechnologyNodes(this.TechnologyConfig.MainTechnology, true);
            foreach (TechnologyGraph subTechnologyGraph in this.TechnologyConfig.SubTechnologies)
                this.RegisterTechnologyNodes(subTechnologyGraph);
            this.RefreshUnlockState(false);
            // Only the first ScheduleTrack is read, and only its Research clips count. Example:
            // research clips of 2 and 1.5 sum to 3.5, which becomes 210 after the multiplication
            // by 60.
            var track = this.TechnologyConfig.schedule.GetOutputTracks().FirstTWithGC<ScheduleTrack>();
            this.dailyResearchTime = 0;
            foreach (var clip in track.GetClips())
            {
                var time = (clip.asset as ScheduleBlockAsset);
                if (time.scheduleType == ScheduleType.Research)
                    this.dailyResearchTime += (float)clip.duration;
            }

            this.dailyResearchTime *= 60;
            // ToDictionary throws if two configured blocks share an id.
            functionBlocks.AddRange(TechnologyConfig.functionBlocks.ToDictionary(b => b.id));
        }

        protected override void OnUnload()
        {
            // Only the item and widget tables are cleared here. The stage tables, the function
            // blocks and dailyResearchTime are kept; OnLoad resets dailyResearchTime before
            // summing it again.
            this.technologyItemInfos.Clear();
            this.researchWidgets.Clear();
            base.OnUnload();
        }

        public TechnologyConfig TechnologyConfig;

        // 研究。
        #region Research

        public int GetTechnologyStage(Organization organization)
        {
            if (organization == null)
                return 0;
            if (technologyUnlockMap.UnlockOrganizationDict.TryGetValue(organization.Id, out var technologyItemInfo))
                return technologyItemInfo.LevelNeeded;

            return 0;
        }

        public int GetTechnologyStage(Course course)
        {
            if (course == null)
                return 0;
            if (technologyUnlockMap.UnlockCourseDict.TryGetValue(course.Id, out var technologyItemInfo))
                return technologyItemInfo.LevelNeeded;

            return 0;
        }

        public int GetTechnologyStage(PlaceableBase furniture)
        {
            if (furniture == null)
                return 0;
            if (technologyUnlockMap.UnlockFurnitureDict.TryGetValue(furniture.Id, out var technologyItemInfo))
                return technologyItemInfo.LevelNeeded;

            return 0;
        }

        public int GetTechnologyStage(GameItem gameItem)
        {
            if (gameItem == null)
                return 0;
            if (technologyUnlockMap.UnlockItemDict.TryGetValue(gameItem.Id, out var technologyItemInfo))
                return technologyItemInfo.LevelNeeded;
            return 0;
        }

        /// <summary>
        /// Same lookup keyed by building style number instead of by object.
        /// </summary>
        public int GetTechnologyStageByBuildingStyle(int buildingStyle)
        {
            if (technologyUnlockMap.UnlockBuildingStyleDict.TryGetValue(buildingStyle, out var technologyItemInfo))
                return technologyItemInfo.LevelNeeded;

            return 0;
        }

        public void RegisterResearch(Organization organization, ResearchWidget researchWidget)
        {
            // The research function is unlocked even when the widget or organization is null and
            // nothing else gets recorded.
            if (!ResearchFunction.IsUnlock)
                ResearchFunction.Unlock();
            if (researchWidget == null)
                return;
            if (organization == null)
                return;
            // The total research point is not recomputed here; it changes when a registered
            // organization raises onJobChanged.
            organization.onJobChanged += RefreshTotalResearchPoint;
            this.researchWidgets[organization.Id] = researchWidget;
            this.UpdateResearchRedPointState();
            this.OnResearchModuleCountChanged?.Invoke();
        }

        public void UnregisterResearch(Organization organization, ResearchWidget researchWidget)
        {
            if (researchWidget == null)
                return;
            if (organization == null)
                return;
            // The job listener is unhooked before the table is checked; the warning and the count
            // event are refreshed only when an entry was actually removed.
            organization.onJobChanged -= RefreshTotalResearchPoint;
            if (!this.researchWidgets.Remove(organization.Id))
                return;
            this.UpdateResearchRedPointState();
            this.OnResearchModuleCountChanged?.Invoke();
        }

        /// <summary>
        /// Rebuilds the total from zero over each widget with an organization, using
        /// GetTotalResearchAbility for each. OnResearchPointChanged fires only when the value moves
        /// by more than Mathf.Epsilon, so a recount with the same result stays silent.
        /// </summary>
        public void RefreshTotalResearchPoint()
        {
            var originalPoint = totalResearchPoint;
            totalResearchPoint = 0;
            foreach (var research in researchWidgets)
            {
                var item = research.Value;
                if (item.organization == null) continue;
                this.totalResearchPoint += GetTotalResearchAbility(item.organization);
            }

            if (Math.Abs(originalPoint - totalResearchPoint) > Mathf.Epsilon) this.OnResearchPointChanged?.Invoke();
        }

        public event Action OnResearchModuleCountChanged;

        public event Action OnResearchPointChanged;


        /// <summary>
        /// Only TechnologyNode entries are taken. A duplicate id is logged and skipped, so the
        /// first registration keeps it; since OnLoad registers the main graph first, main-graph
        /// nodes win over sub-graph nodes.
        /// </summary>
        private void RegisterTechnologyNodes(TechnologyGraph technologyGraph, bool isStage = false)
        {
            if (technologyGraph == null)
                return;
            foreach (Node graphNode in technologyGraph.nodes)
            {
                if (graphNode is TechnologyNode node)
                {
                    if (this.technologyItemInfos.TryGetValue(node.Id, out TechnologyItemInfo technologyItemInfo))
                        Debug.LogError("存在相同id的技术节点" + node.name + "  " + technologyItemInfo.Data.name);
                    else
                    {
                        this.technologyUnlockMap.AddTechnologyItem(node);
                        TechnologyItemInfo info = new TechnologyItemInfo(technologyGraph, node, isStage);
                        this.technologyItemInfos.Add(info.Id, info);
                        if (isStage)
                        {
                            stageTechnologyItemInfos[info.Stage] = info;
                        }
                    }
                }
            }
        }

        private bool isResearchWorkTime;

        /// <summary>
        /// 是否在研究工作时间
        /// </summary>
        public bool IsResearchWorkTime => this.isResearchWorkTime;

        private bool isResearching;

        /// <summary>
        /// 是否在进行研究
        /// </summary>
        public bool IsResearching => this.isResearching;

        /// <summary>
        /// Called from OnUpdate with its dt. Research time needs a current target and the
        /// schedule's first block at the current day time to be Research; without a target the
        /// first check already fails, which keeps technologyItemInfo non-null where it is used
        /// below.
        /// </summary>
        private void UpdateResearchProgress(float dt)
        {
            bool isResearchTime = this.TryGetCurrentResearchTechnology(out IReadOnlyTechnologyItemInfo technologyItemInfo);
            // The pooled list is returned to the pool when the method exits.
            using var scope = CollectionPool.GetCollectionScope(out List<ScheduleBlockAsset> scheduleBlockAssetList);
            this.scheduleInstance.EvaluateGetSchedule(this.Module<TimeModule>().DayTime, scheduleBlockAssetList);
            if (scheduleBlockAssetList.Count == 0 || scheduleBlockAssetList[0].ScheduleType != ScheduleType.Research)
                isResearchTime = false;

            // 当前工作状态改变时分发事件
            bool oldIsResearchWorkTime = this.isResearchWorkTime;
            bool oldIsResearching = this.isResearching;
            this.isResearchWorkTime = isResearchTime;
            // Cleared on every call and set again only while organizations work, so it drops as
            // soon as the schedule leaves research.
            this.isResearching = false;

            if (this.researchWidgets.Count > 0)
            {
                if (isResearchTime)
                {
                    float researchPointsGain = 0;
                    foreach (KeyValuePair<long, ResearchWidget> idResearchWidgetPair in this.researchWidgets)
                    {
                        (_, ResearchWidget researchWidget) = idResearchWidgetPair;
                        this.isResearching = true;
                        researchWidget.IsWork = true;
                        // Gains are summed before being applied; an organization below the node's
                        // difficulty adds a negative amount that can cancel the others.
                        researchPointsGain += this.GetResearchPointsGain(researchWidget.organization, dt, technologyItemInfo.Data);
                    }

                    // Only a positive net gain is applied, so progress never decreases here.
                    if (researchPointsGain > 0)
                        this.OnResearchUpdate(researchPointsGain);
                }
                else
                {
                    foreach (KeyValuePair<long, ResearchWidget> idResearchWidgetPair in this.researchWidgets)
                    {
                        (_, ResearchWidget researchWidget) = idResearchWidgetPair;
                        researchWidget.IsWork = false;
                    }
                }
            }

            // OnResearchStateChanged fires only on a change of either flag, not on every call.
            if (oldIsResearchWorkTime != this.isResearchWorkTime || oldIsResearching != this.isResearching)
                this.OnResearchStateChanged?.Invoke();
        }

        /// <summary>
        /// Gain is ability above the node difficulty times 0.002 per unit of dt. Example: ability
        /// 30, difficulty 10, dt 0.5 gives 20 * 0.002 * 0.5 = 0.02 points; ability below the
        /// difficulty gives a negative value.
        /// </summary>
        private float GetResearchPointsGain(Organization organization, float deltaTime, TechnologyNode node)
        {
            return (this.GetTotalResearchAbility(organization) - node.researchDifficulty) * 0.002f * deltaTime;
        }

        public float TotalResearchPoint => this.totalResearchPoint;


        public event Action<IReadOnlyTechnologyItemInfo> OnResearchTargetChanged;

        public event Action<IReadOnlyTechnologyItemInfo> OnResearchCompleted;

        public event Action OnMainLevelChanged;


        public void UpdateResearchRedPointState()
        {
            // With no research organization the warning is always off.
            if (this.researchWidgets.Count <= 0)
            {
                this.emptyResearchRedPoint.Set = false;
                return;
            }

            this.emptyResearchRedPoint.Set = this.currentTechnologyItemInfo == null && !this.allResearchCompleted;
        }


        public bool TryGetCurrentResearchTechnology(out IReadOnlyTechnologyItemInfo technologyItemInfo)
        {
            technologyItemInfo = this.currentTechnologyItemInfo;
            return technologyItemInfo != null;
        }

        public float GetCurrentResearchProgress()
        {
            return this.currentTechnologyItemInfo?.Progress ?? 0f;
        }

        /// <summary>
        /// Buying needs a registered node that is not yet unlocked, has a currency cost, was not
        /// bought before and is affordable. The cost is paid, the node is marked bought, and
        /// RefreshUnlockState moves it to Unlocked with a red point once its earlier conditions
        /// hold; a node that is still front- or stage-locked stays locked but keeps the purchase.
        /// </summary>
        public void BuyUnlockTechnology(long id)
        {
            if (!this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo technologyNodeInfo))
                return;
            if (technologyNodeInfo.UnlockState == TechnologyItemUnlockState.Unlocked)
                return;
            if (!this.IsNeedCurrencyUnlock(technologyNodeInfo))
                return;
            if (technologyNodeInfo.HasBeenPurchased)
                return;
            if (!this.Module<SchoolModule>().HasCurrency(technologyNodeInfo.Data.NeedCurrencies))
                return;
            this.Module<SchoolModule>().CostCurrency(technologyNodeInfo.Data.NeedCurrencies, MoneyUseType.ResearchSpend);
            technologyNodeInfo.HasBeenPurchased = true;
            this.RefreshUnlockState();
        }

        public bool IsNeedCurrencyUnlock(long id)
        {
            if (!this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo technologyNodeInfo))
                return false;
            return this.IsNeedCurrencyUnlock(technologyNodeInfo);
        }

        private bool IsNeedCurrencyUnlock(TechnologyItemInfo technologyItemInfo)
        {
            // A node with no currencies, or one already bought, needs no payment, so
            // RefreshUnlockState lets it pass straight from NotPurchased to Unlocked.
            return !technologyItemInfo.Data.NeedCurrencies.IsNullOrEmpty() && !technologyItemInfo.HasBeenPurchased;
        }

        public bool TryGetTechnologyItemInfo(long id, out IReadOnlyTechnologyItemInfo technologyItemInfo)
        {
            if (this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo item))
            {
                technologyItemInfo = item;
                return true;
            }

            technologyItemInfo = null;
            return false;
        }

        public IReadOnlyTechnologyItemInfo GetTechnologyItemInfo(long id)
        {
            return !this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo technologyItemInfo) ? null : (IReadOnlyTechnologyItemInfo)technologyItemInfo;
        }

        /// <summary>
        /// Unknown ids count as not researched; endless nodes never count, because FinishResearch
        /// keeps them in Researching.
        /// </summary>
        public bool CheckIsResearched(long id)
        {
            if (this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo technologyItemInfo))
            {
                if (technologyItemInfo.ResearchState == TechnologyItemResearchState.Finish)
                    return true;
            }

            return false;
        }

        public bool CheckIsResearching(long id)
        {
            if (this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo technologyItemInfo))
            {
                if (technologyItemInfo.ResearchState == TechnologyItemResearchState.Researching)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// 强行解锁指定的科技
        /// </summary>
        /// <param name="id">目标技术节点Id</param>
        /// <param name="redPoint">是否产生红点提示</param>
        public void ForceUnlockTechnology(long id, bool redPoint = false, bool showMessageBox = false, bool notifyChanged = true)
        {
            // Unknown ids are ignored; otherwise the node is finished as if its research had
            // completed, with its rewards and any stage change.
            if (!this.technologyItemInfos.TryGetValue(id, out TechnologyItemInfo technologyItemInfo))
                return;
            this.ForceUnlockTechnology(technologyItemInfo, redPoint, showMessageBox, notifyChanged);
        }

        public void ForceUnlockTechnology(TechnologyItemInfo technologyItemInfo, bool redPoint = false, bool showMessageBox = false, bool notifyChanged = true)
        {
            if (technologyItemInfo.ResearchState == TechnologyItemResearchState.Finish)
                return;
            this.FinishResearch(technologyItemInfo, redPoint, showMessageBox, notifyChanged);
        }

        public void ForceUnlockCurrentTechnology()
        {
            // Finishes the current target with red points and a message box.
            this.ForceUnlockTechnology(this.currentTechnologyItemInfo, true, true);
        }

        public void ForceUnlockAllTechnology()
        {
            // Finishes every node with red points and no message boxes; each call refreshes unlock
            // states, so the whole table is rescanned once per node.
            foreach (KeyValuePair<long, TechnologyItemInfo> valuePair in this.technologyItemInfos)
            {
                (_, TechnologyItemInfo technologyItemInfo) = valuePair;
                this.FinishResearch(technologyItemInfo, true, false);
            }
        }

        /// <summary>
        /// A node can advance several steps in one pass: FrontLock becomes StageLock once all its
        /// parents are researched; StageLock becomes NotPurchased for stage nodes or when the
        /// needed stage is finished; NotPurchased becomes Unlocked when no payment is due. Example:
        /// a node with researched parents, LevelNeeded 0 and no cost goes from FrontLock to
        /// Unlocked in one call. States never move backwards here.
        /// </summary>
        public void RefreshUnlockState(bool redPoint = true)
        {
            using CollectionPool.Scope<List<TechnologyItemInfo>> scope = CollectionPool.GetCollectionScope(out List<TechnologyItemInfo> collection);
            foreach (KeyValuePair<long, TechnologyItemInfo> key2ValuePair in this.technologyItemInfos)
            {
                (_, TechnologyItemInfo technologyItemInfo) = key2ValuePair;
                TechnologyItemUnlockState unlockState = technologyItemInfo.UnlockState;
                if (technologyItemInfo.UnlockState == TechnologyItemUnlockState.FrontLock && this.CheckFrontUnlock(technologyItemInfo.Data))
                    technologyItemInfo.UnlockState = TechnologyItemUnlockState.StageLock;
                if (technologyItemInfo.UnlockState == TechnologyItemUnlockState.StageLock && (technologyItemInfo.IsStage || this.CheckStageComplete(technologyItemInfo.Data)))
                    technologyItemInfo.UnlockState = TechnologyItemUnlockState.NotPurchased;
                if (technologyItemInfo.UnlockState == TechnologyItemUnlockState.NotPurchased && !this.IsNeedCurrencyUnlock(technologyItemInfo))
                    technologyItemInfo.UnlockState = TechnologyItemUnlockState.Unlocked;

                // Only nodes that became Unlocked during this call are collected for red points.
                if (unlockState != technologyItemInfo.UnlockState && technologyItemInfo.UnlockState == TechnologyItemUnlockState.Unlocked)
                    collection.Add(technologyItemInfo);
            }

            if (!collection.HasItem() || !redPoint)
                return;
            foreach (TechnologyItemInfo technologyItemInfo1 in collection)
                RedPointHelper.AddRedPointPrompt(Singleton<RedPointManager>.Instance, "Technology.{0}.{1}", technologyItemInfo1.Graph.Id.ToString(), technologyItemInfo1.Id.ToString());
        }

        private bool CheckStageComplete(TechnologyNode data)
        {
            // A LevelNeeded of 0 or less means no stage is required; otherwise the main-graph node
            // of that stage must be both unlocked and finished.
            if (data.LevelNeeded <= 0)
            {
                return true;
            }

            return this.stageTechnologyItemInfos.TryGetValue(data.LevelNeeded, out TechnologyItemInfo technologyItemInfo)
                   && technologyItemInfo.UnlockState == TechnologyItemUnlockState.Unlocked
                   && technologyItemInfo.ResearchState == TechnologyItemResearchState.Finish;
        }

        public bool IsStageUnlock(int stage)
        {
            // True once the stage node is Unlocked, whether or not it has been researched.
            return this.stageTechnologyItemInfos.TryGetValue(stage, out TechnologyItemInfo technologyItemInfo)
                   && technologyItemInfo.UnlockState == TechnologyItemUnlockState.Unlocked;
        }

        private bool CheckFrontUnlock(TechnologyNode technologyNode)
        {
            // Uses the shared static cache, cleared first. A node without parents passes;
            // otherwise every parent must be at Finish, so children of endless parents stay
            // front-locked.
            parentNodeCache.Clear();
            technologyNode.GetParentNode(parentNodeCache);
            if (parentNodeCache.Count <= 0)
                return true;
            foreach (TechnologyNode node in parentNodeCache)
            {
                if (!this.CheckIsResearched(node.Id))
                    return false;
            }

            return true;
        }

        public event Action OnResearchStateChanged;


        public bool HasResearchTarget => this.currentTechnologyItemInfo != null;

        /// <summary>
        /// Needs unfinished research and at least one registered organization; a chosen target is
        /// not required.
        /// </summary>
        public bool CanResearch => !this.allResearchCompleted && this.researchWidgets.Count > 0;

        public long CurrentResearchId => this.currentTechnologyItemInfo?.Id ?? 0L;

        public IReadOnlyTechnologyItemInfo CurrentTechnologyItemInfo => this.currentTechnologyItemInfo;

        public Dictionary<long, ResearchWidget> ResearchWidgets => this.researchWidgets;


        public void StartResearchTechnology(long id)
        {
            // Choosing the current target again returns early. A different target pauses the old
            // one, but only if it was Researching.
            if ((this.currentTechnologyItemInfo?.Id ?? 0L) == id)
                return;
            TechnologyItemInfo oldInfo = this.currentTechnologyItemInfo;
            if (oldInfo != null && oldInfo.ResearchState == TechnologyItemResearchState.Researching)
            {
                oldInfo.ResearchState = TechnologyItemResearchState.Pause;
                this.Dispatch(TechnologyLogicEvent.OnResearchStateChanged, ResearchStateChangedEA.Get(oldInfo.Id, oldInfo.ResearchState)).Recycle();
                this.OnResearchStateChanged?.Invoke();
            }

            // TryGetValue writes null into the field when the id is unknown, which leaves no
            // target and reports null to listeners.
            this.technologyItemInfos.TryGetValue(id, out this.currentTechnologyItemInfo);
            if (this.currentTechnologyItemInfo == null)
            {
                this.UpdateResearchRedPointState();
                this.OnResearchTargetChanged?.Invoke(null);
                return;
            }

            // The warning depends only on whether a target exists, so it is refreshed before the
            // node is marked Researching.
            this.UpdateResearchRedPointState();
            this.currentTechnologyItemInfo.ResearchState = TechnologyItemResearchState.Researching;
            this.Dispatch(TechnologyLogicEvent.OnResearchStateChanged, ResearchStateChangedEA.Get(id, this.currentTechnologyItemInfo.ResearchState)).Recycle();
            this.OnResearchTargetChanged?.Invoke(this.currentTechnologyItemInfo);
        }

        public void StopResearchTechnology(long id)
        {
            if (this.currentTechnologyItemInfo == null)
                return;
            // The target is cleared and null announced first; the node is then paused if it was
            // Researching and keeps its progress, so starting it again resumes from there.
            TechnologyItemInfo technologyNodeInfo = this.currentTechnologyItemInfo;
            this.currentTechnologyItemInfo = null;
            this.UpdateResearchRedPointState();
            this.OnResearchTargetChanged?.Invoke(null);
            if (technologyNodeInfo == null || technologyNodeInfo.ResearchState != TechnologyItemResearchState.Researching)
                return;
            technologyNodeInfo.ResearchState = TechnologyItemResearchState.Pause;
            this.Dispatch(TechnologyLogicEvent.OnResearchStateChanged, ResearchStateChangedEA.Get(technologyNodeInfo.Id, technologyNodeInfo.ResearchState)).Recycle();
            this.OnResearchStateChanged?.Invoke();
        }

        /// <summary>
        /// Unlock states are refreshed before rewards are collected and before the target is
        /// cleared, and completion flags are recomputed afterwards, so the events at the end see
        /// the final state.
        /// </summary>
        private void FinishResearch(TechnologyItemInfo technologyItemInfo, bool redPoint = true, bool showMessageBox = true, bool notifyChanged = true)
        {
            if (technologyItemInfo.ResearchState == TechnologyItemResearchState.Finish)
                return;
            // Pending red points of this node are removed before its state changes.
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "Technology.{0}.{1}", technologyItemInfo.Graph.Id.ToString(), technologyItemInfo.Id.ToString());
            // Endless nodes restart at progress 0 and stay Researching, so they never count as
            // finished and remain the current target; other nodes end at Finish with progress 1.
            if (technologyItemInfo.Data.isEndless)
            {
                technologyItemInfo.ResearchState = TechnologyItemResearchState.Researching;
                technologyItemInfo.Progress = 0;
            }
            else
            {
                technologyItemInfo.ResearchState = TechnologyItemResearchState.Finish;
                technologyItemInfo.Progress = 1f;
            }

            // Finishing a higher main-graph stage raises mainLevel. OnMainLevelChanged is raised
            // before firstDayInLevel is set, so a listener that reads dayInLevel still gets the
            // count from the earlier level.
            if (technologyItemInfo.IsStage && technologyItemInfo.Stage > mainLevel)
            {
                this.mainLevel = technologyItemInfo.Stage;
                this.OnMainLevelChanged?.Invoke();
                this.firstDayInLevel = this.Module<TimeModule>().TotalDay;
            }

            this.RefreshUnlockState(redPoint);
            this.CollectTechnologyReward(technologyItemInfo, redPoint);
            if (!technologyItemInfo.Data.isEndless && this.currentTechnologyItemInfo == technologyItemInfo)
                this.currentTechnologyItemInfo = null;
            this.UpdateResearchRedPointState();
            this.UpdateResearchCompletedState();

            // With notifyChanged false, as for initial technologies, no event is raised, but the
            // rewards and unlocks still apply.
            if (notifyChanged)
            {
                this.Dispatch(TechnologyLogicEvent.OnResearchStateChanged, ResearchStateChangedEA.Get(technologyItemInfo.Id, technologyItemInfo.ResearchState)).Recycle();
                this.OnResearchStateChanged?.Invoke();
                this.OnResearchCompleted?.Invoke(technologyItemInfo);
                this.OnResearchTargetChanged?.Invoke(null);
            }

            if (!showMessageBox)
                return;

            // Endless nodes first show a soft message whose callback opens the unlock box; other
            // nodes open the unlock box at once. The box's callback clears the UI state stack and
            // opens the technology panel.
            if (technologyItemInfo.Data.isEndless)
            {
                var title = Framework.I18nMgr.GetFormartText("循环研究", "循环研究");
                var content = Framework.I18nMgr.GetFormartText("{0}已完成，奖励已发放。", "<color=#DC5A5A>{0}</color>已完成，奖励已发放。", technologyItemInfo.Data.GetName());
                CommonMessageBox.NewSoftMessageBoxV2(title, content,
                    technologyItemInfo.Data.icon, () =>
                    {
                        CommonMessageBox.NewBox<TechnologyUnlockMessageBox>(40).SetData(technologyItemInfo, () =>
                        {
                            UI_Main.Instance.PopAllStates();
                            UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
                        });
                    });
            }
            else
            {
                CommonMessageBox.NewBox<TechnologyUnlockMessageBox>(40).SetData(technologyItemInfo, () =>
                {
                    UI_Main.Instance.PopAllStates();
                    UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
                });
            }
        }

        /// <summary>
        /// Grants what a node unlocks: its direct unlock content; furniture from the game mode's
        /// building style group for its techLevel when dynamic groups are on; and each attached
        /// content together with its source.
        /// </summary>
        private void CollectTechnologyReward(TechnologyItemInfo technologyItemInfo, bool redPoint)
        {
            TechnologyNode data = technologyItemInfo.Data;
            if (data.unlockContent != null)
                data.unlockContent.UnlockContent(redPoint);
            if (data.UseDynamicFurnitrueGroup)
            {
                var groupIds = this.Module<GameModeModule>().buildingStyleGroup.GetFurnitrueGroupByLevel(data.techLevel);
                foreach (var groupId in groupIds.Ids)
                {
                    // Group id 0, ids with no furniture template, and null attached content are
                    // skipped.
                    if (groupId == 0) continue;
                    this.Module<MapModule>().MapFurnitureSubModule.TryGetFurnitureTemplate(groupId, out PlaceableBase furniture);
                    if (furniture)
                        this.Module<SchoolModule>().UnlockFurniture(furniture as Furniture, redPoint);
                }
            }

            if (data.AttachContent != null)
            {
                foreach ((I_GameContentSources gameContentSources, UnlockDataContent unlockDataContent) in data.AttachContent)
                {
                    unlockDataContent?.UnlockContent(redPoint, gameContentSources);
                }
            }
        }

        public bool CheckIsResearched(TechnologyNode node)
        {
            if (this.technologyItemInfos.TryGetValue(node.Id, out TechnologyItemInfo technologyItemInfo))
            {
                if (technologyItemInfo.ResearchState == TechnologyItemResearchState.Finish)
                    return true;
            }

            return false;
        }

        public float GetResearchProgress(TechnologyNode node)
        {
            // Returns 0 for nodes that are not in the table.
            return this.technologyItemInfos.TryGetValue(node.Id, out TechnologyItemInfo technologyItemInfo) ? technologyItemInfo.Progress : 0f;
        }

        public bool CheckIsResearching(TechnologyNode node)
        {
            return this.technologyItemInfos.TryGetValue(node.Id, out TechnologyItemInfo technologyItemInfo) && technologyItemInfo.ResearchState == TechnologyItemResearchState.Researching;
        }

        /// <summary>
        /// A registered node must be Unlocked and neither finished nor researching. A node not in
        /// the table skips the lock check and then counts as neither, so it returns true.
        /// </summary>
        public bool CheckCanResearch(TechnologyNode node)
        {
            if (this.technologyItemInfos.TryGetValue(node.Id, out TechnologyItemInfo technologyItemInfo))
            {
                if (technologyItemInfo.UnlockState != TechnologyItemUnlockState.Unlocked)
                    return false;
            }

            return !this.CheckIsResearched(node) && !this.CheckIsResearching(node);
        }

        private float GetTotalResearchAbility()
        {
            float totalAbility = 0.0f;
            foreach (var pair in researchWidgets)
            {
                (_, ResearchWidget researchWidget) = pair;
                foreach (JobSlot jobSlot in researchWidget.organization.JobSlotDict.Values)
                {
                    foreach (CharacterEntity member in jobSlot.GetMembers())
                    {
                        if (member.Job is Teacher teacher)
                            totalAbility += teacher.ResearchingAbility.Value;
                    }
                }
            }

            return totalAbility;
        }

        /// <summary>
        /// Sums ResearchingAbility of the members whose job is Teacher over all job slots, then
        /// scales the sum by efficiency. Example: teachers with 12 and 8 at efficiency 1.5 give 30;
        /// other members add nothing.
        /// </summary>
        private float GetTotalResearchAbility(Organization organization)
        {
            float totalAbility = 0.0f;
            foreach (JobSlot jobSlot in organization.JobSlotDict.Values)
            {
                foreach (CharacterEntity member in jobSlot.GetMembers())
                {
                    if (member.Job is Teacher teacher)
                        totalAbility += teacher.ResearchingAbility.Value;
                }
            }

            return totalAbility * organization.efficiency;
        }

        public bool IsUnlocked(TechnologyNode technologyNode)
        {
            return this.technologyItemInfos.TryGetValue(technologyNode.Id, out TechnologyItemInfo technologyItemInfo) && technologyItemInfo.UnlockState == TechnologyItemUnlockState.Unlocked;
        }

        /// <summary>
        /// Progress grows by the gain divided by the node's required points and is clamped to 0..1.
        /// Example: progress 0.4, gain 0.02 and 10 required points give 0.402. Reaching 1 finishes
        /// the node; otherwise a progress event goes out.
        /// </summary>
        private void OnResearchUpdate(float researchPointsGain)
        {
            if (this.currentTechnologyItemInfo == null)
                return;
            float progress = this.currentTechnologyItemInfo.Progress;
            var researchDifficulty = this.currentTechnologyItemInfo.Data.requireResearchPointsWithGameLoopSpeed;
            progress += researchPointsGain / researchDifficulty;
            progress = Mathf.Clamp01(progress);
            this.currentTechnologyItemInfo.Progress = progress;
            if (progress >= 1.0)
                this.FinishResearch(this.currentTechnologyItemInfo);
            else
                this.Dispatch(TechnologyLogicEvent.OnResearchProgressChanged, ResearchProgressChangedEA.Get(this.currentTechnologyItemInfo.Id, this.currentTechnologyItemInfo.Progress)).Recycle();
        }

        /// <summary>
        /// 500 is the reciprocal of the 0.002 rate in GetResearchPointsGain. Example: 100 required
        /// at progress 0.25 leaves 75; a total of 40 against difficulty 10 gives 500 * 75 / 30 =
        /// 1250, and with dailyResearchTime 250 that is 5 days. A total equal to the difficulty
        /// gives infinity in float division, and a smaller total gives a negative result.
        /// </summary>
        public float CalculateDaysLeft(IReadOnlyTechnologyItemInfo item)
        {
            var pointsToGo = item.Data.requireResearchPointsWithGameLoopSpeed * (1f - item.Progress);
            return 500f * pointsToGo / (totalResearchPoint - item.Data.researchDifficulty) / dailyResearchTime;
        }

        /// <summary>
        /// Same formula over the full requirement, ignoring current progress.
        /// </summary>
        public float CalculateDaysLeftAll(IReadOnlyTechnologyItemInfo item)
        {
            var pointsAll = item.Data.requireResearchPointsWithGameLoopSpeed;
            return 500f * pointsAll / (totalResearchPoint - item.Data.researchDifficulty) / dailyResearchTime;
        }

        public bool IsCurrentSlow()
        {
            // False without a target; otherwise true when the total is below the node's
            // recommended points.
            return TryGetCurrentResearchTechnology(out var current) && TotalResearchPoint < current.Data.RecommendedResearchPoints;
        }


        #endregion

        void IUpdatable.OnUpdate(float dt)
        {
            // Progress is applied first, then the no-member event is checked.
            this.UpdateResearchProgress(dt);
            this.UpdateEvent();
        }

        private void UpdateEvent()
        {
            // Acts only on frames where Time.frameCount mod 60 is 59, so at most once every 60
            // frames.
            if (Time.frameCount % 60 != 59)
                return;
            // The no-member event is added while organizations are registered, a target is set and
            // their job slots hold no members at all; in every other case it is removed.
            if (this.researchWidgets.Count != 0 && this.HasResearchTarget
                && this.researchWidgets.Values.Sum(r => r.organization.JobSlotDict.Values.Sum(js => js.MemberCount)) == 0)
            {
                Module<EventDirectorModule>.Instance.AddEvent(Module<EventDirectorModule>.Instance.config.DE_ResearchJobNoMember, true);
                return;
            }

            Module<EventDirectorModule>.Instance.RemoveEvent(Module<EventDirectorModule>.Instance.config.DE_ResearchJobNoMember);
        }

        /// <summary>
        /// Static scratch list shared by all instances and used by CheckFrontUnlock; its contents
        /// are valid only during one call.
        /// </summary>
        private static List<TechnologyNode> parentNodeCache = new List<TechnologyNode>();

        /// <summary>
        /// Icon order: the node's own icon, then the first unlocked organization's icon, then the
        /// first building style's icon, then the big icon of the first unlocked subject's course.
        /// The branches are exclusive: a node with organization ids whose template is missing or
        /// not an Organization goes straight to the default sprite, and so does a subject id of 0.
        /// </summary>
        public static Sprite GetIcon(TechnologyNode technologyNode)
        {
            if (technologyNode.icon)
                return technologyNode.icon;

            if (technologyNode.unlockContent?.UnlockOrganizationIds != null && technologyNode.unlockContent.UnlockOrganizationIds.Length > 0)
            {
                long organizationId = technologyNode.unlockContent.UnlockOrganizationIds[0];
                if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(organizationId, out OrganizationBase organizationBase))
                {
                    if (organizationBase is Organization organization)
                    {
                        return organization.GetIcon();
                    }
                }
            }
            else if (technologyNode.unlockContent?.UnlockBuildingStyle != null && technologyNode.unlockContent.UnlockBuildingStyle.Length > 0)
            {
                int style = technologyNode.unlockContent.UnlockBuildingStyle[0];
                return BuildingSubModule.GetBuildingStyleById(style).icon;
            }
            else if ((technologyNode.unlockContent?.UnlockSubject != null) && (technologyNode.unlockContent.UnlockSubject.Length > 0))
            {
                long subject = technologyNode.unlockContent.UnlockSubject[0];
                if (subject != 0)
                {
                    Module<LessonModule>.Instance.TryGetCourse(subject, out Course course);
                    if (course != null)
                        return course.iconBig;
                }
            }

            Singleton<GameAssetManager>.Instance.TryGetManualSprite("FurnitureDefault", out Sprite sprite);
            return sprite;
        }
    }
}
