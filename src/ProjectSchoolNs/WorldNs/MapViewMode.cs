/*
 * Shared map enums and small records: view and wall display modes, path-finding strategy flags,
 * navmesh areas, furniture and wall states, block state bit flags, special entries, serializable
 * furniture and facility records, and selection, map unit and parking contracts. The Flags enums
 * combine with bitwise OR and are tested with AND.
 */
using System;
using FrameworkNs;
using Zennerix;
using UnityEngine;

namespace  ProjectSchoolNs.WorldNs
{
    public enum MapViewMode
    {
        /// <summary>
        /// Values start at 1, so default(MapViewMode), which is 0, matches no named member.
        /// </summary>
        GlobalView = 1,
        PerFloor = 2
    }

    public enum WallShowType
    {
        halfHide,
        hide,
        full,
        none
    }

    [Flags]
    public enum FindPathStrategyMask
    {
        /// <summary>
        /// All is -1, with every bit set, so it contains any other mask.
        /// </summary>
        All = -1,
        Forward = 1 << 0,
        Reverse = 1 << 1,
        RelayPoint_Forward = 1 << 2,
        RelayPoint_Reverse = 1 << 3,
        /// <summary>
        /// All_RelayPoint is 4 | 8 = 12, and Normal below is 1 | 2 | 12 = 15, which covers the four
        /// defined strategies.
        /// </summary>
        All_RelayPoint = RelayPoint_Forward | RelayPoint_Reverse,
        Normal = Forward | Reverse | All_RelayPoint
    }

    public enum  NavmeshAreaEnum
    {
        /// <summary>
        /// Values are set by hand and skip 2 to 4 and 7.
        /// </summary>
        Walkable = 0,
        notWalkable = 1,
        Male = 5,
        Female = 6,
        Teacher = 8
    }

    public enum FurnitureState
    {
        Normal = 0,
        LackAssociatedFurniture = 1,
        Broken = 2,
        ProviderFullLoad = 3,
        Disconnected = 4,
    }

    [Flags]
    public enum BlockState
    {
        /// <summary>
        /// Bit 14 and bits 17 to 21 are unused; ground and hollow sit at bits 22 and 23.
        /// </summary>
        inout = 1 << 0,
        furnitrue = 1 << 1,
        wall_N = 1 << 2,
        wall_E = 1 << 3,
        wall_S = 1 << 4,
        wall_W = 1 << 5,
        window_N = 1 << 6,
        window_E = 1 << 7,
        window_S = 1 << 8,
        window_W = 1 << 9,
        
        wallPaper_N = 1 << 10,
        wallPaper_E = 1 << 11,
        wallPaper_S = 1 << 12,
        wallPaper_W = 1 << 13,
        
        carpet = 1 << 15,
        ceiling =1 << 16,
        
        ground = 1 << 22, //可以放置地基的类型
        hollow = 1 << 23, //掏空标志  类型
        /// <summary>
        /// AllWindow is 64 + 128 + 256 + 512 = 960.
        /// </summary>
        AllWindow = window_N | window_E | window_S | window_W,
        /// <summary>
        /// AllwallPaper is 1024 + 2048 + 4096 + 8192 = 15360, and AllFurniture below is furnitrue 2
        /// + 960 + 15360 = 16322.
        /// </summary>
        AllwallPaper = wallPaper_N | wallPaper_E | wallPaper_S | wallPaper_W,
        //设施/家具
        AllFurniture = furnitrue | AllWindow | AllwallPaper,
        /// <summary>
        /// AllWall is 4 + 8 + 16 + 32 = 60; AllFurniture shares no bit with it, so a wall mask and
        /// a furniture mask can be tested separately.
        /// </summary>
        AllWall = wall_N | wall_E | wall_S | wall_W
    }
    
    public enum WallState
    {
        wall = 0, //墙体状态
        exteriorCorner = 1, //外侧墙角状态
        interiorCorner = 2, //内侧墙角状态
    }

    public enum FurnitureExteriorType
    {
        Arbitrary,
        Interior,
        Exterior,
        Mixed,
    }

    /// <summary>
    /// A furniture id paired with a float weight.
    /// </summary>
    [Serializable]
    public struct PFurnitureId
    {
        public float Weight;

        [FurnitureSelector]
        public long FurnitureId;
    }

    /// <summary>
    /// Serializable per-cell pad record; each side's window-wall id is Optional, so any side can be
    /// left unset.
    /// </summary>
    [Serializable]
    public struct PadBlock
    {
        /*** 基础属性 ***/
        public Vector3Int Position; //位置
        public BlockState PadMask; //地块遮罩1 

        /*** 线属性 ***/
        //窗墙组件 需要handle形成double
        public Optional<Vector2Int> WindowWallMaskID_N;
        public Optional<Vector2Int> WindowWallMaskID_E;
        public Optional<Vector2Int> WindowWallMaskID_S;
        public Optional<Vector2Int> WindowWallMaskID_W;
        
        /*** 面属性 ***/
 
        public bool PadHole; // 空洞设置
        public int PadGroundID; //地面样式 ID
    }

    public enum SpecialBlockState
    {
        none,
        source,
        coveredRoom,
        unsatisfied
    }
    
    /// <summary>
    /// A furniture id paired with an array of facility ids.
    /// </summary>
    [Serializable]
    public struct SpecialFurnitureConfig
    {
        public long Id;
        public long[] FacilityIds;
    }


    public enum SpecialBuildableEntry
    {
        None,
        MemoryBuff,
        IntelligenceBuff,
        PerceptivityBuff,
        CorporeityBuff,
        MemoryAdd,
        IntelligenceAdd,
        PerceptivityAdd,
        CorporeityAdd,
        Level1Wonder,
        Level2Wonder,
        Relation,
        favor,
        ImproveRelation

    }

    public enum GroundCheckType
    {
        Default,
        Floor1Only,
        NoCheck,
        [Tooltip("用于地毯, 栅栏等")]
        ForceCheck,
    }
    
    /// <summary>
    /// Each option uses one bit, 1, 2 or 4, with None as 0, so options can be combined.
    /// </summary>
    public enum ExtraFurnitureCondition
    {
        None  = 0b00000000,
        IsCarpet = 0b00000001,
        IsCeiling = 0b00000010,
        NeedCarpet = 0b00000100, 
    }
    
    namespace WallNs
    {
        public delegate void OnWallDisplayModeChange(WallShowType currentWallDisplayMode);
    }

    /// <summary>
    /// Maps one type id to an array of ids.
    /// </summary>
    [Serializable]
    public struct FurnitureTypeConfigItem
    {
        public int TypeId;
        public long[] Ids;
    }

    /// <summary>
    /// Exposes a grid position for something on the map.
    /// </summary>
    public interface IMapUnit
    {
        Vector3Int GridPosition { get; }
    }

    /// <summary>
    /// Pairs a facility type picked with FacilityTypeSelector with a prefab.
    /// </summary>
    [Serializable]
    public struct FacilityTypePrefabPart
    {
        [FacilityTypeSelector]
        public int FacilityType;
        public GameObject Prefab;
    }

    /// <summary>
    /// Extra interaction slots of one slot type, with a count.
    /// </summary>
    [Serializable]
    public struct AdditionalInteractionPoint
    {
        public InteractiveSlotSelectorV2 SlotType;
        public int Count;
    }

    /// <summary>
    /// Selectable octree agent with a debug mode setter and query.
    /// </summary>
    public interface IDebuggableSelectable : I_Selecteable, I_SelectableOctreeAgent
    {
        void DebugMode(bool mode);
        bool GetDebug();
    }

    /// <summary>
    /// Selectable that reports CanDrag and takes begin, during and end drag calls with screen
    /// positions.
    /// </summary>
    public interface IDraggableSelectable : I_Selecteable, I_SelectableOctreeAgent
    {
       bool CanDrag { get; }

       void BeginDrag(Vector3 screenPos);
       void Draging(Vector3 screenPos);
       void EndDrag(Vector3 screenPos);
    }

    /// <summary>
    /// Exposes a ParkingLotWidget.
    /// </summary>
    public interface IParkingSpace
    {
        Zennerix.OrganizationSystem.ParkingLotWidget parkingLot{ get; }
    }
}
