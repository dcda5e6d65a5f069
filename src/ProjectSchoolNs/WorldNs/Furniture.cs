/*
 * Data asset describing a furniture type: its prefab choices, grid footprint, build conditions,
 * and service, resource and navmesh settings. TakePrefab picks a prefab for the room the piece
 * goes into. GetBuildGUI builds and caches a placement preview assembled from config tiles for the
 * footprint and slot positions. GetPadOccupy and GetBuildCondition hand out the footprint and
 * condition data, while GetExteriorType and IsExteriorType read the interior bits of the
 * condition's bound points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Jobs;
using Sirenix.OdinInspector;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.UINs;
using Unity.Mathematics;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine.AI;
using UnityExtensions.Tween;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.MapNs;
using Object = UnityEngine.Object;
namespace ProjectSchoolNs.WorldNs
{
    [Serializable,CreateAssetMenu(menuName = "DataTable/MapData/Furniture/New Furniture")]
    public class Furniture : PlaceableBase
    {
        public MapStateTempleteV2 BuildConditionV2 = new MapStateTempleteV2();

        public GameObject prefab;

        public List<FacilityTypePrefabPart> FacilityTypePrefabParts;

        // Placement
        public Vector3Int buildSnapSize;
        public bool enableSnap;

        public PadBlock[] PadOccupy; // List of padmasks, starting from south-west(0, 0) sorted as ZX axis.

        // PlacementGUI
        [SerializeField]
        GameObject BuildGUI;

        public Zennerix.FourDirAxis previewDir;
        public float previewSize = 1;

        /// <summary>
        /// Only positive masks count, so a zero mask means no resource.
        /// </summary>
        public bool isResourceProvider => provideResourceType > 0;
        public bool isResourceConsumer => consumeResourceType > 0;

        public bool isLight => FurnitureType.isLight;
        public bool isWindowOrDoor => FurnitureType.isWindow || FurnitureType.isDoor;

        /// <summary>
        /// Returns the first facility-specific part whose type ID matches the owning room's
        /// facility and that has a prefab assigned. Any other owner, a room without a facility, or
        /// no match falls back to prefab.
        /// </summary>
        public override GameObject TakePrefab(Area owner)
        {
            if (FacilityTypePrefabParts != null && FacilityTypePrefabParts.Count > 0 && owner is Room room &&
                room.facility != null)
            {
                var targetType = room.facility.Facility.facilityType;
                foreach (var part in FacilityTypePrefabParts)
                {
                    if (part.FacilityType == targetType.FacilityTypeID && part.Prefab)
                    {
                        return part.Prefab;
                    }
                }
            }

            return prefab;
        }

        public SpecialBuildableEntry[] specialEntries;

        public bool canEarthQuakeMove;
        public bool cannotBreak;
        public bool AllowInfiniteInteractive = false;
        [Tooltip("有些大家具里面可以进去, 所以不影响navmesh")]
        public bool noNavmeshObstacle;
        [Tooltip("有些贴墙家具, 如墙洞, 可以被选择穿透")]
        public bool canSelectPenetrate;
        [Tooltip("没有集群建造延迟时间")]
        public bool noMultBuildDilay;
        [Tooltip("没有建造完成表现动画")]
        public bool noBuildAnimation;

        public GroundCheckType groundCheckType;
        public bool alongBoundary;

        [Tooltip("0是无限")]
        public int maxBuildCount;

        public bool ModTemplate = true;

        public Optional<RuntimePlatform>[] LimitPlatforms;

        public bool ShowDestoryMessage;

        [I18nText]
        public I18nText DestoryMessage;

        /// <summary>
        /// Prefers the explicitly assigned BuildGUI, then the shared cache; a cached object that
        /// was destroyed tests false and is rebuilt. A new preview is named after the furniture,
        /// placed under the shared root and left inactive.
        /// </summary>
        public GameObject GetBuildGUI()
        {
            if (BuildGUI)
            {
                return BuildGUI;
            }
            
            if (MapFurnitureSubModule.buildGUIDict.TryGetValue(this, out var gui) && gui)
            {
                return gui;
            }

            gui = GenerateBuildGUI(this);
            gui.name = FurnitureNameI18n.Value;
            gui.transform.parent = MapFurnitureSubModule.buildGUIRoot;
            gui.SetActive(false);
            MapFurnitureSubModule.buildGUIDict[this] = gui;
            return gui;
        }

        /// <summary>
        /// Assembles the preview from config tiles, checked in order. The two special type IDs get
        /// one wall piece, and a single pad with both north and east wallpaper bits gets the corner
        /// piece. Otherwise each pad adds one tile and each uncovered slot position adds a slot
        /// marker.
        /// </summary>
        public static GameObject GenerateBuildGUI(Furniture furniture)
        {
            var result = new GameObject().AddComponent<FurnitureBuildGUI>();
            var config = Framework.ConfigMgr.GetConfig<FurnitureSubModuleConfig>();
            if (furniture.FurnitureType.FurnitureTypeID == 13 || furniture.FurnitureType.FurnitureTypeID == 14)
            {
                // Picks a wall piece by pad count halved; for example, 4 pads give 2 units and
                // config.walls[1].
                var wallUnits = furniture.PadOccupy.Length / 2;
                var clone = UnityEngine.Object.Instantiate(config.walls[wallUnits-1]);
                result.Add(clone,Vector3Int.zero);
                return result.gameObject;
            }

            // 试探性。
            var mask = furniture.PadOccupy[0].PadMask;
            if (furniture.PadOccupy.Length == 1 && ((mask & BlockState.wallPaper_N) != 0) &&
                ((mask & BlockState.wallPaper_E) != 0))
            {
                var clone = UnityEngine.Object.Instantiate(config.wallPaper1x1Corner);
                result.Add(clone, Vector3Int.zero);
                return result.gameObject;
            }

            // Per pad only the first matching bit counts, in the order furniture, north wall,
            // north wallpaper, and a pad with none of them adds nothing. Only ground tiles and
            // slots have their y scaled by 2.5.
            foreach (var pad in furniture.PadOccupy)
            {
                if ((pad.PadMask & BlockState.furnitrue) != 0)
                {
                    var clone = UnityEngine.Object.Instantiate(config.ground1x1);
                    var pos = (Vector3) pad.Position;
                    pos.y *= 2.5f;
                    clone.transform.position = pos;
                    result.Add(clone, pad.Position);
                }
                else if ((pad.PadMask & BlockState.wall_N) != 0)
                {
                    var clone = UnityEngine.Object.Instantiate(config.wall1x1);
                    clone.transform.position = pad.Position;
                    result.Add(clone, pad.Position);
                }
                else if ((pad.PadMask & BlockState.wallPaper_N) != 0)
                {
                    var clone = UnityEngine.Object.Instantiate(config.wallPaper1x1);
                    clone.transform.position = pad.Position;
                    result.Add(clone, pad.Position);
                }
            }

            // Slot markers come only from the first entry of the condition's DataList and are
            // turned 180 degrees about y.
            foreach (var (pos, _) in furniture.BuildConditionV2.DataList[0].GetData())
            {
                // 构造Slot的时候回把中心位占用的Pad抹掉, 会导致中心位被抹掉时会将在中心位置生成slot, 需要谨慎判断
                var coveredByPad = furniture.PadOccupy.Any(pad => pad.Position == pos);
                if (coveredByPad) continue;
                var clone = UnityEngine.Object.Instantiate(config.slot1x1);
                var tempPos = (Vector3) pos;
                tempPos.y *= 2.5f;
                clone.transform.position = tempPos;
                clone.transform.localEulerAngles = new Vector3(0, 180, 0);
                result.Add(clone, pos);
            }

            return result.gameObject;
        }

        /// <summary>
        /// Ignores position and direction. It returns the stored array itself, or an empty array
        /// when the field is null or empty.
        /// </summary>
        public override PadBlock[] GetPadOccupy(Vector3 pos, Zennerix.FourDirAxis dir)
        {
            return PadOccupy!= null && PadOccupy.Length > 0 ? PadOccupy : Array.Empty<PadBlock>();
        }

        public override MapStateTempleteV2 GetBuildCondition()
        {
            return BuildConditionV2;
        }

        /// <summary>
        /// Adds each distinct InteractiveSlot type ID found on the prefab and its children to
        /// selectors, skipping IDs already present; a missing prefab leaves selectors unchanged.
        /// </summary>
        public override void GetSlotType(ICollection<int> selectors)
        {
            if (prefab == null)
            {
                return;
            }

            using (CollectionPool.GetCollectionScope<List<InteractiveSlot>>(out var result))
            {
                prefab.GetComponentsInChildren(result);
                foreach (var slot in result)
                {
                    var id = slot.Type.InteractiveSlotTypeID;
                    if (!selectors.Contains(id))
                    {
                        selectors.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the bound condition points. A point counts only if bit 0 of stateData.y is set,
        /// and then bit 0 of stateData.x marks it interior, clear exterior. Both kinds give Mixed
        /// and one kind gives that kind; no counted point, or non-point bound data, gives
        /// Arbitrary. For example, x values 1 and 0 on two bound points give Mixed, and the loop
        /// stops as soon as both kinds are seen.
        /// </summary>
        public FurnitureExteriorType GetExteriorType()
        {
            var isInterior = false;
            var isExterior = false;
            if (BuildConditionV2.StateBoundData is MapStatePointDataV2 points)
            {
                foreach (var (_, stateBlock) in points.data)
                {
                    // 并不是所有的点上都有Bound
                    if ((stateBlock.stateData.y & 1) <= 0)
                    {
                        continue;
                    }

                    var isInt = (stateBlock.stateData.x & 1) > 0;
                    isInterior |= isInt;
                    isExterior |= !isInt;

                    if (isInterior && isExterior)
                    {
                        break;
                    }
                }
            }

            if (isExterior && isInterior)
            {
                return FurnitureExteriorType.Mixed;
            }

            if (isInterior)
            {
                return FurnitureExteriorType.Interior;
            }

            if (isExterior)
            {
                return FurnitureExteriorType.Exterior;
            }

            return FurnitureExteriorType.Arbitrary;
        }

        /// <summary>
        /// True as soon as one counted bound point lacks the interior bit, so it agrees with
        /// GetExteriorType returning Exterior or Mixed.
        /// </summary>
        public bool IsExteriorType()
        {
            if (BuildConditionV2.StateBoundData is MapStatePointDataV2 points)
            {
                foreach (var (_, stateBlock) in points.data)
                {
                    // 并不是所有的点上都有Bound
                    if ((stateBlock.stateData.y & 1) <= 0)
                    {
                        continue;
                    }

                    if ((stateBlock.stateData.x & 1) <= 0)
                        return true;
                }
            }

            return false;
        }

        public float transparency = 1;

        public Vector3Int pos;

        public enum BuildingWallShowType
        {
            None,
            Hide,
            Full,
        }

        public BuildingWallShowType buildingWallShowType;

        public AdditionalInteractionPoint[] AdditionalInteractionPoints;

        public float overrideServiceRange;

        public int serviceCapacity;

        [FacilityServiceSelector]
        [Tooltip("给不提供服务的家具选个服务, 以增加服务容量. 提供服务的家具不要选")]
        public long addCapacityToService;

        public int ExhibitsPoint=5;

        [RangeFieldLayerSelector]
        public long fakeService;

        [FurnitureResourceLayerSelector]
        public long provideResourceType;

        public int provideResourceCount;

        [FurnitureResourceLayerSelector]
        public long consumeResourceType;

        public int consumeResourceCount;

        public bool useOverwridUpdateNavMeshFloor;
        public int[] overwridUpdateNavMeshFloor;

        public bool disableMove;
        public bool disallowDelete;

        public bool isWonderFurniture;

        [ProjectSchoolNs.GameItemNs.ItemSelector]
        public long GameItemId;

        [ColorUsage(false, true)]
        public Color lightIntensity;

        public ExtraFurnitureCondition extraCondition;
    }
}
