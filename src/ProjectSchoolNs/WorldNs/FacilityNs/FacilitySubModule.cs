/*
 * Keeps the register of facilities placed in map rooms, together with the catalog behind them.
 * That catalog covers templates from the asset table and from mods, template lists per type from
 * config, and player blueprints with their prices. Each placed MapFacility is held in four
 * indexes: by instance id, by room, by template id and by type id. CreateNewFacility fills them,
 * and DeleteFacility and OnUnload empty them. Loading a map rebuilds facilities from saved items,
 * and saving writes them back by numeric ids. While started, the module charges summed maintenance
 * at each game day end, and OnUpdate advances every facility not marked destroyed.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using Zennerix.MissionSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using UnityEngine;

#endregion

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class FacilitySubModule : MapSubModule, IUpdatable
    {
        /// <summary>
        /// Mod organization and club assets, keyed by their facility template id.
        /// TryGetFacilityTemplate searches here only after the built-in asset table.
        /// </summary>
        public readonly Dictionary<long, IOrganizationCompositionModAsset> FacilityModAssets = new();

        /// <summary>
        /// Maps a facility type id to its configured template ids and is filled from config in
        /// OnLoad. The lookups by type read only the first id of each array.
        /// </summary>
        private readonly Dictionary<int, long[]> facilityTypeGuidMap = new();

        [FacilitySelector]
        public long DefaultFacilityGuid;

        /// <summary>
        /// Main index of placed facilities by instance id. The room, template and type indexes hold
        /// the same objects and are changed in the same calls.
        /// </summary>
        private Dictionary<long, MapFacility> mapFacilities = new();
        /// <summary>
        /// Maps a template id to its placed facilities. A set stays in the map after its last
        /// facility is deleted, so callers test Count rather than whether the key exists.
        /// </summary>
        private Dictionary<long, HashSet<MapFacility>> templateMapFacilities = new();
        /// <summary>
        /// Maps a facility type id to its placed facilities. The icon lookups read it so they can
        /// prefer a template that is already on the map.
        /// </summary>
        private Dictionary<int, HashSet<MapFacility>> mapFacilitiyTypes = new();

        public IReadOnlyDictionary<string, PlayerFacilityBlueprint> PlayerBlueprintDict => playerBlueprintDict;

        public Dictionary<long, HashSet<MapFacility>> TemplateMapFacilities => templateMapFacilities;

        /// <summary>
        /// Maps a room instance id to the facility in it. CreateNewFacility uses Dictionary.Add, so
        /// registering a second facility for the same room throws.
        /// </summary>
        private Dictionary<long, MapFacility> roomMapFacilityDict = new();

        /// <summary>
        ///     可克隆的设施类型
        /// </summary>
        public readonly HashSet<FacilityTypeSelector> clonableFacilityTypes = new();

        /// <summary>
        /// Player blueprints keyed by asset name, so adding one whose name already exists replaces
        /// the stored entry.
        /// </summary>
        private readonly Dictionary<string, PlayerFacilityBlueprint> playerBlueprintDict = new();

        /// <summary>
        ///     全局的建造额外价格
        /// </summary>
        public readonly Property<float> globalDeltaPriceProperty = new();

        /// <summary>
        ///     建造的额外价格表
        /// </summary>
        public readonly Dictionary<long, Property<float>> deltaPriceDict = new();

        /// <summary>
        ///     蓝图的价格
        /// </summary>
        private readonly Dictionary<FacilityBlueprint, int> blueprintPriceDict = new();

        public event System.Action onBlueprintChange;

        public event System.Action<MapFacility> OnAddFacility;

        public event System.Action<MapFacility> OnRemoveFacility;

        public Dictionary<long, MapFacility> MapFacilities => mapFacilities;

        public event System.Action<MapFacility> OnFacilityOpenStateChanged;

        /// <summary>
        /// A plain delegate field rather than an event, so assigning to it replaces every earlier
        /// subscriber.
        /// </summary>
        public System.Action OnFacilityChanged;

        /// <summary>
        /// A zero id counts as no template. The built-in table is searched before mod assets, so a
        /// mod asset that reuses a built-in id is not returned. The bool result comes from the
        /// found template object's own conversion, so a null template gives false.
        /// </summary>
        public bool TryGetFacilityTemplate(long id, out Facility facility)
        {
            if (id == 0)
            {
                facility = null;
                return false;
            }

            if (Singleton<FacilityAssetTable>.Instance.IdIndex.TryGet(id, out facility))
            {
                return facility;
            }

            if (FacilityModAssets.TryGetValue(id, out var modAsset))
            {
                facility = modAsset.Facility;
                return facility;
            }

            return false;
        }

        /// <summary>
        /// True only while at least one placed facility uses the template id; an empty leftover set
        /// gives false.
        /// </summary>
        public bool IsBuildFacility(long id)
        {
            return templateMapFacilities.TryGetValue(id, out var mapFacility)
                   && mapFacility.Count > 0;
        }


        /// <summary>
        /// A null room gives false. The overload taking an id skips that check.
        /// </summary>
        public bool TryGetMapFacilityByRoom(Room room, out MapFacility mapFacility)
        {
            if (room == null)
            {
                mapFacility = null;
                return false;
            }

            return roomMapFacilityDict.TryGetValue(room.InstanceId, out mapFacility);
        }

        public bool TryGetMapFacilityByRoom(long roomInstanceId, out MapFacility mapFacility)
        {
            return roomMapFacilityDict.TryGetValue(roomInstanceId, out mapFacility);
        }

        public bool TryGetMapFacility(long instanceId, out MapFacility mapFacility)
        {
            if (instanceId == 0)
            {
                mapFacility = null;
                return false;
            }

            return mapFacilities.TryGetValue(instanceId, out mapFacility);
        }

        /// <summary>
        /// Same lookup as TryGetMapFacility, but returns null for a zero or unknown id.
        /// </summary>
        public MapFacility GetMapFacility(long instanceId)
        {
            if (instanceId == 0)
            {
                return null;
            }

            if (!mapFacilities.TryGetValue(instanceId, out var mapFacility))
            {
                return null;
            }

            return mapFacility;
        }

        /// <summary>
        /// Reads the default template and the per-type template lists from config.
        /// facilityTypeGuidMap is cleared first so a reload does not keep old types, and a type id
        /// listed twice keeps its later entry.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            var facilitySubModuleConfig = GetConfig<FacilitySubModuleConfig>();
            DefaultFacilityGuid = facilitySubModuleConfig.DefaultFacilityId;
            facilityTypeGuidMap.Clear();
            foreach (var t in facilitySubModuleConfig.FacilityTypeConfigItems)
            {
                facilityTypeGuidMap[t.TypeId] = t.Ids;
            }

            CollectionUtility.AddRange(playerBlueprintDict, PlayerFacilityBlueprint.PlayerLoadAll(), t => t.name);

            foreach (var modAsset in Singleton<ModManager>.Instance.GameContext.OrganizationContext
                         .OrganizationCompositionModAssets)
            {
                // InitData runs before Facility is read, and assets without a Facility are left
                // out. Club assets are registered after composition assets, so a club asset with
                // the same facility id overwrites the earlier entry.
                modAsset.InitData();
                if (modAsset.Facility)
                {
                    FacilityModAssets[modAsset.Facility.Id] = modAsset;
                }
            }

            foreach (var modAsset in Singleton<ModManager>.Instance.GameContext.OrganizationContext.ClubModAssets)
            {
                modAsset.InitData();
                if (modAsset.Facility)
                {
                    FacilityModAssets[modAsset.Facility.Id] = modAsset;
                }
            }
        }


        /// <summary>
        /// The day-end handler is added here and removed in OnStop. The pair must stay balanced, or
        /// the maintenance charge would be taken more than once per day.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
        }

        /// <summary>
        /// Adds up maintenanceCost over every placed facility and takes it off as one charge. For
        /// example, costs of 30 and 20 lead to AddMoney(-50, Maintenance), and no facilities lead
        /// to AddMoney(0).
        /// </summary>
        private void OnGameDayEnd(int day)
        {
            var sum = 0;
            foreach (var facility in mapFacilities)
            {
                sum += facility.Value.maintenanceCost;
            }

            Module<SchoolModule>.Instance.AddMoney(-sum, MoneyUseType.Maintenance);
        }


        private void OnMonthChanged(int pre, int cur)
        {
        }


        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
            base.OnStop();
        }

        /// <summary>
        /// Each release is wrapped so one failing facility does not stop the rest from being
        /// released. The type and template sets are cleared here as well.
        /// </summary>
        protected override void OnUnload()
        {
            foreach (var (_, mapFacility2) in mapFacilities)
            {
                try
                {
                    mapFacility2.Release(false);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            mapFacilities.Clear();
            roomMapFacilityDict.Clear();
            templateMapFacilities.Clear();
            mapFacilitiyTypes.Clear();
            base.OnUnload();
            foreach (var t in playerBlueprintDict.Values)
            {
                UnityEngine.Object.Destroy(t);
            }
        }

        /// <summary>
        /// Path used for saved data: it resolves the template and the room by id and sets the room
        /// type from the template before building. It calls the core overload without notifyChanged
        /// and raises the change and add events itself, so CheckOperationStateAndControlOpenClose
        /// is not run here. It returns null for an unknown template id, and OnLoadFromMapPO relies
        /// on that to fall back to the default template.
        /// </summary>
        public MapFacility CreateNewFacility(long roomInstanceId, long facilityTemplateId, long instanceId)
        {
            if (!TryGetFacilityTemplate(facilityTemplateId, out var facility))
            {
                return null;
            }

            var room = Owner.GetRoom(roomInstanceId);
            room.roomtype = facility.roomType;
            var result = CreateNewFacility(room, facility, instanceId);
            OnFacilityChanged?.Invoke();
            OnAddFacility?.Invoke(result);
            return result;
        }

        /// <summary>
        /// Path used for new placements: it generates a fresh id and passes notifyChanged true, so
        /// the open state is checked and both events fire.
        /// </summary>
        public MapFacility CreateNewFacility(Room room, Facility facility)
        {
            return CreateNewFacility(room, facility, Utilities.NewUniqueLongId(), true);
        }

        /// <summary>
        /// Core registration shared by both public paths. The facility is initialised first and
        /// then added to the room and instance indexes. Those use Add, so a duplicate key throws.
        /// The template and type sets are created the first time a key is used. Events fire only
        /// when notifyChanged is true, so callers passing false must raise them themselves.
        /// </summary>
        public MapFacility CreateNewFacility(Room room, Facility facility, long instanceId, bool notifyChanged = false)
        {
            var mapFacility = new MapFacility();
            mapFacility.Init(instanceId, room, facility);
            roomMapFacilityDict.Add(room.InstanceId, mapFacility);
            mapFacilities.Add(instanceId, mapFacility);

            if (!templateMapFacilities.TryGetValue(facility.Id, out var mapFacilityHashSet))
            {
                mapFacilityHashSet = new HashSet<MapFacility>();
                templateMapFacilities[facility.Id] = mapFacilityHashSet;
            }

            mapFacilityHashSet.Add(mapFacility);

            if (!mapFacilitiyTypes.TryGetValue(mapFacility.Facility.facilityType.FacilityTypeID,
                    out mapFacilityHashSet))
            {
                mapFacilityHashSet = new HashSet<MapFacility>();
                mapFacilitiyTypes[mapFacility.Facility.facilityType.FacilityTypeID] = mapFacilityHashSet;
            }

            mapFacilityHashSet.Add(mapFacility);
            if (notifyChanged)
            {
                mapFacility.CheckOperationStateAndControlOpenClose(false, true);
                OnFacilityChanged?.Invoke();
                OnAddFacility?.Invoke(mapFacility);
            }

            return mapFacility;
        }

        //获取设施数量
        public int GetFacilityCount(long id)
        {
            if (!templateMapFacilities.TryGetValue(id, out var mapFacility))
            {
                return 0;
            }

            return mapFacility.Count;
        }

        /// <summary>
        /// Removes the facility from all four indexes, releases it, and then raises the events with
        /// the released object. The template and type sets are touched only when Facility is set,
        /// and an emptied set stays in its map.
        /// </summary>
        public void DeleteFacility(MapFacility facility)
        {
            if (facility.Facility != null)
            {
                if (templateMapFacilities.TryGetValue(facility.Facility.Id, out var mapFacilityHashSet))
                {
                    mapFacilityHashSet.Remove(facility);
                }

                if (mapFacilitiyTypes.TryGetValue(facility.Facility.facilityType.FacilityTypeID, out mapFacilityHashSet))
                {
                    mapFacilityHashSet.Remove(facility);
                }
            }

            mapFacilities.Remove(facility.InstanceId);
            roomMapFacilityDict.Remove(facility.Room.InstanceId);
            facility.Release(true);
            OnFacilityChanged?.Invoke();
            OnRemoveFacility?.Invoke(facility);
        }

        /// <summary>
        /// Finds the nearest facility with the given type id, measured in a straight line from its
        /// bottom centre. A needlevel below 0 turns the rank filter off. Otherwise a facility
        /// qualifies only when needlevel is at least its owner's StarRank, so needlevel 2 accepts
        /// ranks up to 2 and skips rank 3. Only a strictly smaller distance replaces the current
        /// best, so on a tie the first one met is kept. Returns null when nothing qualifies.
        /// </summary>
        public MapFacility FindFacilityByGridPosition(Vector3 gridPosition, FacilityTypeSelector type, bool needOpen = false,int needlevel= -1)
        {
            MapFacility result = null;
            var f = float.MaxValue;
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (mapFacility.Facility.facilityType.FacilityTypeID != type.FacilityTypeID)
                {
                    continue;
                }

                if (!mapFacility.IsOpen && needOpen)
                {
                    continue;
                }
                if (needlevel<0||needlevel>=mapFacility.Owner.StarRank)
                {
                    var dist = Vector3.Distance(mapFacility.GetFacilityBottomCenter(), gridPosition);
                    if (dist < f)
                    {
                        result = mapFacility;
                        f = dist;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first match in dictionary order, not the nearest. With needOpen false,
        /// closed facilities count too. This overload compares selectors with the != operator,
        /// while the int overload compares type ids.
        /// </summary>
        public MapFacility FindFacility(FacilityTypeSelector type, bool needOpen)
        {
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (mapFacility.Facility.facilityType != type)
                {
                    continue;
                }

                if (mapFacility.IsOpen || !needOpen)
                {
                    return mapFacility;
                }
            }

            return null;
        }

        public MapFacility FindFacility(int typeID, bool needOpen)
        {
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (mapFacility.Facility.facilityType.FacilityTypeID != typeID)
                {
                    continue;
                }

                if (mapFacility.IsOpen || !needOpen)
                {
                    return mapFacility;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when nothing matches; it never returns null.
        /// </summary>
        public List<MapFacility> FindAllFacilityFromType(FacilityTypeSelector type, bool needOpen)
        {
            var result = new List<MapFacility>();
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (mapFacility.Facility.facilityType != type)
                {
                    continue;
                }

                if (mapFacility.IsOpen || !needOpen)
                {
                    result.Add(mapFacility);
                }
            }

            return result;
        }

        //清除之前的数据
        public void CleanData()
        {
            if (mapFacilities.Count <= 0)
            {
                return;
            }

            var mapFacilities2 = new List<MapFacility>();
            foreach (var (_, mapFacility) in mapFacilities)
            {
                mapFacilities2.Add(mapFacility);
            }

            foreach (var facility in mapFacilities2)
            {
                DeleteFacility(facility);
            }
        }


        protected override void OnCleanMap()
        {
            base.OnCleanMap();
            CleanData();
        }

        /// <summary>
        /// A map without a facility section loads no facilities. Each saved item is rebuilt through
        /// the id-based CreateNewFacility, which raises the add events.
        /// </summary>
        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            var facility = mapPO.Facility;
            if (facility == null)
            {
                return;
            }

            for (var i = 0; i < facility.FacilityItems.Count; i++)
            {
                var facilityItem = facility.FacilityItems[i];
                var roomInstanceId = facilityItem.RoomInstanceId;
                // When the numeric id is zero and a GUID string is present, the id is derived from
                // the string with ConvertGuid2Int64. The instance and template ids below follow
                // the same rule.
                if (roomInstanceId == 0 && !string.IsNullOrEmpty(facilityItem.RoomGuid))
                {
                    roomInstanceId = facilityItem.RoomGuid.ConvertGuid2Int64();
                }

                var instanceId = facilityItem.InstanceId;
                if (instanceId == 0 && !string.IsNullOrEmpty(facilityItem.Guid))
                {
                    instanceId = facilityItem.Guid.ConvertGuid2Int64();
                }

                var templateId = facilityItem.TemplateId;
                if (templateId == 0 && !string.IsNullOrEmpty(facilityItem.TemplateGuid))
                {
                    templateId = facilityItem.TemplateGuid.ConvertGuid2Int64();
                }

                var mapFacility = CreateNewFacility(roomInstanceId, templateId, instanceId);
                // An unknown template id is retried with the configured default template. The
                // ground and wall overrides are copied only when one of the two attempts built a
                // facility.
                mapFacility ??= CreateNewFacility(roomInstanceId, DefaultFacilityGuid, instanceId);
                if (mapFacility != null)
                {
                    mapFacility.overwrideGroundID = facilityItem.overwrideGroundID;
                    mapFacility.overwrideWallID = facilityItem.overwrideWallID;
                }
            }
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            var facility_PO = CreateFacilityPO();
            mapPO.Facility = facility_PO;
        }

        /// <summary>
        /// Writes only the numeric ids and sets the GUID strings to null, so a reload never takes
        /// the conversion branch. Facilities that lack a template or a room are left out of the
        /// save.
        /// </summary>
        private Facility_PO CreateFacilityPO()
        {
            var facility_PO = new Facility_PO();
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (mapFacility == null || mapFacility.Facility == null ||
                    mapFacility.Room == null)
                {
                    continue;
                }

                var facilityItem_PO = new FacilityItem_PO
                {
                    Guid = null, TemplateGuid = null, RoomGuid = null,
                    InstanceId = mapFacility.InstanceId,
                    TemplateId = mapFacility.Facility.Id,
                    RoomInstanceId = mapFacility.Room.InstanceId,
                    overwrideGroundID = mapFacility.overwrideGroundID,
                    overwrideWallID = mapFacility.overwrideWallID
                    
                };

                facility_PO.FacilityItems.Add(facilityItem_PO);
            }

            return facility_PO;
        }

        /// <summary>
        /// Compares the selector objects with == and has no open filter. The V2 overload below
        /// compares type ids and can skip closed facilities.
        /// </summary>
        public void GetMapFacilitysByType(FacilityTypeSelector type, ICollection<MapFacility> collection)
        {
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (mapFacility.Facility.facilityType == type)
                {
                    collection.Add(mapFacility);
                }
            }
        }

        public void GetMapFacilitysByType(FacilityTypeSelectorV2 type, ICollection<MapFacility> collection,
            bool needOpen = false)
        {
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (needOpen && !mapFacility.IsOpen)
                {
                    continue;
                }

                if (mapFacility.Facility.facilityType.FacilityTypeID == type.FacilityTypeID)
                {
                    collection.Add(mapFacility);
                }
            }
        }

        /// <summary>
        /// Same test as the V2 overload: it compares type ids and skips closed facilities only when
        /// needOpen is true.
        /// </summary>
        public bool HasMapFacilityType(FacilityTypeSelector type, bool needOpen = false)
        {
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (needOpen && !mapFacility.IsOpen)
                {
                    continue;
                }

                if (mapFacility.Facility.facilityType.FacilityTypeID == type.FacilityTypeID)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasMapFacilityType(FacilityTypeSelectorV2 type, bool needOpen = false)
        {
            foreach (var (_, mapFacility) in mapFacilities)
            {
                if (needOpen && !mapFacility.IsOpen)
                {
                    continue;
                }

                if (mapFacility.Facility.facilityType.FacilityTypeID == type.FacilityTypeID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prefers the icon of a facility of this type that is already placed, and which one
        /// depends on HashSet order. Otherwise it uses the first template configured for the type.
        /// It returns false when the type has no configured ids or that template cannot be found.
        /// </summary>
        public bool TryGetFacilityTemplateIconByType(FacilityTypeSelector facility, out Sprite icon)
        {
            if (mapFacilitiyTypes.TryGetValue(facility.FacilityTypeID, out var list) && list.Count > 0)
            {
                icon = list.First().Facility.Icon;
                return true;
            }

            if (!facilityTypeGuidMap.TryGetValue(facility.FacilityTypeID, out var guids) || guids == null ||
                guids.Length == 0)
            {
                icon = null;
                return false;
            }

            if (TryGetFacilityTemplate(guids[0], out var facilityData))
            {
                icon = facilityData.Icon;
                return true;
            }

            icon = null;
            return false;
        }

        /// <summary>
        /// Same lookup as the FacilityTypeSelector overload, for the V2 selector.
        /// </summary>
        public bool TryGetFacilityTemplateIconByType(FacilityTypeSelectorV2 facility, out Sprite icon)
        {
            if (mapFacilitiyTypes.TryGetValue(facility.FacilityTypeID, out var list) && list.Count > 0)
            {
                icon = list.First().Facility.Icon;
                return true;
            }

            if (!facilityTypeGuidMap.TryGetValue(facility.FacilityTypeID, out var guids) || guids == null ||
                guids.Length == 0)
            {
                icon = null;
                return false;
            }

            if (TryGetFacilityTemplate(guids[0], out var facilityData))
            {
                icon = facilityData.Icon;
                return true;
            }

            icon = null;
            return false;
        }


        /// <summary>
        /// Looks only at the config lists, not at placed facilities, and tries just the first
        /// configured id. The bool comes from the template object's own conversion.
        /// </summary>
        public bool TryGetFacilityTemplateByType(FacilityTypeSelectorV2 facility, out Facility outfacility)
        {
            if (!facilityTypeGuidMap.TryGetValue(facility.FacilityTypeID, out var guids) || guids == null ||
                guids.Length == 0)
            {
                outfacility = null;
                return false;
            }

            if (TryGetFacilityTemplate(guids[0], out outfacility))
            {
                return outfacility;
            }

            outfacility = null;
            return false;
        }

        /// <summary>
        /// Read on each access: true once the config's unlockClone node is researched.
        /// </summary>
        public bool CanClone => Module<TechnologyModule>.Instance
            .CheckIsResearched(GetConfig<FacilitySubModuleConfig>().unlockClone);


        /// <summary>
        /// A null blueprint costs 0. An editor blueprint with a positive overridePrice returns that
        /// price without caching. Otherwise a cached value is returned if one exists. A computed
        /// price is occupied cells times the build facility's buy price, plus the buy price of each
        /// furniture whose template resolves and passes CheckMaxCount. For example, 6 cells at 100
        /// plus furniture at 50 and 30 gives 680, which is stored. A missing or non-Organization
        /// template gives 0 and is not stored.
        /// </summary>
        public int GetBlueprintPrice(FacilityBlueprint blueprint)
        {
            if (!blueprint)
            {
                return 0;
            }

            if (blueprint is EditorFacilityBlueprint editorFacilityBlueprint && editorFacilityBlueprint.overridePrice > 0)
            {
                return editorFacilityBlueprint.overridePrice;
            }

            if (blueprintPriceDict.TryGetValue(blueprint, out var result))
            {
                return result;
            }

            if (!Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(blueprint.typeOrgID, out var org) ||
                org is not Organization organization)
            {
                return 0;
            }

            var facility1 = organization.BuildFacility.facility;
            result = blueprint.occupy.Length * facility1.GetBuyPrice;
            foreach (var fur in blueprint.furnitures)
            {
                if (!Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(fur.typeID,
                        out var facility2) || !Module<MapModule>.Instance.MapFurnitureSubModule.CheckMaxCount(facility2 as Furniture))
                {
                    continue;
                }

                result += facility2.GetBuyPrice;
            }

            blueprintPriceDict[blueprint] = result;
            return result;
        }

        /// <summary>
        /// A null blueprint is ignored, and a blueprint with an existing name replaces the stored
        /// entry.
        /// </summary>
        public void AddBlueprint(PlayerFacilityBlueprint blueprint)
        {
            if (!blueprint)
            {
                return;
            }

            playerBlueprintDict[blueprint.name] = blueprint;
            onBlueprintChange?.Invoke();
        }

        /// <summary>
        /// Acts only when the entry stored under that name is this same object, so another object
        /// with a matching name cannot remove it. A failure while deleting the file is logged, and
        /// the change event still fires.
        /// </summary>
        public void DeleteBlueprint(PlayerFacilityBlueprint blueprint)
        {
            if (!blueprint)
            {
                return;
            }

            if (!playerBlueprintDict.TryGetValue(blueprint.name, out var result))
            {
                return;
            }

            if (result != blueprint)
            {
                return;
            }

            playerBlueprintDict.Remove(blueprint.name);
            UnityEngine.Object.Destroy(result);

            try
            {
                File.Delete(blueprint.GetPlayerFilePath());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            onBlueprintChange?.Invoke();
        }

        /// <summary>
        /// Public trigger for OnFacilityOpenStateChanged, which as an event can only be raised from
        /// inside this class.
        /// </summary>
        public void NotifyMapFacilityStateChanged(MapFacility mapFacility)
        {
            OnFacilityOpenStateChanged?.Invoke(mapFacility);
        }

        /// <summary>
        /// One try covers the whole loop, so an exception from any facility is logged and ends this
        /// call's pass. The remaining facilities are updated on the next call.
        /// </summary>
        public void OnUpdate(float dt)
        {
            try
            {
                foreach (var (_, mapFacility) in mapFacilities)
                {
                    if (mapFacility.IsDestroy)
                    {
                        continue;
                    }

                    mapFacility.Update();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
