/*
 * Keeps the registry of placed furniture for a map. Instances are made through CreateFurniture or
 * CreateNewFurniture and indexed by instance id in GuidLink and by furniture type id in TypeDic.
 * AddFurnitrueOctreeData also puts them, with their interaction slots, into point octrees for
 * range queries. Placement queries score candidates by distance and slot occupancy and return the
 * highest score. Changes set dirty flags, which OnUpdate turns into at most one callback of each
 * kind per frame; OnUpdate also drives door updates spread over frames. Saving writes GuidLink to
 * a Furniture_PO, and loading rebuilds instances in two passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Common;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using Octree;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;
using Vector3Int = UnityEngine.Vector3Int;

namespace ProjectSchoolNs.WorldNs
{
    public class MapFurnitureSubModule : MapSubModule, IDrawGizmos,IUpdatable,I_FurnitureProvider
    {
        /// <summary>
        /// Static, so one root is shared by every instance of this module; OnLoad creates it only
        /// when it is missing.
        /// </summary>
        public static Transform buildGUIRoot { get; private set; }
        public UnityExtensions.GameObjectPool pool => SingletonMonoBehaviour<PoolManager>.Instance.GameObjectPool;
    
        /// <summary>
        /// Walks doorBehaviours, the same list object that RegisterDoor and UnregisterDoor edit,
        /// calling UpdateDoorBehaviour on entries across frames; it is built in OnLoad, so OnUpdate
        /// must not run before OnLoad.
        /// </summary>
        private FrameSpreadUpdater<DoorBehaviour> doorFrameSpreadUpdater;
        private List<DoorBehaviour> doorBehaviours = new List<DoorBehaviour>();
    
        public FurnitureSubModuleConfig furnitureSubModuleConfig;
        /// <summary>
        /// Maps a furniture type id to the template ids listed for it in config. The lowest and
        /// best lookups take the first and last entries, so the config order decides which template
        /// each returns.
        /// </summary>
        private Dictionary<int, long[]> furnitureTemplateTypeDic = new Dictionary<int, long[]>();

        public Dictionary<GameObject, FurnitureInstance> Link = new Dictionary<GameObject, FurnitureInstance>(1024);
        public Dictionary<long, FurnitureInstance> GuidLink = new Dictionary<long, FurnitureInstance>(1024);
        public PointOctree<FurnitureInstance> furnitureTree;
        public PointOctree<InteractiveSlot> SlotTree;
        /// <summary>
        /// Lookup keyed by interaction slot type id; FindAllInteractiveSlotByTypeAndPosSimple skips
        /// its octree query when this holds no list for the type.
        /// </summary>
        public Dictionary<int, List<InteractiveSlot>> SlotDic = new Dictionary<int, List<InteractiveSlot>>(1024);
        /// <summary>
        /// Every instance made by CreateFurniture or CreateNewFurniture is appended to the list for
        /// its furniture type id, so type counts and type lists come from here rather than from the
        /// octree.
        /// </summary>
        public Dictionary<int, List<FurnitureInstance>> TypeDic = new Dictionary<int, List<FurnitureInstance>>(1024);
    
        /// <summary>
        /// These plain callbacks are raised from OnUpdate when their dirty flag is set, so many
        /// changes in one frame produce a single call.
        /// </summary>
        public Action OnFurnitureChanged;
        public Action OnFurnitureBuild;
        public Action<FurnitureInstance> OnBuildFurniture;
        public Action OnFurnitureRemove;
        public Action<FurnitureInstance> OnFurnitureRemoveV2;
        public Action<FurnitureInstance, InteractiveSlot> OnCharacterInteractiveFurniture;
        public event Action<FurnitureInstance> OnPlaceFurniture;
        public event Action<FurnitureInstance> OnDestroyFurniture;

        /// <summary>
        /// The two events can only be invoked inside this class, so these helpers let other code
        /// raise them.
        /// </summary>
        public void NotifyPlaceFurniture(FurnitureInstance furnitureInstance) => OnPlaceFurniture?.Invoke(furnitureInstance);

        public void NotifyDestroyFurniture(FurnitureInstance furnitureInstance) =>
            OnDestroyFurniture?.Invoke(furnitureInstance);

        /// <summary>
        /// Filled from config in the constructor, mapping a special furniture id to its facility
        /// ids.
        /// </summary>
        public Dictionary<long, long[]> SpecialFurnitureDict = new Dictionary<long, long[]>(1024);

        /// <summary>
        /// Maps each template id to the collect box that groups it; filled in the constructor.
        /// </summary>
        public readonly Dictionary<long, FurnitureCollectBox> furnitureBoxLink = new Dictionary<long, FurnitureCollectBox>(1024);

        public readonly Dictionary<SpecialBuildableEntry, SpecialBuildableEntryConfig> entryDict = new Dictionary<SpecialBuildableEntry, SpecialBuildableEntryConfig>();

        /// <summary>
        /// One property per UIPanelType value, created in the constructor: deltaPriceDict starts at
        /// the property default and priceFactorDict at a raw value of 1.
        /// </summary>
        public readonly Dictionary<PlaceableBase.UIPanelType, Property<float>> deltaPriceDict = new Dictionary<PlaceableBase.UIPanelType, Property<float>>();
        public readonly Dictionary<PlaceableBase.UIPanelType, Property<float>> priceFactorDict = new Dictionary<PlaceableBase.UIPanelType, Property<float>>();
        /// <summary>
        /// Static like buildGUIRoot, and cleared only when that root has to be recreated, so its
        /// entries stay valid for the root's lifetime.
        /// </summary>
        public static readonly Dictionary<Furniture, GameObject> buildGUIDict = new Dictionary<Furniture, GameObject>();

        private HashSet<int> comfortFurnitureTypes = new HashSet<int>();
        public readonly Property<float> extraStatueAttraction = new Property<float>();

        /// <summary>
        /// Reads the module config once and builds the lookup tables that later queries rely on; it
        /// needs no map data.
        /// </summary>
        public MapFurnitureSubModule()
        {
            furnitureSubModuleConfig = GetConfig<FurnitureSubModuleConfig>();
            foreach (var e in furnitureSubModuleConfig.FurnitureTypeConfigItems)
            {
                furnitureTemplateTypeDic[e.TypeId] = e.Ids;
            }

            foreach (var comforttyeid in furnitureSubModuleConfig.ComfortFurnitureTypes)
            {
                comfortFurnitureTypes.Add(comforttyeid);
            }

            // Only entries that are FurnitureCollectBox are used. Boxes flagged
            // ignoreGroupOnBuildPage are skipped, and when two boxes list the same id the later
            // box overwrites the earlier.
            foreach (var e in furnitureSubModuleConfig.FurnitureCollectBoxConfigs)
            {
                switch(e)
                {
                    case FurnitureCollectBox box:
                        if (box.ignoreGroupOnBuildPage) continue;
                        foreach (var id in box.Ids)
                             furnitureBoxLink[id] = box;
                        break;
                }
            }
            SpecialFurnitureDict.Clear();
            foreach (var e in furnitureSubModuleConfig.SpecialFurnitureConfigs)
            {
                SpecialFurnitureDict[e.Id] = e.FacilityIds;
            }
            
            // A property for every enum value means deltaPriceDict[type] and priceFactorDict[type]
            // can be read for any panel type without checking first.
            foreach (var type in EnumUtil<PlaceableBase.UIPanelType>.values)
            {
                this.deltaPriceDict[type] = new Property<float>();
                this.priceFactorDict[type] = new Property<float>(){RawValue = 1};
            }
        }
        private PlaceFinderTools.FindPlaceByMapData finder = new PlaceFinderTools.FindPlaceByMapData();
        public readonly DirtyFlag OnFurnitureChangedFlag = new DirtyFlag();
        public readonly DirtyFlag OnFurnitureRemoveFlag = new DirtyFlag();
        private DirtyFlag OnFurnitureBuildFlag = new DirtyFlag();
        /// <summary>
        /// Reloads furniture asset tables, then builds the door updater and both octrees. The
        /// octrees must exist before any instance goes through AddFurnitrueOctreeData or a position
        /// query runs.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            
            Singleton<FurnitureAssetTable>.Instance.RemapDlcFurnitures();
            Singleton<FurnitureAssetTable>.Instance.ReloadFurnitureModAssets();
            
            doorFrameSpreadUpdater = new FrameSpreadUpdater<DoorBehaviour>(doorBehaviours, UpdateDoorBehaviour)
            {
                MaxDurationFrame = 5,
                UpdateDuration = 0.001f,
            };
            
            // Furniture and slots use identical octree parameters and are both keyed by grid
            // positions rather than world positions.
            furnitureTree = new PointOctree<FurnitureInstance>(256, new Vector3(64,0,64), 1);
            SlotTree = new PointOctree<InteractiveSlot>(256, new Vector3(64,0,64), 1);
            // A destroyed Unity object compares as false, so the root is also recreated after its
            // GameObject has been destroyed, and the stale GUI entries are dropped at the same
            // time.
            if (!buildGUIRoot)
            {
                buildGUIRoot = new GameObject("Build GUI Root").transform;
                buildGUIDict.Clear();
            }

            // Indexes the buildable entry configs by their entry value.
            entryDict.AddRange(furnitureSubModuleConfig.buildableEntryConfigs,x => x.entry);
        }

        #region 门控制
        public void RegisterDoor(DoorBehaviour doorBehaviour)
        {
            doorBehaviours.Add(doorBehaviour);
        }

        public void UnregisterDoor(DoorBehaviour doorBehaviour)
        {
            doorBehaviours.Remove(doorBehaviour);
        }

        private void UpdateDoorBehaviour(float dt, DoorBehaviour doorBehaviour)
        {
            doorBehaviour.UpdateDoor();
        }
        #endregion

        /// <summary>
        /// Unloads all furniture assets, then clears the four lookup dictionaries before the base
        /// unload runs.
        /// </summary>
        protected override void OnUnload()
        {
            Singleton<FurnitureAssetTable>.Instance.UnloadAll();
            Link.Clear();
            GuidLink.Clear();
            SlotDic.Clear();
            TypeDic.Clear();
            base.OnUnload();
        }

        /// <summary>
        /// True when the furniture's type id appears in the config's comfort type list.
        /// </summary>
        public bool IsComfortFurniture(Furniture furniture)
        {
            return comfortFurnitureTypes.Contains(furniture.FurnitureType.FurnitureTypeID);
        }
        
        /// <summary>
        /// An id of 0 is rejected before the asset table is consulted, so 0 never resolves to a
        /// template.
        /// </summary>
        public bool TryGetFurnitureTemplate(long id, out PlaceableBase placeableBase)
        {
            if (id == 0)
            {
                placeableBase = null;
                return false;
            }

            if (Singleton<FurnitureAssetTable>.Instance.TryGet(id, out var furniture)) //get furniture
            {
                placeableBase = furniture;
                return true;
            }
            
            placeableBase = null;
            return false;
        }

        /// <summary>
        /// Resolves the first template id configured for the type; it returns false without a
        /// template when the type has no config entry.
        /// </summary>
        public bool TryGetLowertFurnitureTemplateByType(FurnitureTypeSelector furnitureTypeSelector, out PlaceableBase placeableBase)
        {
            if (furnitureTemplateTypeDic.TryGetValue(furnitureTypeSelector.FurnitureTypeID, out var temps))
            {
                return TryGetFurnitureTemplate(temps[0], out placeableBase);
            }
            
            placeableBase = null;
            return false;
        }
        
        /// <summary>
        /// Same lookup as the lowest variant but takes the last configured id; with ids {a, b, c}
        /// this returns c's template while the lowest variant returns a's.
        /// </summary>
        public bool TryGetBestFurnitureTemplateByType(FurnitureTypeSelector furnitureTypeSelector, out PlaceableBase placeableBase)
        {
            if (furnitureTemplateTypeDic.TryGetValue(furnitureTypeSelector.FurnitureTypeID, out var temps))
            {
                return  TryGetFurnitureTemplate(temps[^1], out placeableBase);
            }
            
            placeableBase = null;
            return false;
        }

        /// <summary>
        /// Passes every furniture from the asset table to the school module's unlock, with false
        /// and null as its extra arguments.
        /// </summary>
        public void UnlockAllFurniture()
        {
            foreach (var furniture in Singleton<FurnitureAssetTable>.Instance.GetAllFurnitures())
            {
                Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.UnlockFurniture(furniture, false, null);
            }
        }
        
        /// <summary>
        /// Adds the instance at its grid pos and each of its interaction slots at the grid position
        /// converted from the slot's world transform. Removal must use the same instance, because
        /// RemoveFurnitrueOctreeData removes by object.
        /// </summary>
        public void AddFurnitrueOctreeData(FurnitureInstance furniture)
        {
            furnitureTree.Add(furniture,furniture.pos);
            foreach (var e in furniture.interactiveSlot)
            {
                SlotTree.Add(e, TiledMapTransfrom.WorldPosToGridPos(e.transform.position));
            }
        }

        public void RemoveFurnitrueOctreeData(FurnitureInstance furniture)
        {
            furnitureTree.Remove(furniture);
            foreach (var e in furniture.interactiveSlot)
            {
                SlotTree.Remove(e);
            }
        }

        /// <summary>
        /// Collects live instances of exactly this template by taking every instance of the
        /// template's furniture type and dropping those whose template id differs. The list is
        /// always new, and is empty when the id has no template.
        /// </summary>
        public bool TryGetBestFurnitureByTempleteID(long id, out List<FurnitureInstance> list)
        {
            PlaceableBase furnitureBase = null;
            TryGetFurnitureTemplate(id, out furnitureBase);
            
            list = new List<FurnitureInstance>();
            if (furnitureBase == null)
            {
                return false;
            }
            GetFurnitureTypeList(furnitureBase.FurnitureType, list);
            // Walks backwards so removing an entry does not shift the entries still to be checked.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].furniture.Id != id)
                {
                    list.Remove(list[i]);
                }
            }

            return list.Count > 0;
        }
        
        /// <summary>
        /// Returns null, rather than throwing, when no instance has this id.
        /// </summary>
        public FurnitureInstance GetFurnitureByInstanceId(long instanceId)
        {
            if (GuidLink.TryGetValue(instanceId, out var res))
            {
                return res;
            }
            return null;
        }

        public bool HasFurnitureByInstanceId(long instanceId)
        {
            return GuidLink.ContainsKey(instanceId);
        }
        
        public bool TryGetFurnitureByInstanceId(long instanceId,out FurnitureInstance furnitureInstance)
        {
            return GuidLink.TryGetValue(instanceId, out furnitureInstance);
        }
        
        /// <summary>
        /// Registers an instance in GuidLink and TypeDic without setting position, dirty flags or
        /// callbacks; loading, cloning and temporary blueprint pieces use it. A zero instance id is
        /// replaced by a new unique id, a template that cannot be resolved yields null, and
        /// Dictionary.Add throws if the instance id is already registered.
        /// </summary>
        public FurnitureInstance CreateFurniture(long templeteFurnitureId, long instanceId)
        {
            if (instanceId == 0)
            {
                instanceId = Utilities.NewUniqueLongId();
            }
            if (!Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate
                    (templeteFurnitureId, out var furnitureBase))
            {
                return null;
            }
            var furnitureInstance = new FurnitureInstance(templeteFurnitureId, instanceId);
            GuidLink.Add(instanceId,furnitureInstance);
            var furniture = furnitureInstance.PlaceableBase as Furniture;
                if (!TypeDic.TryGetValue(furniture.FurnitureType.FurnitureTypeID, out var furnitures))
                {
                    furnitures = new List<FurnitureInstance>(128);
                    TypeDic.Add(furniture.FurnitureType.FurnitureTypeID, furnitures);
                }
                furnitures.Add(furnitureInstance);
            
            return furnitureInstance;
        }
        
        /// <summary>
        /// Registers a newly placed instance the same way as CreateFurniture, but also marks
        /// changed and build as dirty so OnUpdate raises their callbacks. For doors it updates the
        /// nav mesh of floor pos.y, and it fires OnBuildFurniture at once.
        /// </summary>
        public FurnitureInstance CreateNewFurniture(long templeteFurnitureId,Vector3Int pos, FourDirAxis dir, Vector3 size,long instanceId = 0, int[] styleSelection = null)
        {
            if (instanceId == 0)
            {
                instanceId = Utilities.NewUniqueLongId();
            }
            var furnitureInstance = new FurnitureInstance(pos,templeteFurnitureId, dir, size,instanceId, styleSelection);
            GuidLink.Add(instanceId,furnitureInstance);
            var furniture = furnitureInstance.PlaceableBase as Furniture;
            if (!TypeDic.ContainsKey(furniture.FurnitureType.FurnitureTypeID))
            {
                TypeDic.Add(furniture.FurnitureType.FurnitureTypeID, new List<FurnitureInstance>());
            }
            TypeDic[furniture.FurnitureType.FurnitureTypeID].Add(furnitureInstance);

            OnFurnitureChangedFlag.SetDirty();
            OnFurnitureBuildFlag.SetDirty();
            if (furniture.FurnitureType.isDoor)
            {
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pos.y, false, true);
            }

            OnBuildFurniture?.Invoke(furnitureInstance);
            return furnitureInstance;
        }

        /// <summary>
        /// The duplicate gets a fresh instance id and copies only pos, dir and size; style
        /// selection, quality, lock state and properties are not copied, and no dirty flag is set.
        /// </summary>
        public FurnitureInstance CloneFurniture(FurnitureInstance origin)
        {
            var dup = CreateFurniture(origin.TempleteId, 0);
            dup.pos = origin.pos;
            dup.dir = origin.dir;
            dup.size = origin.size;
            return dup;
        }
        
        /// <summary>
        /// Builds an unregistered-position blueprint piece. It returns null when the blueprint type
        /// id is not a Furniture template or the template is already at its build limit, and
        /// otherwise places it at the blueprint offset plus deltaPos with unit size.
        /// </summary>
        public FurnitureInstance CreateTemp(FacilityBlueprintFurniture ftf,Vector3Int deltaPos)
        {
            if(!TryGetFurnitureTemplate(ftf.typeID,out var temp)) return null;
            if(temp is not Furniture furnitureTemp) return null;
            if (!CheckMaxCount(furnitureTemp)) return null;
            var furnitureInstance = CreateFurniture(ftf.typeID, 0);
            furnitureInstance.pos = ftf.pos + deltaPos;
            furnitureInstance.dir = ftf.dir;
            furnitureInstance.size = Vector3.one;
            return furnitureInstance;
        }

        /// <summary>
        /// Only the build flag is set, so a move raises OnFurnitureBuild on the next update but not
        /// OnFurnitureChanged.
        /// </summary>
        public void MoveFurniture(FurnitureInstance furniture, Vector3Int targetPos,FourDirAxis targetDir)
        {
            furniture.MoveFurniture(targetPos,targetDir);
            OnFurnitureBuildFlag.SetDirty();
        }
        
        /// <summary>
        /// The instance does its own removal work; OnFurnitureRemoveV2 then fires at once with the
        /// removed instance.
        /// </summary>
        public void DeleteFurniture(FurnitureInstance furniture,bool calculateMoney=false)
        {
            furniture.DeleteFurniture(calculateMoney, true);
            OnFurnitureRemoveV2?.Invoke(furniture);
        }

        /// <summary>
        /// Only unregisters from GuidLink and the type list, raising no flags or callbacks; it
        /// pairs with CreateTemp and CreateFurniture pieces.
        /// </summary>
        public void DeleteTempFurniture(FurnitureInstance furniture)
        {
            GuidLink.Remove(furniture.InstanceId);
            TypeDic.GetValueOrDefault(furniture.furniture.FurnitureType.FurnitureTypeID).Remove(furniture);
        }

        /// <summary>
        /// Picks a random grid point near worldPosition, offset on x and z by Random.Range(-range2,
        /// range2), which for integers excludes the upper bound, so range2 10 gives offsets -10 to
        /// 9. It then asks the finder for a grounded spot within range1 of that point that meets
        /// the furniture's build condition, with overlap allowed, and places the furniture through
        /// CreateNewFurniture. It returns null when no spot is found.
        /// </summary>
        public FurnitureInstance TryCreateFurnitureByPos(Furniture furniture, Vector3 worldPosition, int range1 = 5, int range2 = 10)
        {
            if (furniture == null)
            {
                return null;
            }
            
            FurnitureInstance furnitureInstance = null;
            
            // The finder is one shared field, so these settings are overwritten on every call
            // before Find runs.
            finder.sliceV2 = furniture.GetBuildCondition();
            finder.range = range1;
            finder.avoidOverlap = false;
            finder.requireGround = true;
            var generalPos = TiledMapTransfrom.WorldPosToGridPosToVector3Int(worldPosition) +
                             new Vector3Int(UnityEngine.Random.Range(-range2, range2), 0, UnityEngine.Random.Range(-range2, range2));
            PlaceFinderTools.Place place = finder.Find(generalPos);

            if (place != null)
            {
                furnitureInstance =  Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(furniture.Id,place.povit,place.dir,Vector3.one);
            }

            return furnitureInstance;
        }


        /// <summary>
        /// Door updates run first, then each dirty flag is washed before its callback is invoked;
        /// this fixed order is changed, removed, then built.
        /// </summary>
        public void OnUpdate(float dt)
        {
            // Passes 0 as the delta time; UpdateDoorBehaviour ignores its dt argument anyway.
            doorFrameSpreadUpdater.Update(0);
            if (OnFurnitureChangedFlag)
            {
                OnFurnitureChangedFlag.Wash();
                OnFurnitureChanged?.Invoke();
            }
            if (OnFurnitureRemoveFlag)
            {
                OnFurnitureRemoveFlag.Wash();
                OnFurnitureRemove?.Invoke();   
            }
            if (OnFurnitureBuildFlag)
            {
                OnFurnitureBuildFlag.Wash();
                OnFurnitureBuild?.Invoke();
            }
        }


        /// <summary>
        /// Moves a group as one rigid piece: each piece's offset from Center is rotated by dir,
        /// added to newCenter, and its facing is advanced by dir. All pieces clear their map data
        /// before any piece moves, so no piece is moved while another group member still holds its
        /// old footprint.
        /// </summary>
        public void BatchMoveFrniture(FurnitureInstance[] furnitureGroup, Vector3Int Center, Vector3Int newCenter, FourDirAxis dir)
        {
            foreach (FurnitureInstance furnitureInstance in furnitureGroup)
            {
                furnitureInstance.ClearMapData(true);
            }
            
            foreach (FurnitureInstance furnitureInstance in furnitureGroup)
            {
                // The offset keeps each piece's own height. With Center (2,4,2) and a piece at
                // (5,1,3), Center becomes (2,0,2), the offset is (3,1,1), and that rotated offset
                // is added to newCenter.
                Center.y = 0;
                Vector3Int old = furnitureInstance.pos - Center;
                furnitureInstance.MoveFurniture(newCenter+DirToolKit.RotateVector3Int(old,dir),DirToolKit.FourDirAdded(furnitureInstance.dir,dir));
            }
        }
        
        /// <summary>
        /// Deletes every instance in Link without calculating money. It works from a copy of Link's
        /// values, so the deletes run over a fixed list even if they change Link.
        /// </summary>
        public void CleanData()
        {
            if (Link.Count <= 0)
            {
                return;
            }
            List<FurnitureInstance> furnitureInstances = new List<FurnitureInstance>();
            foreach (var pair in Link)
            {
                furnitureInstances.Add(pair.Value);
            }
            foreach (FurnitureInstance furnitureInstance in furnitureInstances)
            {
                furnitureInstance.DeleteFurniture(false, true);
            }
        }
        /// <summary>
        /// Appends to the caller's list without clearing it; an unknown type adds nothing.
        /// </summary>
        public void GetFurnitureTypeList(FurnitureTypeSelector furnitureType,List<FurnitureInstance> furnitureInstances)
        {
            if (TypeDic.TryGetValue(furnitureType.FurnitureTypeID, out var list))
            {
                furnitureInstances.AddRange(list);
            }
        }
        
        public void GetFurnitureTypeList(FurnitureTypeSelectorV2 furnitureType, List<FurnitureInstance> furnitureInstances)
        {
            if (TypeDic.TryGetValue(furnitureType.FurnitureTypeID, out var list))
            {
                furnitureInstances.AddRange(list);
            }
        }

        /// <summary>
        /// Counts come straight from TypeDic, so they include every registered instance of the
        /// type, broken or not.
        /// </summary>
        public int GetFurnitureTypeCount(FurnitureTypeSelector furnitureType)
        {
            if (TypeDic.TryGetValue(furnitureType.FurnitureTypeID, out var list))
            {
                return list.Count;
            }
            return 0;
        }
        public int GetFurnitureTypeCount(FurnitureTypeSelectorV2 furnitureType)
        {
            if (TypeDic.TryGetValue(furnitureType.FurnitureTypeID, out var list))
            {
                return list.Count;
            }
            return 0;
        }
        /// <summary>
        /// Converts the world position to a grid position before querying, because the octree
        /// stores grid positions; the GridPos variant below takes an already converted point.
        /// </summary>
        public void FindAllFurnitureByTempleteAndPos(List<FurnitureInstance> container,long templateID,Vector3 worldposition,  float range = 10f)
        {
            furnitureIdOctreeFilter.FurnitureId = templateID;
            furnitureTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, container,
                furnitureIdOctreeFilter);
        }
        public void FindAllFurnitureByTempleteAndGridPos(List<FurnitureInstance> container,long templateID,Vector3 gridPos,  float range = 10f)
        {
            furnitureIdOctreeFilter.FurnitureId = templateID;
            furnitureTree.AppendNear(gridPos, range, container,
                furnitureIdOctreeFilter);
        }
        /// <summary>
        /// Appends matching instances within range and then sorts the whole container, including
        /// anything already in it, by ascending score from the given calculator or the default one.
        /// </summary>
        public void FindAllFurnitureByTypeAndPos(List<FurnitureInstance> container,FurnitureTypeSelector furnitureType ,Vector3 worldposition,  float range = 10f, Func<FurnitureInstance,Vector3,float> scoreCalculater = null)
        {
            // The filter and comparer are static objects shared across calls, so each call sets
            // their fields immediately before the query or sort that reads them.
            furnitureTypeOctreeFilter.FurnitureTypeID = furnitureType.FurnitureTypeID;
            furnitureTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, container,
                furnitureTypeOctreeFilter);
            furnitureInstanceScoreComparer.ScoreCalculater = scoreCalculater??defaultFurnitureScoreCalculater;
            furnitureInstanceScoreComparer.WorldPosition = worldposition;
            container.Sort(furnitureInstanceScoreComparer);
        }
        
        private List<FurnitureInstance> furnitureInstanceCache = new List<FurnitureInstance>(128);
        /// <summary>
        /// Returns a random instance from those near the point, with no type filter, or null when
        /// the octree query reports nothing.
        /// </summary>
        public FurnitureInstance FindAnyFurnitureByPos( Vector3 worldposition,  float range = 10f)
        {
            if (furnitureTree.GetNearbyNonAlloc(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, furnitureInstanceCache, null))
            {
                int index = UnityEngine.Random.Range(0, furnitureInstanceCache.Count);
                return furnitureInstanceCache[index];
            }

            return null;
        }
        public void FindAllFurnitureByPos(Vector3 worldposition, List<FurnitureInstance> container, IOctreeFilter<FurnitureInstance> octreeFilter,  float range = 10f)
        {
            furnitureTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, container,
                octreeFilter);
        }
        
        public void FindAllFurnitureByGrid(Vector3Int gridposition, List<FurnitureInstance> container, IOctreeFilter<FurnitureInstance> octreeFilter,  float range)
        {
            furnitureTree.AppendNear(gridposition, range, container,
                octreeFilter);
        }
        private static InteractiveSlotTypeFilter interactiveSlotTypeFilter = new InteractiveSlotTypeFilter();
        private static DelegateOctreeFilter<InteractiveSlot> delegateOctreeFilter = new DelegateOctreeFilter<InteractiveSlot>();
        private static FurnitureIdOctreeFilter furnitureIdOctreeFilter = new FurnitureIdOctreeFilter();
        private static FurnitureTypeOctreeFilter furnitureTypeOctreeFilter = new FurnitureTypeOctreeFilter();
        /// <summary>
        /// Gathers instances of the type near the point into the shared cache, skips the
        /// blacklisted instance and broken ones, and returns the highest scoring of the rest.
        /// Because the comparison is strict, the earliest of equal scores wins. It returns null
        /// when nothing is found or every candidate is skipped.
        /// </summary>
        public FurnitureInstance FindFurnitureByTypeAndPos(int furnitureTypeId,
            Vector3 worldposition, float range = 10f, Func<FurnitureInstance, Vector3, float> scoreCalculater = null, FurnitureInstance blackList = null)
        {
            furnitureInstanceCache.Clear();
            furnitureTypeOctreeFilter.FurnitureTypeID = furnitureTypeId;
            if (furnitureTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, furnitureInstanceCache, furnitureTypeOctreeFilter))
            {
                FurnitureInstance viable = null;
                var viableScore = float.MinValue;
                scoreCalculater ??= defaultFurnitureScoreCalculater;
                foreach (var furnitureInstance in furnitureInstanceCache)
                {
                    if(furnitureInstance == blackList) continue;
                    if(furnitureInstance.isBroken)continue;
                    float tempScore = scoreCalculater(furnitureInstance, worldposition);
                    
                    if (tempScore > viableScore)
                    {
                        viableScore = tempScore;
                        viable = furnitureInstance;
                    }
                }

                return viable;
            }
            
            return null;
        }

        public FurnitureInstance FindRandomFurnitureByType(FurnitureTypeSelector furnitureType)
        {
            if (TypeDic.TryGetValue(furnitureType.FurnitureTypeID, out var res))
            {
                if (res.Count > 0)
                {
                    return res[UnityEngine.Random.Range(0, res.Count)];
                }
            }
            return null;
        }
        /// <summary>
        /// Higher is better. The score starts at minus the distance, adds one per slot, and
        /// subtracts 10 for each slot in use and 100 for each full slot. For example, distance 4
        /// with two slots, one in use, gives -4 + 2 - 10 = -12.
        /// </summary>
        public static float DefaultFurnitureScoreCalculater(FurnitureInstance furniture, Vector3 position)
        {
            float result = 0;
            result -= GameMathTools.GetP2PDistance(furniture.worldPos, position);
            result += furniture.interactiveSlot.Length;
            foreach (var slot in furniture.interactiveSlot)
            {
                if(slot.inUse)result -= 10;
                if(slot.isFull)result -= 100;
            }

            return result;
        }
        /// <summary>
        /// Cached delegate so calls without a calculator do not allocate a new one each time.
        /// </summary>
        static Func<FurnitureInstance, Vector3, float> defaultFurnitureScoreCalculater = new (DefaultFurnitureScoreCalculater);

        /// <summary>
        /// Appends every slot within range with no filter.
        /// </summary>
        public void FindAnyInteractiveSlotByPos(List<InteractiveSlot> container, Vector3 worldposition, float range = 10f)
        {
            SlotTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, container, null);
        }

        private static List<InteractiveSlot> interactiveSlotCache = new List<InteractiveSlot>();
        /// <summary>
        /// The type check against SlotDic avoids an octree query for slot types that have no entry
        /// there.
        /// </summary>
        public void FindAllInteractiveSlotByTypeAndPosSimple(List<InteractiveSlot> container,InteractiveSlotSelector slotType, Vector3 worldposition, float range = 10f)
        {
            if(!SlotDic.ContainsKey(slotType.InteractiveSlotTypeID))return;

            interactiveSlotTypeFilter.InteractiveSlotTypeID = slotType.InteractiveSlotTypeID;
            SlotTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, container,
                interactiveSlotTypeFilter);
        }
        
        /// <summary>
        /// Wraps the predicate in the shared delegate filter, whose Predicate is replaced on every
        /// call.
        /// </summary>
        public void FindAllInteractiveSlotByPosSimple(List<InteractiveSlot> container,Func<InteractiveSlot,bool> predicate,Vector3 worldposition, float range = 10f)
        {
            delegateOctreeFilter.Predicate = predicate;
            SlotTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, container,delegateOctreeFilter);
        }
        
        /// <summary>
        /// Same best-score selection as FindFurnitureByTypeAndPos but over interaction slots. It
        /// skips only the blacklisted slot, with no broken check, and returns null when nothing is
        /// found.
        /// </summary>
        public InteractiveSlot FindInteractiveSlotByTypeAndPos(InteractiveSlotSelector slotType, Vector3 worldposition, float range = 10f, Func<InteractiveSlot,Vector3,float> scoreCalculater = null, InteractiveSlot blackList = null)
        {
            interactiveSlotTypeFilter.InteractiveSlotTypeID = slotType.InteractiveSlotTypeID;
            interactiveSlotCache.Clear();
            if (SlotTree.AppendNear(TiledMapTransfrom.WorldPosToGridPos(worldposition), range, interactiveSlotCache,
                    interactiveSlotTypeFilter))
            {
                InteractiveSlot viable = null;
                var viableScore = float.MinValue;
                scoreCalculater ??= defaultSlotScoreCalculater;
                foreach (var interactiveSlot in interactiveSlotCache)
                {
                    if(interactiveSlot == blackList)continue;
                    float tempScore = scoreCalculater(interactiveSlot, worldposition);
                    
                    if (tempScore > viableScore)
                    {
                        viableScore = tempScore;
                        viable = interactiveSlot;
                    }
                }

                return viable;
            }

            return null;
        }
        /// <summary>
        /// Distance dominates, with an in-use slot costing 1 and a full slot costing 10. At
        /// distance 3, a slot both in use and full scores -3 - 1 - 10 = -14.
        /// </summary>
        public static float DefaultSlotScoreCalculater(InteractiveSlot slot, Vector3 position)
        {
            float result = 0;
            result -= GameMathTools.GetP2PDistance(slot.transform.position, position);
            if(slot.inUse) result--;
            if (slot.isFull) result-=10;
            return result;
        }
        static Func<InteractiveSlot, Vector3, float> defaultSlotScoreCalculater = new (DefaultSlotScoreCalculater);
        
        /// <summary>
        /// Passes slots whose type id equals the field set just before the query.
        /// </summary>
        public class InteractiveSlotTypeFilter: IOctreeFilter<InteractiveSlot>
        {
            public int InteractiveSlotTypeID;
            public bool IsPassed(InteractiveSlot obj)
            {
                return obj.Type.InteractiveSlotTypeID == InteractiveSlotTypeID;
            }
        }
        /// <summary>
        /// Matches by template id, which FindAllFurnitureByTempleteAndPos and
        /// FindAllFurnitureByTempleteAndGridPos set before each query.
        /// </summary>
        public class FurnitureIdOctreeFilter: IOctreeFilter<FurnitureInstance>
        {
            public long FurnitureId;
            public bool IsPassed(FurnitureInstance obj)
            {
                return obj.furniture.Id == FurnitureId;
            }
        }
        public class FurnitureTypeOctreeFilter: IOctreeFilter<FurnitureInstance>
        {
            public int FurnitureTypeID;
            public bool IsPassed(FurnitureInstance obj)
            {
                return obj.furniture.FurnitureType.FurnitureTypeID == FurnitureTypeID;
            }
        }
        /// <summary>
        /// Compares two instances by the score each gets against WorldPosition; both fields must be
        /// set before sorting. A calculator is evaluated twice per comparison, so it should be
        /// cheap and return the same value for the same input.
        /// </summary>
        public class FurnitureInstanceScoreComparer: IComparer<FurnitureInstance>
        {
            public Func<FurnitureInstance,Vector3,float> ScoreCalculater;
            public Vector3 WorldPosition;
            public int Compare(FurnitureInstance x, FurnitureInstance y)
            {
                return ScoreCalculater(x, WorldPosition).CompareTo(ScoreCalculater(y, WorldPosition));
            }
        } 
        private static FurnitureInstanceScoreComparer furnitureInstanceScoreComparer = new FurnitureInstanceScoreComparer();

        /// <summary>
        /// Clearing the map also deletes all furniture tracked in Link.
        /// </summary>
        protected override void OnCleanMap() 
        {
            base.OnCleanMap();
            CleanData();
        }

        /// <summary>
        /// Filled during OnLoadFromMapPO and read in OnLoadMapCompleted, so breaking is deferred
        /// until the whole map has loaded.
        /// </summary>
        private readonly List<FurnitureInstance> brokenFurnituresOnLoad = new List<FurnitureInstance>();
        /// <summary>
        /// Rebuilds furniture from saved data in two passes. The first creates and initialises each
        /// instance, and the second loads behaviour state after every instance exists. Both dirty
        /// flags are then set, so the next update raises the changed and built callbacks once.
        /// </summary>
        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);

            Singleton<FurnitureAssetTable>.Instance.InitFurnitureModAssets();
            
            if(mapPO.Furniture== null) return;
            for (int i = 0; i < mapPO.Furniture.FurnitureItems.Count; i++)
            {
                try
                {
                    var furniturePo = mapPO.Furniture.FurnitureItems[i];
                    // A template or instance id of 0 means the item was saved by guid only, so the
                    // guid is converted to a long id instead.
                    var templateId = furniturePo.TemplateId != 0
                        ? furniturePo.TemplateId
                        : Utilities.ConvertGuid2Int64(furniturePo.TemplateGuid);
                    var instanceId = furniturePo.InstanceId != 0
                        ? furniturePo.InstanceId
                        : Utilities.ConvertGuid2Int64(furniturePo.Guid);

                    var furnitureInstance = CreateFurniture(templateId, instanceId);
                    // Items whose template cannot be resolved are skipped without being
                    // registered.
                    if (furnitureInstance == null)
                    {
                        continue;
                    }

                    if (furnitureInstance.PlaceableBase == null)
                    {
                        continue;
                    }

                    furnitureInstance.styleSelection = furniturePo.styleSelection;
                    furnitureInstance.Init(furniturePo.Point, (FourDirAxis) furniturePo.FaceDir, furniturePo.Size);
                    furnitureInstance.lockFurniture = furniturePo.IsLock;
                    furnitureInstance.quality = furniturePo.quality;
                    // Properties are read from the shared serialized dictionary under the saved
                    // instance id as text, the same key OnSaveToMapPO writes with.
                    furnitureInstance.property.ReadBySVD(mapPO.Furniture.SerializeValueDict, furniturePo.InstanceId.ToString());
                    if (furniturePo.isBroken)
                    {
                        brokenFurnituresOnLoad.Add(furnitureInstance);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            for (int i = 0; i < mapPO.Furniture.FurnitureItems.Count; i++)
            {
                var furniturePo = mapPO.Furniture.FurnitureItems[i];
                if(GuidLink.TryGetValue(furniturePo.InstanceId, out var furnitureInstance))
                {
                    // Saved behaviour states are applied by index only when their count equals the
                    // instance's behaviour count; otherwise that instance keeps its fresh
                    // behaviour state.
                    if(furniturePo.behaviourPO?.Length == furnitureInstance.behaviourList.Count)
                        for (int j = 0; j < furnitureInstance.behaviourList.Count; j++)
                        {
                            furnitureInstance.behaviourList[j].LoadPO(furniturePo.behaviourPO[j]);
                        }
                }
                
            }

            OnFurnitureChangedFlag.SetDirty();
            OnFurnitureBuildFlag.SetDirty();
        }
        
        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            // The saved data is built from GuidLink, so every registered instance is written,
            // including ones made by CreateFurniture.
            mapPO.Furniture = CreateFurniturePO(GuidLink);
        }

        /// <summary>
        /// Writes one item per non-null instance. Property writing and each behaviour's save are
        /// caught separately, so a failure there is logged without dropping the item. A behaviour
        /// that throws is stored as null, and the behaviour count still matches on load.
        /// </summary>
        private static Furniture_PO CreateFurniturePO(Dictionary<long, FurnitureInstance> link)
        {
            var furniturePo = new Furniture_PO();
            foreach (var (_, furnitureInstance) in link)
            {
                if (furnitureInstance != null)
                {
                    var po = new FurnitureItem_PO()
                    {
                        InstanceId = furnitureInstance.InstanceId,
                        TemplateId = furnitureInstance.TempleteId,
                        Point = furnitureInstance.pos,
                        FaceDir = (int) furnitureInstance.dir,
                        Size = furnitureInstance.size,
                        IsLock = furnitureInstance.lockFurniture,
                        isBroken = furnitureInstance.isBroken,
                        quality = furnitureInstance.quality,
                        styleSelection = furnitureInstance.styleSelection,
                    };
                    
                    try
                    {
                        furnitureInstance.property.WriteToSVD(furniturePo.SerializeValueDict, furnitureInstance.InstanceId.ToString());
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    
                    po.behaviourPO = furnitureInstance.behaviourList?.ConvertTo(b =>
                    {
                        string res = null;
                        try
                        {
                            res = b.SavePO();

                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                        return res;
                    });
                    
                    furniturePo.FurnitureItems.Add(po);
                }
            }
            return furniturePo;
        }

        /// <summary>
        /// Breaks the instances that were saved as broken, skipping any destroyed since loading.
        /// </summary>
        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            
            foreach (var furnitureInstance in brokenFurnituresOnLoad)
            {
                if (!furnitureInstance.IsDestroy)
                {
                    furnitureInstance.Break();
                }
            }
        }

        /// <summary>
        /// Reports how many instances of the type are registered, or 0 for an unknown type.
        /// </summary>
        int I_FurnitureProvider.HaveFurniture(FurnitureTypeSelectorV2 furniture)
        {
            if(TypeDic.TryGetValue(furniture.FurnitureTypeID,out var list))
            {
                return list.Count;
            }
            return 0;
        }

        /// <summary>
        /// Adds one nav mesh source for each furniture on the given floor that has a walk collider.
        /// Each is a box placed at the collider's centre in world space but moved to the
        /// furniture's world height, using the furniture transform's rotation and scale. Its height
        /// is set to 0, so it is a flat box.
        /// </summary>
        public void UpdateNavmesh(List<NavMeshBuildSource> obj, int floor)
        {
            foreach (FurnitureInstance furnitureInstance in furnitureTree.GetAll())
            {
                if (furnitureInstance.pos.y == floor && furnitureInstance.haldWalkCollider)
                {
                    Transform tFurniture = furnitureInstance.Furnitureinstance.transform;
                    var shape = new NavMeshBuildSource();
                    shape.area = 3;
                    shape.transform = Matrix4x4.TRS(
                        tFurniture.TransformPoint(furnitureInstance.haldWalkCollider.center).SetY(furnitureInstance.worldPos.y),
                        tFurniture.rotation,
                        tFurniture.lossyScale);
                    shape.shape = NavMeshBuildSourceShape.Box;
                    shape.size = furnitureInstance.haldWalkCollider.size.SetY(0);
                    obj.Add(shape);
                }
            }
        }

        /// <summary>
        /// Creates a game item for the furniture's item id with its template id and quality stored
        /// as dynamic properties, and adds it to the school bag. It does nothing when the item id
        /// is unknown and does not remove the furniture.
        /// </summary>
        public void AddToBag(FurnitureInstance currentFurniture)
        {
            if (Module<GameItemModule>.Instance.TryGetGameItemById(currentFurniture.furniture.GameItemId, out var gameItem))
            {
                var gameItemInstance = Module<GameItemModule>.Instance.CreateGameItem(gameItem, Vector3.zero, 0f);
                gameItemInstance.DynamicProperty.SetPorperty("furnitureId", currentFurniture.furniture.Id);
                gameItemInstance.DynamicProperty.SetPorperty("quality", currentFurniture.quality);
                Module<SchoolBagModule>.Instance.AddItem(gameItemInstance);
            }
        }
        /// <summary>
        /// Scans every registered instance and counts those whose template is this furniture, so
        /// the cost grows with the total furniture count.
        /// </summary>
        public int GetCount(Furniture furniture)
        {
            return GuidLink.Values.Count(f => f.furniture == furniture);
        }
        /// <summary>
        /// Null or destroyed furniture fails the check, and a maxBuildCount of 0 or below means no
        /// limit. With a limit of 3, a count of 2 passes and a count of 3 fails.
        /// </summary>
        public bool CheckMaxCount(Furniture furniture)
        {
            if (!furniture) return false;
            if (furniture.maxBuildCount <= 0) return true;
            return GetCount(furniture) < furniture.maxBuildCount;
        }

        /// <summary>
        /// Allows cloning for every furniture type except type id 18.
        /// </summary>
        public bool CheckCanClone(Furniture furniture)
        {
            return furniture.FurnitureType.FurnitureTypeID != 18;
        }
        /// <summary>
        /// Appends instances of the type whose grid y lies within floorRange.x to floorRange.y,
        /// both ends included; a range of (1,2) takes floors 1 and 2. Null entries are skipped.
        /// </summary>
        public void FindFurnitureByTypeAndFloor(FurnitureTypeSelectorV2 furnitureSelecter, Vector2Int floorRange,List<FurnitureInstance> furnitureInstances)
        {
            if (!TypeDic.TryGetValue(furnitureSelecter.FurnitureTypeID, out var furnitures))
            {
                return;
            }

            for (int i = 0; i < furnitures.Count; i++)
            {
                var item = furnitures[i];
                if(item == null) continue;
                var gridPos = item.GridPosition;
                if (gridPos.y >= floorRange.x && gridPos.y <= floorRange.y)
                {
                    furnitureInstances.Add(item);
                }
            }
        }
        /// <summary>
        /// Both hide helpers check the tools module and its box first, so they do nothing when
        /// either is missing.
        /// </summary>
        public void HideSelectBox()
        {
            if (GlobalToolsModule.instance&&GlobalToolsModule.instance.SelectBox)
            {
                GlobalToolsModule.instance.SelectBox.gameObject.SetActive(false);
            }
        }
        public void HideOverBound()
        {
            if(GlobalToolsModule.instance&&GlobalToolsModule.instance.OverBox)
            {
                GlobalToolsModule.instance.OverBox.gameObject.SetActive(false);
            }
        }
    }
}
