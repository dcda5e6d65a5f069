/*
 * Validates placing content on map cells: each class implements I_MapStateCheckable, whose Check
 * takes one MapStateCheckData for a cell and returns false to reject it. On rejection a check ORs
 * a ReasonEnum flag into reason.resonEnum or adds a localized message to reason.stringReason, the
 * latter only when that set is not null. The data object carries the block's requirements, its
 * position in the block box and in the world, and a counter for multi-cell checks; it is pooled
 * and cleared on recycle. Most checks read live map state through Module<MapModule>.Instance, and
 * some keep state between calls on one instance.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs.MapNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using UnityExtensions;
using Zennerix.Map;
using Sirenix.OdinInspector;
using Unity.Mathematics;
namespace ProjectSchoolNs.WorldNs.MapNs
{
    /// <summary>
    /// 检查在地图的位置(越界)
    /// </summary>
    public class CheckPointInMap : I_MapStateCheckable
    {
        /// <summary>
        /// Shared instance; the check keeps no state of its own.
        /// </summary>
        public static CheckPointInMap Instance { get; } = new CheckPointInMap();
        /// <summary>
        /// Both a point outside the map and a point MaplandSubModule reports as not held fail with
        /// the same outofRange flag.
        /// </summary>
        public bool Check(MapStateCheckData CheckData)
        {
            var value = new int3(CheckData.worldGridPosition.x, CheckData.worldGridPosition.y,
                CheckData.worldGridPosition.z);
            if (!Module<MapModule>.Instance.CheckPointInMap(value))
            {
                CheckData.reason.resonEnum |= ReasonEnum.outofRange;
                return false;
            }

            if (!Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(value))
            {
                CheckData.reason.resonEnum |= ReasonEnum.outofRange;
                return false;
            }
            return true;
        }
    }

    //数据检查
    //基于ecs
    public class CheckMapStateData : I_MapStateCheckable
    {
        /// <summary>
        /// When true, the bits of value 60 are removed from both the current and the required state
        /// before comparing, and wall reasons are not recorded.
        /// </summary>
        public bool IgnoreWall = false;
        /// <summary>
        /// When true, cells on local layer 0 get the ground bit added to both requirement and mask.
        /// </summary>
        public bool requireGround;
        /// <summary>
        /// Optional; its carpet, ceiling and ground-check settings change the mask and requirement
        /// below.
        /// </summary>
        public Furniture furniture;
        public FurnitureInstance furnitureInstance;

        public CheckMapStateData(bool IgnoreWall = false)
        {
            this.IgnoreWall = IgnoreWall;
        }
        public bool Check(MapStateCheckData CheckData)
        {
            //检查自身数据是否满足
            var requireData = CheckData.StateBoundData.stateData.x;
            var bitMask = CheckData.StateBoundData.stateData.y;
            //检查额外条件
            if (furniture)
            {
                if (furniture.extraCondition.HasFlag(ExtraFurnitureCondition.IsCarpet))
                {
                    // For carpet or ceiling furniture the bit of value 2 stops being compared and
                    // the carpet (or ceiling) bit is compared instead; requireData is unchanged,
                    // so that bit must be clear on the cell unless requireData already sets it.
                    bitMask &= ~2;
                    bitMask |= (int)BlockState.carpet;
                }
                else if (furniture.extraCondition.HasFlag(ExtraFurnitureCondition.IsCeiling))
                {
                    bitMask &= ~2;
                    bitMask |= (int)BlockState.ceiling;
                }
            }

            //检查地板
            if (requireGround || bitMask.GetBit(1) || furniture && furniture.groundCheckType == GroundCheckType.ForceCheck)
            {
                if (CheckData.dataLocalPosition.y == 0)
                {
                    if (furniture == null || furniture.groundCheckType != GroundCheckType.NoCheck)
                    {
                        requireData |= (int)BlockState.ground;
                        bitMask |= (int)BlockState.ground;
                    }
                }
            }


            //当有实体
            if (furnitureInstance != null)
            {
                //检查是否占据了位置
                if (!furnitureInstance.GetOccupy().Contains(CheckData.worldGridPosition))
                {
                    return true;
                }
            }

            // Only the masked bits of the cell's current state take part in the comparison.
            var curVaule = Module<MapModule>.Instance.GetBlock(CheckData.worldGridPosition).State &
                           bitMask; //获取点位状态数据
            if (IgnoreWall)
            {
                curVaule = curVaule & ~60;
            }

            // E.g. required 0b0110, mask 0b0011 and cell state 0b0101 compare 0b0010 against
            // 0b0001, so the check fails and diff below is 0b0011.
            var requireData_temp = requireData &
                                   bitMask; //用此点的状态和检查掩码进行与运算,查看需要检查的数据是否和预期一致,不一致返回false
            if (IgnoreWall)
            {
                requireData_temp = requireData_temp & ~60;
            }

            if (curVaule != requireData_temp)
            {
                //记录错误
                int diff = requireData_temp ^ curVaule;
                // For the wall and wallpaper groups, a requirement with every bit of the group set
                // gives the "need" reason, one with none set the "need no" reason, and a partial
                // one falls back to needWall.
                if(!IgnoreWall&&(diff & (int)BlockState.AllWall) > 0)
                {
                    if ((requireData_temp & (int)BlockState.AllWall) == (int)BlockState.AllWall)
                        CheckData.reason.resonEnum |= ReasonEnum.needWall;
                    else if ((requireData_temp & (int)BlockState.AllWall) == 0)
                        CheckData.reason.resonEnum |= ReasonEnum.neednoWall;
                    else
                        CheckData.reason.resonEnum |= ReasonEnum.needWall;  
                }
                // inout differences give inside when the requirement sets every inout bit and
                // outside otherwise; furniture and carpet follow the same two-way rule.
                if ((diff & (int)BlockState.inout) > 0)
                {
                    if ((requireData_temp & (int)BlockState.inout) == (int)BlockState.inout)
                        CheckData.reason.resonEnum |= ReasonEnum.inside;
                    else
                        CheckData.reason.resonEnum |= ReasonEnum.outside;
                }

                if ((diff & (int)BlockState.AllWindow) > 0)
                {
                    if ((requireData_temp & (int)BlockState.AllWindow) == (int)BlockState.AllWindow)
                        CheckData.reason.resonEnum |= ReasonEnum.needWindow;
                    else if ((requireData_temp & (int)BlockState.AllWall) == 0)
                        CheckData.reason.resonEnum |= ReasonEnum.neednoWindow;
                    else
                        CheckData.reason.resonEnum |= ReasonEnum.needWall;
                }


                if ((diff & (int)BlockState.AllwallPaper) > 0)
                {
                    if ((requireData_temp & (int)BlockState.AllwallPaper) == (int)BlockState.AllwallPaper)
                        CheckData.reason.resonEnum |= ReasonEnum.needwallPaper;
                    else if ((requireData_temp & (int)BlockState.AllwallPaper) == 0)
                        CheckData.reason.resonEnum |= ReasonEnum.neednowallPaper;
                    else
                        CheckData.reason.resonEnum |= ReasonEnum.needWall;
                }

                if ((diff & (int)BlockState.furnitrue) > 0)
                {
                    if ((requireData_temp & (int)BlockState.furnitrue) == (int)BlockState.furnitrue)
                        CheckData.reason.resonEnum |= ReasonEnum.needFurniture;
                    else
                        CheckData.reason.resonEnum |= ReasonEnum.neednoFurniture;
                }

                if ((diff & (int)BlockState.carpet) > 0)
                {
                    if ((requireData_temp & (int)BlockState.carpet) == (int)BlockState.carpet)
                        CheckData.reason.resonEnum |= ReasonEnum.needCarpet;
                    else
                        CheckData.reason.resonEnum |= ReasonEnum.needNoCarpet;
                }

                // Ceiling and ground differences each give one fixed reason, whichever way they
                // differ.
                if ((diff & (int)BlockState.ceiling) > 0)
                {
                    CheckData.reason.resonEnum |= ReasonEnum.needNoCeiling;
                }

                if ((diff & (int)BlockState.ground) > 0)
                {
                    CheckData.reason.resonEnum |= ReasonEnum.needGround;
                }

                // A mismatch fails even when the differing bits belong to no group above and no
                // reason was added.
                return false;
            }

            return true;
        }
    }

    //检测facility功能组件数据是否符合要求
    //基于ecs
    public class CheckFacilityData : I_MapStateCheckable
    {
        /// <summary>
        /// When set, cells the instance does not occupy skip the facility-type test, though the
        /// broken-facility test still runs first.
        /// </summary>
        public FurnitureInstance furnitureInstance;

        public bool Check(MapStateCheckData CheckData)
        {
            //检查的区域设施是否损坏
            var tar = Module<MapModule>.Instance.GetArea(CheckData.worldGridPosition);
            MapFacility mapFacility = null;
            if (tar is Zennerix.Map.Room room)
            {
                if (Module<MapModule>.Instance.FacilitySubModule
                    .TryGetMapFacilityByRoom(room, out mapFacility))
                {
                        if (mapFacility.organization && mapFacility.organization.isBroken)
                        {
                            CheckData.reason.stringReason?.Add(Framework.I18nMgr.GetText("设施已损坏，无法建造新的家具", null));
                            return false;
                        }
                }
            }

            //block要求第二个数字为0时，为无设施需求
            if (CheckData.StateBoundData.facilityNeededData.FacilityTypeID <= 0)
            {
                return true;
            }
            
            //当有实体
            if (furnitureInstance != null)
            {
                //检查是否占据了位置
                if (!furnitureInstance.GetOccupy().Contains(CheckData.worldGridPosition))
                {
                    return true;
                }
            }
            
            // The cell passes when its room's facility has the needed type, or when the facility's
            // organization template has an MModActuator as its source; with no facility the
            // template lookup uses id 0.
            var FacilityType = CheckData.StateBoundData.facilityNeededData;

            
            //第二等于设施id
            if (mapFacility?.Facility.facilityType == (FacilityTypeSelector)FacilityType ||
                 //当建筑设施类型中组织id符合该block时，该类型为例外
                Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(mapFacility?.organization?.TemplateId ??0,out OrganizationBase organizationBase)&& organizationBase.sources is ModNs.MModActuator)  
            {
                return true;
            }
                
            
                // Otherwise a message naming the needed facility type is added; since stringReason
                // is a set, the same message from many cells appears once.
                CheckData.reason.stringReason?.Add(
                    Framework.I18nMgr.GetFormartText("放置区域缺少内容", "放置区域需要包含{0} \n",
                        new object[] { FacilityType.FacilityTypeBlock.GetText() }));

                return false;
        }
    }

    //检查设施内家具数量上限
    public class CheckFacilityFurnitureLimitData : I_MapStateCheckable
    {
        private Furniture furniture;
        /// <summary>
        /// Extra count added to each condition's current progress before comparing with its limit.
        /// </summary>
        private int ghostCount;

        public CheckFacilityFurnitureLimitData(Furniture furniture, int ghostCount = 0)
        {
            this.furniture = furniture;
            this.ghostCount = ghostCount;
        }

        public bool Check(MapStateCheckData CheckData)
        {
            // Pooled set of the furniture's slot types, returned to the pool when the using block
            // ends.
            using (CollectionPool.GetHashSetScope<int>(out var slotTypes))
            {
                furniture.GetSlotType(slotTypes);
                var room = Module<MapModule>.Instance.GetArea(CheckData.worldGridPosition) as Zennerix.Map.Room;
                // Cells outside a room, or in a room with no facility, pass without any limit
                // test.
                if (room != null && Module<MapModule>.Instance.FacilitySubModule
                        .TryGetMapFacilityByRoom(room, out MapFacility mapFacility))
                {
                    //移动同一房间内的家具时，不计入新增数量
                    if (GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.furnitureMover &&
                        furniture == GlobalToolsModule.furnitureMover.buildFurniture &&
                        room == GlobalToolsModule.furnitureMover.currentFurniture.Owner)
                    {
                        ghostCount = 0;
                    }

                    foreach (var condition in mapFacility.OperatingConditionsInstance)
                    {
                        if (condition is FurnitureNeeded furnitureNeeded)
                        {
                            if (furnitureNeeded.noLimit || !(furnitureNeeded.tag == furniture.FurnitureType))
                                continue;
                            // GetProgress x is compared as the current count and y as the limit,
                            // e.g. progress (3,4) passes with ghostCount 1 (4 <= 4) and fails with
                            // 2 (5 > 4). Unlimited conditions and other furniture types are
                            // skipped.
                            if (furnitureNeeded.GetProgress().x + ghostCount <= furnitureNeeded.GetProgress().y)
                                continue;

                            CheckData.reason.stringReason?.Add(
                                Framework.I18nMgr.GetFormartText("无法放置更多", "无法在{0}放置更多的{1} \n",
                                    new object[] { mapFacility.FacilityName, furnitureNeeded.tag.furnitureTypeBlock.GetText() }));
                            return false;
                        }

                        if (condition is SlotNeeded slotNeeded)
                        {
                            if (slotNeeded.noLimit || !slotTypes.Contains(slotNeeded.type.InteractiveSlotTypeID))
                                continue;

                            // Each extra copy adds as many slots of this type as the prefab has in
                            // its children, e.g. 2 slots, ghostCount 1 and progress (3,4) give 3 +
                            // 2 = 5 > 4, which fails.
                            var slotCount = furniture.prefab.GetComponentsInChildren<Zennerix.Map.InteractiveSlot>()
                                .Count(slot => slot.Type == slotNeeded.type);
                            if (slotNeeded.GetProgress().x + ghostCount * slotCount <= slotNeeded.GetProgress().y)
                                continue;

                            CheckData.reason.stringReason?.Add(
                                Framework.I18nMgr.GetFormartText("无法放置更多", "无法在{0}放置更多的{1} \n",
                                    new object[] { mapFacility.FacilityName, slotNeeded.type.interactiveSlotBlock.GetText() }));
                            return false;
                        }

                        if (condition is SpecificFurnitureNeeded specificFurnitureNeeded)
                        {
                            // Matched by furniture id rather than by type, with the same limit
                            // rule.
                            if (!specificFurnitureNeeded.noLimit && specificFurnitureNeeded.furniture == furniture.Id)
                            {
                                if (specificFurnitureNeeded.GetProgress().x + ghostCount > specificFurnitureNeeded.GetProgress().y)
                                {
                                    CheckData.reason.stringReason?.Add(
                                        Framework.I18nMgr.GetFormartText("无法放置更多", "无法在{0}放置更多的{1} \n",
                                            new object[] { mapFacility.FacilityName, furniture.FurnitureNameI18n.GetText() }));
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }
        }
    }

    /// <summary>
    /// For blocks with a furniture type id above 0, requires furniture in the block's slot at this
    /// cell with exactly that type; other blocks pass.
    /// </summary>
    public class CheckFurnitureData : I_MapStateCheckable
    {
        public static CheckFurnitureData Instance { get; } = new CheckFurnitureData();
        public bool Check(MapStateCheckData CheckData)
        {
            //Block的家具需求
            var state = CheckData.StateBoundData.furnitureNeededData;
            //是否是放置在地板的家具，是否有符合的furniture
            if (state.furnitureType.FurnitureTypeID > 0)
            {
                //是否有家具符合
                var value = Module<MapModule>.Instance.GetFurniture(CheckData.worldGridPosition,
                    state.slot);
                if (value == null||value.PlaceableBase.FurnitureType!=state.furnitureType)
                {
                    CheckData.reason.stringReason?.Add(
                        Framework.I18nMgr.GetFormartText("放置区域缺少内容", "放置区域需要包含{0} \n",
                            new object[] { state.furnitureType.furnitureTypeBlock.GetText() }));

                    return false;
                }
            }
            return true;
        }
    }
    public class CheckCeilingFurnitureData : I_MapStateCheckable
    {
        public Furniture furniture;

        public bool Check(MapStateCheckData CheckData)
        {
            // With no furniture set, the check passes.
            if (furniture == null) return true;
            // Furniture counts as ceiling-mounted by its IsCeiling flag or when any pad block's
            // mask contains the ceiling bit.
            bool isCeiling = furniture.extraCondition.HasFlag(ExtraFurnitureCondition.IsCeiling);
            if (!isCeiling)
            {
                foreach (var padBlock in furniture.PadOccupy)
                {
                    if ((padBlock.PadMask & BlockState.ceiling) == BlockState.ceiling)
                    {
                        isCeiling = true;
                        break;
                    }
                }
            }
            if (isCeiling)
            {
                // The cell above is tested: if it belongs to a room and is one of that room's air
                // points, placement fails with the needs-ceiling message; outside any room it
                // passes.
                var pos = CheckData.worldGridPosition + Vector3Int.up;
                //有房间时，检查上层
                var room = Module<MapModule>.Instance.GetRoom(pos);
                if (room !=null)
                {
                    if (room.airPoint.Contains(pos))
                    {
                        CheckData.reason.stringReason?.Add(Framework.I18nMgr.GetText("需要放在天花板上", null));
                        return false;
                    }
                }
            }

            
            return true;
        }
    }
    public class CheckValidArea:I_MapStateCheckable
    {
        public static CheckValidArea Instance { get; } = new CheckValidArea();
        /// <summary>
        /// Rejects cells whose room's facility organization is a wonder, without adding any reason;
        /// as an explicit interface member, Check is reachable only through I_MapStateCheckable.
        /// </summary>
        bool I_MapStateCheckable.Check(MapStateCheckData CheckData)
        {
            var area = Module<MapModule>.Instance.GetArea(CheckData.worldGridPosition) as Room;
            var organ = area?.facility?.organization;
            if(organ && organ.isWonder)
                return false;
            return true;
        }
    }

    public class CheckInisdeFacilityData : I_MapStateCheckable
    {
        private MapFacility facility;
        private Furniture furniture;

        public CheckInisdeFacilityData(MapFacility facility, Furniture furniture)
        {
            this.facility = facility;
            this.furniture = furniture;
        }

        /// <summary>
        /// Set once any checked cell lies inside the facility room and never reset, so later calls
        /// on the same instance pass without testing.
        /// </summary>
        bool hasIn = false;

        public bool Check(MapStateCheckData CheckData)
        {
            // Doors, stairs and furniture allowed outside are exempt.
            if (furniture.FurnitureType.isDoor) return true;
            if (furniture.FurnitureType.isStair) return true;
            if (furniture.allowPlaceOutside) return true;
            if (hasIn) return true;

            hasIn = facility.Room.Occupy.Contains(CheckData.worldGridPosition);
            // Fails only once the caller's counter has reached the number of pad blocks with no
            // cell yet inside, e.g. with 3 pad blocks the failure can appear only when counter is
            // 3 or more.
            if (CheckData.counter >= furniture.PadOccupy.Length && !hasIn)
            {
                //当检查到最后一个data时，还是没有建造在室内，记录错误
                CheckData.reason.resonEnum |= ReasonEnum.outOfFacility;
                return false;
            }

            return true;
        }
    }
    
    //Building是否符合
    public class CheckBuildingData : I_MapStateCheckable
    {
        /// <summary>
        /// Accepts every cell and adds no reason.
        /// </summary>
        public bool Check(MapStateCheckData CheckData)
        {
            return true;
        }
    }

    public class CheckGroundData : I_MapStateCheckable

    {
        public static CheckGroundData Instance { get; } = new CheckGroundData();

        public bool Check(MapStateCheckData CheckData)
        {
            // Any world height above 0 fails, so only layer 0 is accepted.
            if (CheckData.worldGridPosition.y > 0)
            {
                CheckData.reason.stringReason?.Add(Framework.I18nMgr.GetText("只能建造在地面", null));
                return false;
            }

            return true;
        }
    }

    public class CheckSchoolBoundary : I_MapStateCheckable
    {
        public static CheckSchoolBoundary Instance { get; } = new CheckSchoolBoundary();

        public bool Check(MapStateCheckData CheckData)
        {
            var v0 = CheckData.worldGridPosition;
            // Passes only where VehicleModule reports the position near a road; otherwise the edge
            // message is added.
            if (Module<VehicleModule>.Instance.IsNearRoad(v0)) return true;
            CheckData.reason.stringReason?.Add(Framework.I18nMgr.GetText("key需要贴边", "需要靠近学校边缘"));
            return false;
        }
    }

    //数据类型
    public class MapStateCheckData : IPoolObject
    {
        /// <summary>
        /// Requirements of the block being checked, held by value.
        /// </summary>
        public MapStateBlockV2 StateBoundData;
        /// <summary>
        /// Position inside the block box; CheckMapStateData applies its ground rule where y is 0.
        /// </summary>
        public Vector3Int dataLocalPosition;
        public Vector3Int worldGridPosition;
        public CheckReson reason;

        //检查多个data 时 的计数
        public int counter;


        void IPoolObject.OnTake()
        {
        }

        /// <summary>
        /// Clears the per-cell fields but keeps the CheckReson object and sets its string set to
        /// null, so reason must be non-null here and a later user wanting messages must assign a
        /// new set.
        /// </summary>
        void IPoolObject.OnRecycle()
        {
               counter = 0;
        reason.stringReason = null;
        reason.resonEnum =0;
        StateBoundData = default;
        dataLocalPosition = default;
        worldGridPosition = default;
        }
    }

    /// <summary>
    /// Collects rejection causes: flags are ORed into resonEnum, and messages go into stringReason,
    /// which checks skip while it is null.
    /// </summary>
    public class CheckReson
    {
        public ReasonEnum resonEnum;
        public HashSet<string> stringReason;
    }
}
