/*
 * Binds a Facility configuration to a Room and tracks that room's runtime state. It aggregates
 * brightness, noise, temperature, beauty, level points and cleanliness from the room's furniture
 * and occupied blocks. It also keeps per-instance copies of the operating conditions and sorts the
 * failing ones into problem lists. Init wires room, time, navmesh and language events and must run
 * before the other methods; Release removes those subscriptions and closes the facility. Room and
 * condition changes only raise dirty flags, and Update consumes them: it refreshes the data, or
 * re-checks the conditions and then opens or closes the facility depending on whether any
 * necessary condition fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.LocalizationNs;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public partial class MapFacility : I_Selecteable, I_SelectableOctreeAgent, IEventSender, I_FollowableTarget, IMapUnit
    {
        /// <summary>
        /// 设施持有者
        /// </summary>
        public Organization organization { get; private set; }

        /// <summary>
        /// 瓷砖地图的网格位置，不是世界坐标！
        /// 离散
        /// </summary>
        public Vector3Int GridPosition
        {
            get
            {
                // X and z are rounded but y is floored. A bottom center of (2.6, 1.9, 4.4) gives
                // (3, 1, 4). With no room, the center falls back to Vector3.zero, so the result is
                // (0, 0, 0).
                Vector3 pointBottomCenter = GetFacilityBottomCenter();
                return new Vector3Int(Mathf.RoundToInt(pointBottomCenter.x), Mathf.FloorToInt(pointBottomCenter.y), Mathf.RoundToInt(pointBottomCenter.z));
            }
        }

        /// <summary>
        /// 该设施实例唯一id
        /// </summary>
        public long InstanceId => instanceId;

        /// <summary>
        /// Assigned only in Init; it keys every FacilityEA event argument that this class
        /// dispatches.
        /// </summary>
        private long instanceId;

        /// <summary>
        /// 持有该设施的初始房间
        /// </summary>
        public Room Room => room;

        /// <summary>
        /// Set in Init. Init also writes this instance into room.facility, so the room and the
        /// facility point at each other.
        /// </summary>
        private Room room;

        /// <summary>
        /// 公司房间内的中文名称
        /// </summary>
        private I18nText facilityName;

        /// <summary>
        /// 该设施实例对应的设施类
        /// </summary>
        public Facility Facility => facility;

        /// <summary>
        /// Configuration object read by most methods (conditions, hooks, maintenance cost), so Init
        /// must have run before they are used.
        /// </summary>
        private Facility facility;

        /// <summary>
        /// CCTV时隐藏活动标题
        /// </summary>
        public bool hideTitle;

        /// <summary>
        /// 该设施是否是运营状态
        /// </summary>
        public bool IsOpen => isOpen;

        /// <summary>
        /// Changed only by Open, Close and ResetIsOpen. Open and Close return early when it already
        /// matches, so their side effects run once per transition.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Raised last in Open with true and in Close with false, after the base state and
        /// furniture services have been updated.
        /// </summary>
        public event Action<bool> OnOpenStateChanged;

        /// <summary>
        /// Raised by RefreshFacilityData, Open and Close, each time right after the matching
        /// MapLogicEvent dispatch.
        /// </summary>
        public event Action OnFacilityDetailChanged;

        /// <summary>
        /// Raised only when CheckFacilityOperationState ends with a progress vector different from
        /// the one it started with.
        /// </summary>
        public event Action OnFacilityOperationProgressChanged;

        /// <summary>
        /// Raised by OnFacilityLevelUp, OnFacilityLevelDown and NotifyFacilityLvChanged.
        /// </summary>
        public event Action OnFacilityLvChanged;

        /// <summary>
        /// Raised at the end of SetOrganization, also when the new organization is null.
        /// </summary>
        public event Action OnSetOrganization;

        /// <summary>
        /// Receives the effective state from FacilityState, so the override wins over the base
        /// state whenever it is set.
        /// </summary>
        public event Action<IFacilityState> OnStateChanged;

        /// <summary>
        /// 外部设施组，用于提供外部设施的插槽数量
        /// bool:是否检查外部设施是否已满
        /// int:外部设施的插槽数量
        /// </summary>
        public event GetProviderSlotCountDel GetExternalSlotCount;

        /// <summary>
        /// 外部设施组，用于提供外部设施的插槽数量
        /// bool:是否检查外部设施是否已满
        /// int:外部设施的插槽数量
        /// </summary>
        public delegate void GetProviderSlotCountDel(bool checkIsFull, ref int count);

        /// <summary>
        /// 清洁度，取值在0~1，<see cref="Cleanliness"/>
        /// </summary>
        private float cleanliness = 1;

        /// <summary>
        /// 清洁度，取值在0~1，越大越干净
        /// </summary>
        public float Cleanliness => cleanliness;

        /// <summary>
        /// 亮度，取值在0~3，<see cref="Brightness"/>
        /// </summary>
        private double brightness;

        /// <summary>
        /// 亮度，取值在0~3
        /// </summary>
        public double Brightness => brightness;

        /// <summary>
        /// 噪音，取值在0~1，<see cref="Noisiness"/>
        /// </summary>
        private float noisiness;

        /// <summary>
        /// 噪音，取值在0~1
        /// </summary>
        public float Noisiness => noisiness;

        /// <summary>
        /// 温度，取值在大于-273开尔文,<see cref="Temperature"/>
        /// </summary>
        private float temperature;

        /// <summary>
        /// 温度，取值在大于-273开尔文
        /// </summary>
        public float Temperature => temperature;

        /// <summary>
        /// 美观度，取值在大于0，<see cref="Beautiful"/>
        /// </summary>
        private float beautiful;

        /// <summary>
        /// 美观度，取值大于0，越大越好看
        /// </summary>
        public float Beautiful => beautiful;

        /// <summary>
        /// 等级点数，取值大于0，<see cref="LevelPoint"/>
        /// </summary>
        private int levelPoint;

        /// <summary>
        /// 等级点数，取值大于0，运营状态越好越高
        /// </summary>
        public int LevelPoint => levelPoint;

        /// <summary>
        /// 必要条件类数据实例
        /// </summary>
        public List<FacilityOpenConditions> OperatingConditionsInstance;

        /// <summary>
        /// 是否有必要条件问题
        /// </summary>
        public bool HaveNecessaryProblem => necessaryProblemList.Find(x => x.IsTrue == false) != null;

        /// <summary>
        /// 是否有推荐条件问题
        /// </summary>
        public bool HaveBetterForProblem => betterForProblemList.Find(x => x.IsTrue == false && !(x is BeautifulNeeded)) != null;

        /// <summary>
        /// 是否有缺老师问题
        /// </summary>
        public bool HaveNoMatterProblem => noMatterProblemList.Find(x => x.IsTrue == false) != null;

        /// <summary>
        /// 必要条件问题列表
        /// </summary>
        public List<FacilityOpenConditions> NecessaryProblemList => necessaryProblemList;

        /// <summary>
        /// 推荐条件问题列表
        /// </summary>
        public List<FacilityOpenConditions> BetterForProblemList => betterForProblemList;

        /// <summary>
        /// 无所谓条件问题列表
        /// </summary>
        public List<FacilityOpenConditions> NoMatterProblemList => noMatterProblemList;

        /// <summary>
        /// 必要条件问题
        /// </summary>
        private List<FacilityOpenConditions> necessaryProblemList = new List<FacilityOpenConditions>();

        /// <summary>
        /// 推荐条件问题
        /// </summary>
        private List<FacilityOpenConditions> betterForProblemList = new List<FacilityOpenConditions>();

        /// <summary>
        /// 无所谓条件问题
        /// </summary>
        private List<FacilityOpenConditions> noMatterProblemList = new List<FacilityOpenConditions>();

        /// <summary>
        /// 设施问题缓存
        /// </summary>
        public Dictionary<FacilityOpenConditionType, FacilityOpenConditions> FacilityProblemDic => facilityProblemDic;

        /// <summary>
        /// 设施问题缓存
        /// </summary>
        private Dictionary<FacilityOpenConditionType, FacilityOpenConditions> facilityProblemDic = new Dictionary<FacilityOpenConditionType, FacilityOpenConditions>();

        /// <summary>
        /// 该设施的运营状态核心类实例
        /// </summary>
        public IFacilityState FacilityState => facilityOverwrideState == null ? facilityBaseState : facilityOverwrideState;

        /// <summary>
        /// 该设施的运营状态核心类实例
        /// </summary>
        private IFacilityState facilityBaseState;

        /// <summary>
        /// When non-null, FacilityState and IsServiceAvailable follow this instead of the base
        /// state. Open and Close keep updating facilityBaseState underneath, and that value shows
        /// again once SetOverrideState(null) clears the override.
        /// </summary>
        private IFacilityState facilityOverwrideState;

        /// <summary>
        /// 网格管理器中网格是否是运营中的数据
        /// </summary>
        public bool IsServiceAvailable => FacilityState?.IsServiceAvailable ?? false;

        /// <summary>
        /// 运营进度的分母和分子，X x is top，y is bottom，x/y，当x==y时合格，x>y时有问题，x<y时说明有问题，但小于默认-1
        /// </summary>
        public Vector2Int OperationProgress => operationProgress;

        /// <summary>
        /// 运营进度的分母和分子，X x is top，y is bottom，x/y，当x==y时合格，x>y时有问题，x<y时说明有问题，但小于默认-1
        /// </summary>
        private Vector2Int operationProgress;

        /// <summary>
        /// 获取设施名称
        /// </summary>
        public string FacilityName
        {
            get
            {
                // The name is resolved in three steps: the custom I18nText set by SetFacilityName
                // if it is valid, then the facility's configured name if the facility exists and
                // the name is non-empty, and finally the localized text for the "未配置" key.
                if (facilityName.IsValid)
                {
                    return facilityName.GetText();
                }

                if (facility && !string.IsNullOrEmpty(facility.GetFacilityName()))
                {
                    return facility.GetFacilityName();
                }

                return Framework.I18nMgr.GetText("未配置", null);
            }
        }

        /// <summary>
        /// 设施的持有者
        /// </summary>
        public Organization Owner => organization;

        /// <summary>
        /// 实时维护费用计算
        /// </summary>
        /// <value></value>
        public int maintenanceCost
        {
            get
            {
                if (organization != null)
                {
                    // Multiplies the base facility cost by the organization factor, the game-speed
                    // reward factor and the configured multiplier, then adds the organization's
                    // property value, and truncates to int. Example: 100 × 1.2 × 1 × 0.5 + 5.9 =
                    // 65.9, which gives 65. A facility without an organization costs 0.
                    return (int)(facility.maintenanceCost * organization.maintenanceFactor
                        * Module<GameLoopSpeedModule>.Instance.RewardFactor
                        * Module<GameLoopSpeedModule>.Instance.Config.maintenanceCostMul.GetConfig() + organization.maintenanceCostByProperty.Value);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 覆盖使用的墙壁贴图
        /// </summary>
        public int overwrideWallID = -1;

        /// <summary>
        /// 覆盖使用的地板贴图
        /// </summary>
        public int overwrideGroundID = -1;

        /// <summary>
        /// The room display is refreshed right away, so the new ground texture id shows without
        /// waiting for Update.
        /// </summary>
        public void SetOverrideGround(int i)
        {
            overwrideGroundID = i;
            room.RefreshRoomDisplay();
        }

        /// <summary>
        /// Same as SetOverrideGround, for the wall texture id.
        /// </summary>
        public void SetOverrideWall(int i)
        {
            overwrideWallID = i;
            room.RefreshRoomDisplay();
        }

        /// <summary>
        /// Must be called once before any other use. It links the room, prepares the ground and
        /// navmesh, starts in CloseState, builds the conditions, and subscribes the events that
        /// Release later removes. The refresh at the end fills the environment values immediately,
        /// and needRefresh also makes the next Update refresh them again.
        /// </summary>
        public void Init(long instanceId, Room room, Facility facility)
        {
            this.instanceId = instanceId;
            this.room = room;
            this.facility = facility;
            room.facility = this;

            //如果该设施是在外部，不刷新地板，Boundary模块或者HallwayModule模块将会负责
            if (facility.isOutBoundFacility)
            {
                Module<MapModule>.Instance.MaplandSubModule.RefreshBoundDisplay();
            }

            if (room.GroundList != null)
            {
                // Walks backwards so that RemoveAt does not shift elements that have not been
                // visited yet.
                for (int i = this.room.GroundList.Count - 1; i >= 0; i--)
                {
                    var ground = this.room.GroundList[i];
                    // Affects only facilities of roomType.outside. Their ground objects that are
                    // not parented under the floor's GroundGroup are destroyed and dropped from
                    // the list; those already under GroundGroup are kept.
                    if ((facility.roomType == roomType.outside
                         && ground.transform.parent != Module<MapModule>.Instance.FloorViewSubModule
                             .GetFloorManager(room.floor).GroundGroup.transform))
                    {
                        ground.gameObject.DestroySelf();
                        this.room.GroundList.RemoveAt(i);
                    }
                }
            }

            room.SetNavmeshArea();

            // Every facility starts closed with isOpen false. The first condition pass decides
            // through UpdateFacilityOpenState whether Open runs.
            facilityBaseState = CloseState.State;
            room.isOutBoundRoom = facility.isOutBoundFacility;
            InitOperatingConditions();
            InitEvent();
            needRefresh = true;
            RefreshFacilityData();
        }

        /// <summary>
        /// 真正销毁，请确认已经删除了设施和容纳物
        /// </summary>
        /// <param name="showEffect"></param>
        public void Release(bool showEffect = true)
        {
            // The isRelease guard makes repeated calls no-ops, and IsDestroy reports it. Red
            // points are cleared first, while the organization is still known. Conditions are then
            // ended and the InitEvent subscriptions undone, and Close runs last so the close hooks
            // fire only if the facility was open.
            if(isRelease) return;
            isRelease = true;
            ClearRedPoints();
            ReleaseOperatingConditions();
            room.OnOccupyChanged -= SetNeedRefresh;
            room.OnFurnitureListChanged -= SetNeedRefresh;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshFacilityData);
            Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake -= OnNavmeshRebake;
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;
            Close(showEffect);
        }

        private void ClearRedPoints()
        {
            if(!organization)
                return;
            // The doubled braces in the interpolated string produce a literal {0} placeholder,
            // which is passed along with the organization id.
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, $"Organization.State.{{0}}.3.NecessaryProblem", organization.Id);
        }

        private void InitRedPoints()
        {
            if(!organization)
                return;
            // Adds the red point only when a necessary condition is currently failing, as recorded
            // in necessaryProblemList by the last check.
            if(HaveNecessaryProblem)
            {
                RedPointHelper.AddRedPointImportant(Singleton<RedPointManager>.Instance, $"Organization.State.{{0}}.3.NecessaryProblem", organization.Id);
            }
        }

        private void OnNavmeshRebake()
        {
            // The in-game branch classifies the cached condition results without re-running Check
            // and shows the open/close effects. The pre-load branch re-runs every Check and
            // suppresses the effects.
            if(Module<MapModule>.Instance.MapIsLoaded)
            {
                //在游戏中，如果该设施的营运状态发生变化，则应该播放开启或者关闭的提示动画
                CheckOperationStateAndControlOpenClose(false);
            }
            else
            {
                //当进入游戏前，只检查设施当前的营运状态
                CheckOperationStateAndControlOpenClose(true, false);
            }
        }

        private void ReleaseOperatingConditions()
        {
            Module<OrganizationModule>.Instance.OnOrganizationOpen -= OnOrganizationOpen;

            // Each condition is unsubscribed, has its red point released and receives OnEnd before
            // the list is emptied, which mirrors the setup in InitOperatingConditions.
            for (int i = OperatingConditionsInstance.Count - 1; i >= 0; i--)
            {
                FacilityOpenConditions item = OperatingConditionsInstance[i];
                item.OnValueChanged -= SetNeedRefreshCondition;
                item.ReleaseRedPoint();
                item.OnEnd();
            }

            OperatingConditionsInstance.Clear();
        }

        /// <summary>
        /// 设置设施名称
        /// </summary>
        /// <param name="facilityName"></param>
        public void SetFacilityName(I18nText facilityName)
        {
            // Once valid, this name overrides the configured facility name in FacilityName.
            this.facilityName = facilityName;
        }

        /// <summary>
        /// 设置新的组织
        /// </summary>
        /// <param name="organization"></param>
        public void SetOrganization(Organization organization)
        {
            // The old owner's CollectInteractiveSlot handler is detached and its red points
            // cleared before the swap. This way furniture changes in the room feed only the
            // current owner. The new owner collects slots at once and gets a red point if a
            // necessary problem already exists. Passing null only clears.
            if (this.organization != null)
            {
                room.OnFurnitureListChanged -= this.organization.CollectInteractiveSlot;
                ClearRedPoints();
            }

            this.organization = organization;
            if (this.organization != null)
            {
                room.OnFurnitureListChanged += organization.CollectInteractiveSlot;
                organization.CollectInteractiveSlot();
                InitRedPoints();
            }

            OnSetOrganization?.Invoke();
        }

        /// <summary>
        /// 覆盖运营状态
        /// </summary>
        /// <param name="facilityState"></param>
        public void SetOverrideState(IFacilityState facilityState)
        {
            // Passing null reverts to the base state. OnStateChange then re-applies furniture
            // services under the new effective state.
            facilityOverwrideState = facilityState;
            OnStateChange();
        }

        /// <summary>
        /// 运营状态发生变化时
        /// </summary>
        private void OnStateChange()
        {
            if(room != null)
            {
                // Every furniture piece in the room is enabled or disabled according to
                // IsServiceAvailable, which is false when the effective state is null.
                foreach (FurnitureInstance item in room.FurnitureInstances)
                {
                    if(IsServiceAvailable)
                    {
                        item.EnableService();
                    }
                    else
                    {
                        item.DisableService();
                    }
                }
            }

            OnStateChanged?.Invoke(FacilityState);
        }

        /// <summary>
        /// 设置在下一次Update时，额外刷新设施数据
        /// </summary>
        private void SetNeedRefresh()
        {
            // Sets a flag only, so several room events in one frame lead to a single
            // RefreshFacilityData in Update.
            needRefresh = true;
        }

        /// <summary>
        /// 设置在下一次Update时，额外检查运营条件
        /// </summary>
        private void SetNeedRefreshCondition()
        {
            // Sets a flag only, so several condition value changes in one frame lead to one
            // CheckOperationStateAndControlOpenClose in Update.
            needRefreshCondition = true;
        }

        /// <summary>
        /// 查找类型为TypeTypeTag的物件
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="furnitureInstances"></param>
        public void FindFurnitureWinthType(FurnitureTypeSelector tag, ICollection<FurnitureInstance> furnitureInstances)
        {
            // Appends matching furniture by type id without clearing the caller's collection, so
            // repeated calls accumulate duplicates.
            foreach (FurnitureInstance item in Room.FurnitureInstances)
            {
                if(item.PlaceableBase.FurnitureType.FurnitureTypeID == tag.FurnitureTypeID)
                {
                    furnitureInstances.Add(item);
                }
            }
        }

        /// <summary>
        /// 查找是包含类型为TypeTypeTag的物件
        /// </summary>
        /// <param name="tag"></param>
        public bool ContainsFurnitureWithType(FurnitureTypeSelectorV2 tag)
        {
            // Stops at the first furniture whose type id matches; an empty room returns false.
            foreach (FurnitureInstance item in Room.FurnitureInstances)
            {
                if(item.PlaceableBase.FurnitureType.FurnitureTypeID == tag.FurnitureTypeID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 是否是包含某一个物件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsFurnitureWithId(long id)
        {
            // Matches on PlaceableBase.Id, the placeable's id, and stops at the first hit.
            foreach (FurnitureInstance item in Room.FurnitureInstances)
            {
                if(item.PlaceableBase.Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 查找类型为TypeTypeTag的交互插槽
        /// </summary>
        /// <param name="type"></param>
        /// <param name="list"></param>
        public void FindInteractiveSlot(InteractiveSlotSelector type, List<InteractiveSlot> list)
        {
            // Appends every room slot whose Type equals the selector; the list is not cleared
            // first.
            foreach (InteractiveSlot item in Room.InteractiveSlotList)
            {
                if(item.Type == type)
                {
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// 查找类型为TypeTypeTag的交互插槽V2
        /// </summary>
        /// <param name="type"></param>
        /// <param name="list"></param>
        public void FindInteractiveSlot(InteractiveSlotSelectorV2 type, List<InteractiveSlot> list)
        {
            // Same as the other overload, for the V2 selector.
            foreach (InteractiveSlot item in Room.InteractiveSlotList)
            {
                if(item.Type == type)
                {
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// 获取指定类型的提供器插槽数量
        /// </summary>
        /// <param name="type">查询的设施</param>
        public int GetProviderSlotCount(InteractiveSlotSelectorV2 type)
        {
            // Sums three sources: matching room slots, plus the Count of each matching additional
            // interaction point on the room's furniture, plus whatever the GetExternalSlotCount
            // handlers add through the ref argument with checkIsFull false. Example: 2 room slots
            // plus one furniture point with Count 3 gives 5 before the handlers run. Each handler
            // sees the running total left by the previous one. A null room returns 0 and calls no
            // handlers.
            if (room == null)
            {
                return 0;
            }

            int result = 0;
            
            // 1. 从 Room 中查找指定类型的插槽
            if(room.InteractiveSlotList != null)
            {
                foreach (InteractiveSlot item in room.InteractiveSlotList)
                {
                    if(item != null && item.Type == type)
                    {
                        result++;
                    }
                }
            }

            // 2. 从 FurnitureInstance 的 AdditionalInteractionPoints 中查找
            foreach (FurnitureInstance furnitureInstance in room.FurnitureInstances)
            {
                if(furnitureInstance == null || furnitureInstance.furniture == null)
                {
                    continue;
                }

                // 获取家具的额外交互点配置
                AdditionalInteractionPoint[] additionalPoints = furnitureInstance.furniture.AdditionalInteractionPoints;
                if(additionalPoints != null && additionalPoints.Length > 0)
                {
                    foreach (var point in additionalPoints)
                    {
                        if(point.SlotType == type)
                        {
                            result += point.Count;
                        }
                    }
                }
            }

            // 3. 通过回调获取外部设施的插槽数量
            GetExternalSlotCount?.Invoke(false, ref result);

            return result;
        }

        /// <summary>
        /// 查找类型为TypeTypeTag的交互插槽，并且还可以被使用
        /// </summary>
        /// <param name="type"></param>
        public int GetCanUseProviderSlotCount(InteractiveSlotSelectorV2 type)
        {
            // Counts only room slots that are not full. It skips broken furniture but adds the
            // full Count of each matching additional point, and passes checkIsFull true to the
            // external handlers. Example: 3 matching slots with 1 full, plus an unbroken furniture
            // point with Count 2, gives 4 before the handlers run.
            int result = 0;
            foreach (InteractiveSlot item in Room.InteractiveSlotList)
            {
                if(item.Type == type)
                {
                    if(!item.isFull)
                    {
                        result++;
                    }
                }
            }
            
            foreach (FurnitureInstance furnitureInstance in room.FurnitureInstances)
            {
                if(furnitureInstance.isBroken)
                {
                    continue;
                }
            
                // 获取家具的额外交互点配置
                AdditionalInteractionPoint[] additionalPoints = furnitureInstance.furniture.AdditionalInteractionPoints;
                if(additionalPoints != null && additionalPoints.Length > 0)
                {
                    foreach (var point in additionalPoints)
                    {
                        if(point.SlotType == type)
                        {
                            result += point.Count;
                        }
                    }
                }
            }

            // 3. 通过回调获取外部设施的可用插槽数量
            GetExternalSlotCount?.Invoke(true, ref result);

            return result;
        }

        /// <summary>
        /// 获取ai开始计算的坐标，仅用于npc寻路类型的指定空间
        /// </summary>
        /// <returns></returns>
        public Vector3 GetFacilityBottomCenter()
            => room?.RoomCenter ?? Vector3.zero;

        /// <summary>
        /// 根据指定层级获取设施的中心点
        /// </summary>
        /// <param name="floor">要获取中心点的楼层</param>
        /// <returns>指定楼层的设施中心点，如果设施不存在则返回Vector3.zero，指定楼层没有信息则返回默认中心点</returns>
        public Vector3 GetFacilityBottomCenter(int floor)
        {
            // Uses the per-floor center from FloorInfos when this floor has an entry, otherwise
            // the room's default center. It returns Vector3.zero without a room.
            if (room == null)
                return Vector3.zero;

            // 首先尝试从FloorInfos中获取指定楼层的中心点
            if (room.FloorInfos.TryGetValue(floor, out var floorInfo))
            {
                return floorInfo.RoomCenter;
            }
            
            // 如果没有找到指定楼层的信息，则返回默认中心点
            return room.RoomCenter;
        }

        /// <summary>
        /// 仅用于设施信息栏的情报输入
        /// </summary>
        public Vector3 GetFacilityWorldPosition()
        {
            // Without a room, returns a point far outside the map instead of throwing. Focus and
            // GetPosition pass this value on.
            if (room == null)
            {
                return new Vector3(-10_000, -10_000, -10_000);
            }

            // Converts the room's grid-space center to world space with TiledMapTransfrom.
            return TiledMapTransfrom.GridPosToworldPos(room.GetRoomCenter());
        }
        
        /// <summary>
        /// 仅用于设施信息栏的情报输入(中心)
        /// </summary>
        public Vector3 GetFacilityWorldPositionCenter()
        {
            if (room == null)
            {
                return new Vector3(-10_000, -10_000, -10_000);
            }

            var point = TiledMapTransfrom.GridPosToworldPos(room.GetRoomCenter());
            point.y += 0.35355338f; //half of wall height 
            return point;
        }

        private void InitEvent()
        {
            // Each subscription here has a matching removal in Release. Any event added here must
            // also be removed there, otherwise released facilities keep receiving callbacks. The
            // five-minute timer calls RefreshFacilityData directly rather than through the flag.
            room.OnOccupyChanged += SetNeedRefresh; // 设置刷新标志位，在下一次Update时刷新数据
            room.OnFurnitureListChanged += SetNeedRefresh; // 设置刷新标志位，在下一次Update时刷新数据
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshFacilityData);
            Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake += OnNavmeshRebake;
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
        }

        private void I18nMgrOnOnLanguageChanged(Language language)
        {
            // A language change re-runs every condition check and shows open/close effects if the
            // state flips.
            CheckOperationStateAndControlOpenClose(true, true);
        }

        /// <summary>
        /// Uses SerializationUtility.CreateCopy to deep-copy the facility-specific and common
        /// condition configs, so each instance's Setup and Check work on its own objects. The two
        /// sets are merged, nulls are dropped and the result is sorted by priority. The first real
        /// check is deferred 0.01 seconds through the TaskRunner.
        /// </summary>
        private void InitOperatingConditions()
        {
            OperatingConditionsInstance = new List<FacilityOpenConditions>();

            if (facility.OperatingConditions != null)
            {
                FacilityOpenConditions[] operatingConditionsInstance = (FacilityOpenConditions[])SerializationUtility.CreateCopy(facility.OperatingConditions);

                OperatingConditionsInstance.AddRange(operatingConditionsInstance);
            }

            if (facility.CommonConfig != null && facility.CommonConfig.OperatingConditions != null)
            {

                List<FacilityOpenConditions> conditions = (List<FacilityOpenConditions>)SerializationUtility.CreateCopy(facility.CommonConfig.OperatingConditions);

                OperatingConditionsInstance.AddRange(conditions);
            }

            OperatingConditionsInstance.RemoveAll(tmp => tmp == null);
            // Sorts ascending, so priorities 3, 1, 2 become 1, 2, 3. The loops over this list run
            // from the end, so the highest priority is handled first. List.Sort is not stable, so
            // equal priorities may swap places.
            OperatingConditionsInstance.Sort((a, b) => a.priority.CompareTo(b.priority));

            for (int i = OperatingConditionsInstance.Count - 1; i >= 0; i--)
            {
                FacilityOpenConditions item = OperatingConditionsInstance[i];
                item.Setup(this);
                item.OnStart();

                item.OnValueChanged += SetNeedRefreshCondition;
            }

            Module<OrganizationModule>.Instance.OnOrganizationOpen += OnOrganizationOpen;

            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(0.01f, true, StartCheckCondition);
        }

        private void OnOrganizationOpen(Organization obj)
        {
            // Reacts only when the organization that opened is this facility's non-null owner.
            if (obj == organization && obj != null)
            {
                StartCheckCondition();
            }
        }

        /// <summary>
        /// 动态添加操作条件
        /// </summary>
        public void AddOperatingCondition(FacilityOpenConditions condition)
        {
            // The condition is appended without re-sorting, so the backward loops handle it first.
            // It is checked immediately rather than waiting for the deferred start.
            if (condition == null)
            {
                return;
            }

            OperatingConditionsInstance.Add(condition);
            condition.Setup(this);
            condition.OnStart();
            condition.OnValueChanged += SetNeedRefreshCondition;

            condition.Check();
        }

        /// <summary>
        /// 动态移除操作条件
        /// </summary>
        /// <param name="condition"></param>
        public void RemoveOperatingCondition(FacilityOpenConditions condition)
        {
            if (condition == null)
            {
                return;
            }

            // Returns when the condition is not in the list, so OnEnd and the unsubscribe never
            // run for an unknown or already removed condition.
            if(!OperatingConditionsInstance.Remove(condition))
            {
                return;
            }

            condition.OnValueChanged -= SetNeedRefreshCondition;
            condition.OnEnd();
        }

        /// <summary>
        /// 开始运行，进行一次检查
        /// </summary>
        public void StartCheckCondition()
        {
            // Runs Check on every condition and syncs its red point with the owner, or releases it
            // when there is none. The flag set afterwards makes the next Update classify the
            // results and open or close the facility.
            for (int i = OperatingConditionsInstance.Count - 1; i >= 0; i--)
            {
                FacilityOpenConditions item = OperatingConditionsInstance[i];
                item.Check();
                if(organization)
                {
                    item.RefreshRedPoint(organization);
                }
                else
                {
                    item.ReleaseRedPoint();
                }
            }
            SetNeedRefreshCondition();
        }

        public void RefreshFacilityData()
        {
            // Environment values come first. The fire and owner-break effects inside that step run
            // during every refresh, including the five-minute timer.
            RefreshBrightnessAndNoiseAndTemperatureData();
            RefreshCleanlinessData();

            // 派发设施设备发生改变的事件
            EventHelper.Dispatch(
                this, MapLogicEvent.OnFacilityDetailChanged,
                FacilityEA<FacilityDetailChangedEA>.Get(instanceId)
            ).Recycle();

            // Raised after the global MapLogicEvent dispatch, whose argument object is recycled
            // right after dispatch.
            OnFacilityDetailChanged?.Invoke();
        }

        /// <summary>
        /// 检查设施营运状态并控制资源的开启和关闭
        /// </summary>
        public void CheckOperationStateAndControlOpenClose(bool checkConditions = false, bool showEffect = true)
        {
            // Classification must come first, because UpdateFacilityOpenState reads
            // HaveNecessaryProblem from the lists that CheckFacilityOperationState refills.
            CheckFacilityOperationState(checkConditions);
            UpdateFacilityOpenState(showEffect);
        }

        /// <summary>
        /// 更新设施开启状态
        /// </summary>
        private void UpdateFacilityOpenState(bool showEffect = true)
        {
            // Any failing necessary condition closes the facility; otherwise it opens. Both calls
            // return early when the facility is already in that state.
            if (HaveNecessaryProblem)
            {
                Close(showEffect);
            }
            else
            {
                Open(showEffect);
            }
        }

        /// <summary>
        /// Set by room events and Init, consumed by Update to run RefreshFacilityData once.
        /// </summary>
        private bool needRefresh;
        /// <summary>
        /// Set by condition value changes and StartCheckCondition, consumed by Update to re-check
        /// and open or close.
        /// </summary>
        private bool needRefreshCondition;
        /// <summary>
        /// Set once by Release; it blocks a second release and backs IsDestroy.
        /// </summary>
        private bool isRelease;

        /// <summary>
        /// 检查设施运营状态并触发相应的回调方法
        /// </summary>
        private void CheckFacilityOperationState(bool checkConditions = false)
        {
            // All three lists, the problem dictionary and the progress are rebuilt from scratch
            // each call. The old progress is kept only to detect a change at the end.
            necessaryProblemList.Clear();
            betterForProblemList.Clear();
            noMatterProblemList.Clear();
            var oldOperationProgress = operationProgress;
            operationProgress = default;
            facilityProblemDic.Clear();

            for (int i = OperatingConditionsInstance.Count - 1; i >= 0; i--)
            {
                var item = OperatingConditionsInstance[i];

                if (checkConditions)
                {
                    item.Check();
                }

                CheckCondition(item);
                if(organization)
                {
                    item.RefreshRedPoint(organization);
                }
                else
                {
                    item.ReleaseRedPoint();
                }
            }

            //如果有必要问题，就添加红点
            var b = HaveNecessaryProblem;
            // Uses the unique variant while problems persist, so repeated checks do not pile up
            // red points. When no necessary problem is left, the point is cleared.
            if (organization)
            {
                if (b)
                {
                    RedPointHelper.AddUnqiueRedPointImportant(Singleton<RedPointManager>.Instance, $"Organization.State.{{0}}.3.NecessaryProblem", organization.Id);
                }
                else
                {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, $"Organization.State.{{0}}.3.NecessaryProblem", organization.Id);
                }
            }

            // Dispatched on every call, whether or not any list actually changed.
            EventHelper.Dispatch(this, MapLogicEvent.OnFacilityProblemChanged, FacilityEA<FacilityProblemChangedEA>.Get(instanceId)).Recycle();

            // Vector2Int inequality compares both components, so a change in either numerator or
            // denominator fires the progress events.
            if (oldOperationProgress != operationProgress)
            {
                EventHelper.Dispatch(this, MapLogicEvent.OnFacilityOperationProgressChanged,
                    FacilityOperationProgressChangedEA.Get(instanceId, oldOperationProgress, operationProgress)
                ).Recycle();

                OnFacilityOperationProgressChanged?.Invoke();
            }
        }

        private void CheckCondition(FacilityOpenConditions item)
        {
            // Conditions that fail, and display-level conditions even when they pass, are
            // recorded. Display and any other level not listed in the switch go only into
            // facilityProblemDic, while StaffNeeded and ActivityNeeded share noMatterProblemList.
            if (!item.IsTrue || item.Level == FacilityOperationState.display)
            {
                switch (item.Level)
                {
                    case FacilityOperationState.necessary:
                        necessaryProblemList.Add(item);
                        break;
                    case FacilityOperationState.betterFor:
                        betterForProblemList.Add(item);
                        break;
                    case FacilityOperationState.StaffNeeded:
                        noMatterProblemList.Add(item);
                        break;
                    case FacilityOperationState.ActivityNeeded:
                        noMatterProblemList.Add(item);
                        break;
                }

                // TryAdd keeps the first condition of each type. Because the caller walks the
                // priority-sorted list from the end, that is the highest-priority recorded
                // condition of the type.
                facilityProblemDic.TryAdd(item.ConditionType, item);
            }

            // Every condition adds its progress, pass or fail, and x is capped at y after each
            // addition. Example: (1, 1) plus (2, 1) gives (3, 2), which is capped to (2, 2).
            operationProgress += item.progress;
            operationProgress.x = Mathf.Min(operationProgress.x, operationProgress.y);
        }

        public void Update()
        {
            // Data is refreshed before conditions are checked. Each flag is reset after its call,
            // so a request raised during that call is absorbed instead of causing another pass.
            if (needRefresh)
            {
                RefreshFacilityData();
                needRefresh = false;
            }

            if (needRefreshCondition)
            {
                CheckOperationStateAndControlOpenClose();
                needRefreshCondition = false;
            }
        }

        /// <summary>
        /// 刷新Brightness、Noisiness、Beautiful、Temperature、LevelPoint数值
        /// </summary>
        private void RefreshBrightnessAndNoiseAndTemperatureData()
        {
            // Values restart from zero every refresh, and temperature restarts from the
            // TennkiModule temperature plus the furniture contributions. Level points are summed
            // as a double and truncated at the end, so 7.9 becomes 7.
            brightness = 0;
            noisiness = 0;
            beautiful = 0;
            levelPoint = 0;
            double a = 0;
            temperature = Module<TennkiModule>.Instance.Temperature;
            foreach (FurnitureInstance item in Room.FurnitureInstances)
            {
                if(item != null)
                {
                    // Furniture without a PlaceableBase contributes nothing, not even brightness,
                    // noise or temperature.
                    if(item.PlaceableBase == null)
                    {
                        continue;
                    }

                    // Brightness and noise are clamped after every addition, so the order matters.
                    // Contributions of 2.5, 1.0 and -0.8 give 2.5, then 3.0 (clamped), then 2.2,
                    // whereas clamping once at the end would give 2.7.
                    brightness += item.GetBrightness();
                    brightness = Math.Clamp(brightness, 0.0, 3.0);
                    noisiness += item.GetNoise();
                    noisiness = Mathf.Clamp01(noisiness);
                    beautiful += item.PlaceableBase.organizationProperty.Beautiful;
                    a += item.PlaceableBase.organizationProperty.LevelPoints;
                    temperature += item.GetTemperature();
                }
            }

            // Temperature is clamped to [-273, 1000] before the fire and break thresholds are
            // tested.
            temperature = Mathf.Clamp(temperature, -273, 1000);
            // Above 60 degrees, with the fire module enabled, each furniture piece gains
            // temperature × FireCoefficient × 0.0001 per refresh. At 100 degrees and coefficient 1
            // that is 0.01, so 0.995 becomes 1.005. Once the value passes 1 and the item is not
            // already burning, a fire is added and the progress resets to 0.
            if (Module<DisasterModule>.Instance.FireModule.enabled && temperature > 60)
            {
                foreach (FurnitureInstance item in Room.FurnitureInstances)
                {
                    if(item != null)
                    {
                        item.FireProgress += temperature * item.FireCoefficient * 0.0001f;
                        if (item.FireProgress > 1 && !Module<DisasterModule>.Instance.FireModule.fires.ContainsKey(item))
                        {
                            Module<DisasterModule>.Instance.FireModule.AddFire(item, 0.1f, false, false, false);
                            item.FireProgress = 0;
                        }
                    }
                }
            }

            //设施破产
            if (temperature > 500 && Owner != null)
            {
                // Runs on each refresh where the clamped temperature exceeds 500 and an owner
                // exists.
                Owner.Break();
            }

            levelPoint = (int)a;
        }

        /// <summary>
        /// 重新计算清洁度
        /// </summary>
        private void RefreshCleanlinessData()
        {
            // Averages the block cleanliness over the occupied cells. A missing block counts as 0
            // but still counts in the divisor: values 1.0, 0.5 and a missing block give 1.5 / 3 =
            // 0.5. A room with no occupied cells counts as fully clean (1).
            float anumber = 0;

            foreach (Vector3Int occupy in Room.Occupy)
            {
                anumber += Module<MapModule>.Instance.GetBlockUnsafe(occupy)?.Cleanliness ?? 0;
            }

            cleanliness = Room.Occupy.Count <= 0 ? 1 : anumber / Room.Occupy.Count;
        }

        private void Open(bool showEffect = true)
        {
            // Order: the effect, the detail events, owner enable, the tick subscription, the open
            // hook, then the base state switch. OnStateChange comes after the switch, so the
            // furniture services see OpenState unless an override is set.
            if (IsOpen)
            {
                return;
            }

            isOpen = true;
            
            // 播放设施打开效果
            if(showEffect)
            {
                ObjectTable.GetGameObjectDataInstanceComponment<RoomShineLine>("RoomShineLine_Open").SetData(Room);
            }

            EventHelper.Dispatch(this, MapLogicEvent.OnFacilityDetailChanged,
                FacilityEA<FacilityDetailChangedEA>.Get(instanceId)
            ).Recycle();

            OnFacilityDetailChanged?.Invoke();
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged?.Invoke();

            if(Owner != null)
            {
                Owner.SetEnable(true);
            }

            // The 20-minute listener is added only when a tick hook is configured. Close removes
            // it under the same condition, so the add and the remove stay paired.
            if (facility.onTickEvent != null)
            {
                Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(OnTickAction);
            }

            OnOpenAction();
            facilityBaseState = OpenState.State;
            foreach (var item in room.FurnitureInstances)
            {
                item.Owner = item.Owner;
            }

            OnStateChange();
            OnOpenStateChanged?.Invoke(true);
            Module<MapModule>.Instance.FacilitySubModule.NotifyMapFacilityStateChanged(this);
        }

        private void Close(bool showEffect = true)
        {
            // Mirrors Open in reverse: owner disabled, tick listener removed, close hook run, then
            // CloseState applied and furniture services updated.
            if (!IsOpen)
            {
                return;
            }

            isOpen = false;
            
            // 播放设施关闭效果
            if(showEffect)
            {
                ObjectTable.GetGameObjectDataInstanceComponment<RoomShineLine>("RoomShineLine_Close").SetData(Room);
            }

            EventHelper.Dispatch(this, MapLogicEvent.OnFacilityDetailChanged,
                FacilityEA<FacilityDetailChangedEA>.Get(instanceId)
            ).Recycle();

            OnFacilityDetailChanged?.Invoke();
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged?.Invoke();

            if (Owner != null)
            {
                Owner.SetEnable(false);
            }

            if (facility.onTickEvent != null)
            {
                Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(OnTickAction);
            }

            OnCloseAction();
            facilityBaseState = CloseState.State;

            OnStateChange();
            OnOpenStateChanged?.Invoke(false);
            Module<MapModule>.Instance.FacilitySubModule.NotifyMapFacilityStateChanged(this);
        }

        public void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
        }

        /// <summary>
        /// 当设施开启运营时会执行的操作
        /// </summary>
        public void OnOpenAction()
        {
            // Public, so it can also run outside Open without any change to isOpen or the state.
            if (facility.onOpenEvent != null)
            {
                facility.onOpenEvent.Invoke(this);
            }
        }

        /// <summary>
        /// 当设施在运营状态下，时间每流逝20分钟时所执行的逻辑
        /// </summary>
        public void OnTickAction()
        {
            // Subscribed only while the facility is open and a tick hook exists, so it runs every
            // 20 in-game minutes of operation.
            if (facility.onTickEvent != null)
            {
                facility.onTickEvent.Invoke(this);
            }
        }

        /// <summary>
        /// 当设施关闭运营时会执行的操作
        /// </summary>
        public void OnCloseAction()
        {
            if (facility.onCloseEvent != null)
            {
                facility.onCloseEvent.Invoke(this);
            }
        }

        /// <summary>
        /// Only stored by DebugMode and returned by GetDebug.
        /// </summary>
        public bool debug;

        public void DebugMode(bool mode)
        {
            debug = mode;
        }

        public bool GetDebug() { return debug; }

        /// <summary>
        /// Dragging is disabled, which matches the empty BeginDrag, Draging and EndDrag.
        /// </summary>
        public bool CanDrag => false;

        /// <summary>
        /// True once Release has run.
        /// </summary>
        public bool IsDestroy => isRelease;

        /// <summary>
        /// The explicit interface implementation reports false, while Select and DeSelect still
        /// forward to the room.
        /// </summary>
        bool I_Selecteable.canSelect => false;

        public MapLayer SelectedType => MapLayer.Facility;

        /// <summary>
        /// Selection, deselection and hover-enter forward to the Room without a null check; only
        /// OnLeaveOverTarget checks for a null room.
        /// </summary>
        public void Select() => Room.Select();

        public void DeSelect() => Room.DeSelect();

        public void OnOverTarget() => Room.OnOverTarget();

        public void OnLeaveOverTarget()
        {
            if(Room != null)
            {
                Room.OnLeaveOverTarget();
            }
        }

        public void Focus(float speed = 0.1f)
        {
            // Switches the view to the floor of the first occupied cell, when there is one, before
            // moving the camera to the world center with a fixed 0.1 lerp time.
            if(Room.Occupy.Count > 0)
            {
                Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(Room.Occupy[0].y, true);
            }

            Module<CameraModule>.Instance.MainControl.MoveTo(GetFacilityWorldPosition(), lerp: true, lerpTime: 0.1f);
        }

        /// <summary>
        /// 立刻追踪
        /// </summary>
        public void FocusImmediately()
        {
            // Reads Occupy[0] directly, so the room must occupy at least one cell. The camera
            // jumps without lerp.
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(Room.Occupy[0].y, true);
            Module<CameraModule>.Instance.MainControl.MoveTo(GetFacilityWorldPosition(), lerp: false, lerpTime: 0.1f);
        }

        public void BeginDrag(Vector3 screenPos)
        {
        }

        public void Draging(Vector3 screenPos)
        {
        }

        internal void OnFacilityLevelUp()
        {
            // The level-up effect plays only once the map is loaded. The configured hook and the
            // event still run during loading.
            if (Module<MapModule>.Instance.MapIsLoaded)
            {
                ObjectTable.GetGameObjectDataInstanceComponment<RoomShineLine>("RoomShineLine_LvUp").SetData(Room);
            }
            
            if (facility.onLevelUpEvent != null)
            {
                facility.onLevelUpEvent.Invoke(this);
            }

            OnFacilityLvChanged?.Invoke();
        }

        /// <summary>
        /// Raises the level event without the effect or the configured hook.
        /// </summary>
        public void NotifyFacilityLvChanged()
        {
            OnFacilityLvChanged?.Invoke();
        }

        internal void OnFacilityLevelDown()
        {
            // Same sequence as OnFacilityLevelUp, with the level-down effect and hook.
            if (Module<MapModule>.Instance.MapIsLoaded)
            {
                ObjectTable.GetGameObjectDataInstanceComponment<RoomShineLine>("RoomShineLine_LvDown").SetData(Room);
            }
            
            if (facility.onLevelDownEvent != null)
            {
                facility.onLevelDownEvent.Invoke(this);
            }

            OnFacilityLvChanged?.Invoke();
        }

        public void EndDrag(Vector3 screenPos)
        {
        }

        public Vector3 GetPosition()
        {
            // Same value as GetFacilityWorldPosition, including the far-off point when there is no
            // room.
            return GetFacilityWorldPosition();
        }

        public void ResetIsOpen()
        {
            // Clears the flag only, with no hooks, effects or state switch, so the next Open runs
            // its full sequence again.
            isOpen = false;
        }
    }
}
