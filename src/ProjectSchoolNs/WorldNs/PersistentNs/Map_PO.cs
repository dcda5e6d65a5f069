/*
 * Serializable save-data classes for a map. Map_PO gathers one part per subsystem, such as ground,
 * walls, buildings, rooms, furniture, facilities, organizations, land and cleanliness. Each part
 * shown here is a plain container of ids, positions and per-item records. Lists and
 * SerializeValueDict fields are created in initializers, so a newly created part starts empty
 * rather than null.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.OrganizationalNs;
using ModFrameworkNs.Publish;
using UnityEngine;
using ProjectSchoolNs.WorldNs.MapNs;

namespace ProjectSchoolNs.WorldNs.PersistentNs
{
    [Serializable]
    public class Map_PO
    {
        //地图尺寸
        public Vector3Int MapSize;

        //地面
        public Ground_PO Ground;
        public Wall_PO Wall;
        /// <summary>
        /// Two building formats sit side by side: Building_PO describes one building with a name,
        /// style id and point list, while Building_POV2 lists many buildings as BuildingItem_POV2
        /// records.
        /// </summary>
        public Building_PO Building;
        public Building_POV2 BuildingV2;
        public Room_PO Room;

        //家具
        public Furniture_PO Furniture;
        public Facility_PO Facility;
        public Organization_PO Organization;
        public Land_PO Land;

        //清洁
        public Cleanliness_PO Cleanliness;
        public Wonder_PO wonder;
        public OutSide_PO outSide_PO;
        public OutSideBlock_PO outSideBlock_PO;
        public ProcedureStructurePO ProcedureStructure_PO;
        public bool IsEditorPO { get; set; }
    }

    [Serializable]
    public class Land_PO
    {
        public List<int> PlayerHaveLand = new List<int>();
    }

    [Serializable]
    public class Ground_PO
    {
        public List<int> GroundIds = new List<int>();
        /// <summary>
        /// Holds ModAssetLocationMapping&lt;int&gt; entries next to the plain id list, both
        /// starting empty.
        /// </summary>
        public List<ModAssetLocationMapping<int>> GroundIdsMapping = new List<ModAssetLocationMapping<int>>();
    }

    [Serializable]
    public class Wall_PO
    {
        public List<ModAssetLocationMapping<int>> WallIdsMapping = new List<ModAssetLocationMapping<int>>();
    }
    [Serializable]
    public class Building_POV2
    {
        public List<BuildingItem_POV2> Buildings = new List<BuildingItem_POV2>();
    }

    [Serializable]
    public class BuildingItem_POV2
    {
        /// <summary>
        /// Guid is still a serialized field, but the attribute marks it obsolete in favor of
        /// InstanceId; RoomItem_PO does the same.
        /// </summary>
        [Obsolete("Use InstanceId")]
        public string Guid;
        public long InstanceId;
        public string customName;
        public BuildingPoint_PO[] Points;
        public string buildingSites;
        public Vector3Int[] holes;
        /// <summary>
        /// Both override ids start at -1, so an item created in code without them carries -1 rather
        /// than 0.
        /// </summary>
        public int overwrideWallID=-1;
        public int overwrideGroundID=-1;
    }


    [Serializable]
    public class Building_PO
    {
        public string Guid;
        public string BuildingName;
        public int BuildingStyleID;
        public List<BuildingPoint_PO> Items = new List<BuildingPoint_PO>();
    }

    [Serializable]
    public class Room_PO
    {
        public List<RoomItem_PO> RoomItems = new List<RoomItem_PO>();
    }

    [Serializable]
    public class RoomItem_PO
    {
        [Obsolete("use InstanceId")]
        public string Guid;
        public long InstanceId;
        public string Name;
        public int WallID;
        public int GroundID;
        public bool IsBuildingPad;
        public List<Vector3Int> Points = new List<Vector3Int>();
    }


    [Serializable]
    public class Furniture_PO
    {
        public List<FurnitureItem_PO> FurnitureItems = new List<FurnitureItem_PO>();
        /// <summary>
        /// Created in the initializer like the list above, so a new instance never has it null;
        /// OutsideBlockItem_PO does the same.
        /// </summary>
        public SerializeValueDict SerializeValueDict = new SerializeValueDict();
    }

    [Serializable]
    public class Facility_PO
    {
        public List<FacilityItem_PO> FacilityItems = new List<FacilityItem_PO>();
    }

    [Serializable]
    public class Cleanliness_PO
    {
        public List<CleanlinessItem_PO> CleanlinessItems = new List<CleanlinessItem_PO>();
    }

    [Serializable]
    public class OutsideBlockItem_PO
    {
        public long contentID;
        public int remaining;
        public SerializeValueDict SerializeValueDict = new SerializeValueDict();
    }
}
