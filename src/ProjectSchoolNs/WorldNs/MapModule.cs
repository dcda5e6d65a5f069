/*
 * Owns the voxel map of the school: the block grid (MapData), the Unity root object and roughly
 * two dozen map submodules that each handle one part of the map, such as rooms, walls, furniture
 * or the navigation mesh. A map is loaded from an archive, a default JSON map or a blank size.
 * LoadMapAsync rebuilds the grid and sets shader globals, then takes every submodule through
 * InitMapSize, LoadFromMapPO and LoadMapCompleted in collection order before MapIsLoaded turns
 * true. The rest is a bounds-checked query and edit layer over the grid that turns stored area,
 * building, ground and furniture ids into objects, keeps walls and ground flags consistent, and
 * schedules navigation-mesh rebuilds for the floors it touches.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.Map;
using Zennerix.Map.Object;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CleanlinessNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using ProjectSchoolNs.WorldNs.WallNs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// Runs as a framework module: OnCreate builds the submodules, OnLoad reads config and spawns
    /// the root, archive hooks load and save the map, and OnUpdate flushes batched navigation-mesh
    /// work each frame.
    /// </summary>
    public sealed class MapModule : Module<MapModule>, IArchiveableModule, ISwitchableScene, IUpdatable
    {
        #region Delegate
        public delegate void VegetationModifiDelegate(Vector2Int pos);
        #endregion

        #region Feild
        /// <summary>
        /// The block grid for the current map. It is null until LoadMapAsync assigns it, so the
        /// bounds checks and block getters need a map to have started loading.
        /// </summary>
        Zennerix.Map.MapData data;

        /// <summary>
        /// Raised with the horizontal cell (x, z) after grass or flower values on a block change;
        /// the height is not passed.
        /// </summary>
        public VegetationModifiDelegate OnVegetationModifi;
        /// <summary>
        /// Raised with the changed Block whenever walls, building occupancy or other structure
        /// flags are written, and for each block with nonzero State by Notify.
        /// </summary>
        public Action<Block> OnStructureStateChanged;
        private MapObjectTypeConfig mapObjectTypeConfig;
        #region ID华Type字典
        /// <summary>
        /// Type lookups keyed by config ID, rebuilt in OnLoad from MapObjectTypeConfig and exposed
        /// by the *IdDic properties.
        /// </summary>
        private Dictionary<int, FacilityTypeBlockV2> facilityIdDic = new Dictionary<int, FacilityTypeBlockV2>();
        private Dictionary<int, FurnitureTypeBlockV2> furnitureIdDic = new Dictionary<int, FurnitureTypeBlockV2>();
        private Dictionary<int, InteractiveSlotBlockV2> interactiveSlotIdDic = new Dictionary<int, InteractiveSlotBlockV2>();
        #endregion

        /// <summary>
        /// Each field holds the instance that OnCreate also adds to subModuleCollection, so the
        /// typed accessors and the generic loops reach the same objects.
        /// </summary>
        WallSubModule wallSubModule;
        GridSubModule gridSubModule;
        FloorViewSubModule floorViewSubModule;
        BuildingSubModule buildingSubModule;
        RoomSubModule roomSubModule;
        MapGroundDisplaySubModule mapGroundDisplaySubModule;
        FacilitySubModule facilitySubModule;
        NavMeshSubModule navMeshSubModule;
        MapSelecterSubModule mapSelecterSubModule;
        GrassSubModule grassSubModule;
        MapFurnitureSubModule mapFurnitureSubModule;
        MapInputSubModule mapInputSubModule;
        MapLandSubModule maplandSubModule;
        OrganizationSubModule organizationSubModule;
        SeasonModule seasonModule;
        CleanlinessSubModule cleanlinessSubModule;
        OutSideSubModule outSideSubModule;
        OutsideBlock.OutSideBlockSubModule outSideBlockSubModule;
        AreaSubModule areaSubModule;
        MapDebugSubModule mapDebugSubModule;
        MapRoot mapRoot;
        #endregion

        #region IArchiveableModule
        /// <summary>
        /// Uses the saved map for an existing archive. A new archive, or a save whose MapPO is
        /// null, falls back to the default map JSON from the game mode config.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            Map_PO mapPO = null;
            if (!archiveContext.IsNewArchive)
            {
                var data = archiveContext.GetData<MapArchiveData>();
                mapPO = data.MapPO;
            }

            if (mapPO == null)
            {
                // 加载默认地图数据
                mapPO = JsonUtility.FromJson<Map_PO>(GameModeModule.Instance.MapConfig.Map.text);
            }
            // Loading runs as a coroutine owned by the archive context, so this method returns
            // before the map is ready; callers should wait on MapIsLoaded or
            // ActOrWaitAfterLoadMap.
            archiveContext.StartCoroutine(LoadMapAsync(mapPO));
        }
        /// <summary>
        /// Saving builds a fresh Map_PO from the live submodules and replaces whatever MapPO the
        /// archive held. The false flag marks it as a game save, not an editor map.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<MapArchiveData>();
            var mapPO = CreateMapPO(false);
            data.MapPO = mapPO;
        }
        #endregion

        #region Property
        /// <summary>
        /// 地图数据
        /// </summary>
        public Zennerix.Map.MapData MapData => data;
        /// <summary>
        /// 地图是否载完毕
        /// </summary>
        public bool MapIsLoaded { get; private set; } = false;

        /// <summary>
        /// 地图大小
        /// </summary>
        public Vector3Int MapSize => data.mapSize;

        /// <summary>
        /// 地图数据
        /// </summary>
        public Block[] Blocks => data.Blocks;
        /// <summary>
        /// Raised from InitMapSize with the new size, after the submodules have sized themselves
        /// and the shader globals are set, but before any map content is loaded.
        /// </summary>
        public event OnMapCreate OnMapCreate;
        /// <summary>
        /// Raised once per successful LoadMapAsync, just before MapIsLoaded turns true;
        /// ActOrWaitAfterLoadMap hooks one-shot handlers onto it.
        /// </summary>
        public event Action OnLoadMapCompelete;
        /// <summary>
        /// 建筑的最高楼层，楼顶的楼板的标高
        /// </summary>
        public int MaxBuildingFloor
        {
            // For example, a map with mapSize.y = 20 gives 17 as the highest floor.
            get
            {
                //地图尺寸减去最高平台高度3
                return data.mapSize.y - 3;
            }
        }
        /// <summary>
        /// 建筑物状态改变，第一个参数为单元实例，第二个参数为是否建造，否则是销毁
        /// </summary>
        public event Action<IMapUnit, bool> OnMapUnitBuildChanged;

        public WonderSubModule wonderSubModule { get; private set; }
        public ProcedureStructureSubModule ProcedureStructureSubModule { get; private set; }
        public MapFieldModule mapFieldModule { get; private set; }
        public MapBrokenAssetSubModule brokenAssetSubModule { get; private set; }

        /// <summary>
        /// The framework's generic submodule view is the same collection that every loop in this
        /// class walks.
        /// </summary>
        protected override IReadOnlyList<ISubModule> readOnlySubModules => subModuleCollection;
        public MapRoot MapRoot => mapRoot;
        public MapCollider MapCollider => mapRoot.MapCollider;
        public Transform MapRootTrans => mapRoot.transform;
        public WallSubModule WallSubModule => wallSubModule;
        public GridSubModule GridSubModule => gridSubModule;
        public FloorViewSubModule FloorViewSubModule => floorViewSubModule;
        public BuildingSubModule BuildingSubModule => buildingSubModule;
        public RoomSubModule RoomSubModule => roomSubModule;
        public MapGroundDisplaySubModule MapGroundDisplaySubModule => mapGroundDisplaySubModule;
        public FacilitySubModule FacilitySubModule => facilitySubModule;
        public NavMeshSubModule NavMeshSubModule => navMeshSubModule;
        public MapSelecterSubModule MapSelecterSubModule => mapSelecterSubModule;
        public GrassSubModule GrassSubModule => grassSubModule;
        public MapFurnitureSubModule MapFurnitureSubModule => mapFurnitureSubModule;
        public MapInputSubModule MapInputSubModule => mapInputSubModule;
        public MapLandSubModule MaplandSubModule => maplandSubModule;
        public SeasonModule SeasonModule => seasonModule;
        public CleanlinessSubModule CleanlinessSubModule => cleanlinessSubModule;
        public OutSideSubModule OutSideSubModule => outSideSubModule;
        public OutsideBlock.OutSideBlockSubModule OutSideBlockSubModule => outSideBlockSubModule;
        public AreaSubModule AreaSubModule => areaSubModule;
        public MapDebugSubModule MapDebugSubModule => mapDebugSubModule;
        public MapObjectTypeConfig MapObjectTypeConfig => mapObjectTypeConfig;
        /// <summary>
        /// 用ID索引设施类型
        /// </summary>
        public Dictionary<int, FacilityTypeBlockV2> FacilityIdDic => facilityIdDic;
        /// <summary>
        /// 用ID索引家具类型
        /// </summary>
        public Dictionary<int, FurnitureTypeBlockV2> FurnitureIdDic => furnitureIdDic;
        /// <summary>
        /// 用ID索引交互位置类型
        /// </summary>
        public Dictionary<int, InteractiveSlotBlockV2> InteractiveSlotIdDic => interactiveSlotIdDic;
        #endregion
        #region Init

        /// <summary>
        /// Registers every submodule. Each later loop walks subModuleCollection by index, so the
        /// collection's order decides which submodule sizes, loads, completes, cleans, shows and
        /// saves first; moving a line here changes that order.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            // The owner is set before any AddSubModule, so each submodule can reach this MapModule
            // as soon as it is added.
            subModuleCollection.SetOwner(this);
            subModuleCollection.AddSubModule(areaSubModule = new AreaSubModule());
            subModuleCollection.AddSubModule(gridSubModule = new GridSubModule());
            subModuleCollection.AddSubModule(wallSubModule = new WallSubModule());
            subModuleCollection.AddSubModule(floorViewSubModule = new FloorViewSubModule());
            subModuleCollection.AddSubModule(maplandSubModule = new MapLandSubModule());
            subModuleCollection.AddSubModule(mapGroundDisplaySubModule = new MapGroundDisplaySubModule());
            subModuleCollection.AddSubModule(buildingSubModule = new BuildingSubModule());
            subModuleCollection.AddSubModule(wonderSubModule = new WonderSubModule());
            subModuleCollection.AddSubModule(roomSubModule = new RoomSubModule());
            subModuleCollection.AddSubModule(facilitySubModule = new FacilitySubModule());
            subModuleCollection.AddSubModule(mapFurnitureSubModule = new MapFurnitureSubModule());
            subModuleCollection.AddSubModule(mapFieldModule = new MapFieldModule());
            subModuleCollection.AddSubModule(ProcedureStructureSubModule = new ProcedureStructureSubModule());
            subModuleCollection.AddSubModule(brokenAssetSubModule = new MapBrokenAssetSubModule());
            subModuleCollection.AddSubModule(grassSubModule = new GrassSubModule());
            subModuleCollection.AddSubModule(mapSelecterSubModule = new MapSelecterSubModule());
            subModuleCollection.AddSubModule(navMeshSubModule = new NavMeshSubModule());
            subModuleCollection.AddSubModule(mapInputSubModule = new MapInputSubModule());
            subModuleCollection.AddSubModule(organizationSubModule = new OrganizationSubModule());
            subModuleCollection.AddSubModule(seasonModule = new SeasonModule());
            subModuleCollection.AddSubModule(cleanlinessSubModule = new CleanlinessSubModule());
            subModuleCollection.AddSubModule(outSideSubModule = new OutSideSubModule());
            subModuleCollection.AddSubModule(outSideBlockSubModule = new OutsideBlock.OutSideBlockSubModule());
            subModuleCollection.AddSubModule(mapDebugSubModule = new MapDebugSubModule());
        }

        /// <summary>
        /// A field initializer, so the collection exists before OnCreate runs even though it is
        /// declared below it.
        /// </summary>
        private SubModuleCollection<MapSubModule, MapModule> subModuleCollection = new SubModuleCollection<MapSubModule, MapModule>();
        /// <summary>
        /// Needs config access, so it runs at load rather than creation. It spawns the map root and
        /// fills the three ID dictionaries.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();

            var config = this.GetConfig<MapModuleConfig>();
            mapObjectTypeConfig = this.GetConfig<MapObjectTypeConfig>();

            // The root is a fresh scene object. InitMapSize later reads its worldToLocalMatrix, so
            // it must exist before any map loads.
            mapRoot = UnityEngine.Object.Instantiate(config.MapRootPrefab);
            mapRoot.transform.position = Vector3.zero;

            #region 初始化ID华Type字典
            // Clearing first stops a second OnLoad from keeping types that were removed from the
            // config.
            facilityIdDic.Clear();
            furnitureIdDic.Clear();
            interactiveSlotIdDic.Clear();
            // Writing through the indexer means a repeated ID keeps the last entry in config order
            // instead of throwing.
            foreach (var item in mapObjectTypeConfig.FacilityType)
            {
                facilityIdDic[item.ID] = item;
            }
            foreach (var item in mapObjectTypeConfig.FurnitureType)
            {
                furnitureIdDic[item.ID] = item;
            }
            foreach (var item in mapObjectTypeConfig.InteractiveSlotType)
            {
                interactiveSlotIdDic[item.ID] = item;
            }
            #endregion
        }
        /// <summary>
        /// Clears the loaded flag before base unload, so code that runs during teardown sees the
        /// map as not loaded.
        /// </summary>
        protected override void OnUnload()
        {
            MapIsLoaded = false;

            base.OnUnload();
        }
        #endregion
        #region Build
        /// <summary>
        /// Together with needUpdtaefloor this batches navigation-mesh rebuilds: AddBuildingPoints
        /// records floors and sets the flag, and OnUpdate rebuilds each recorded floor once.
        /// </summary>
        private DirtyFlag BuildingRefreshFlag = new DirtyFlag();
        private HashSet<int> needUpdtaefloor = new HashSet<int>();

        /// <summary>
        /// Lets submodules and map units broadcast build or destroy events through one module-level
        /// event; true means built, false means destroyed.
        /// </summary>
        public void NotifyMapUnitBuildChanged(IMapUnit mapUnit, bool isBuild)
        {
            OnMapUnitBuildChanged?.Invoke(mapUnit, isBuild);
        }
        #endregion
        #region 地图加载
        /// <summary>
        /// Moves the persistent map root into whichever scene is active when a scene switch loads,
        /// so the root belongs to that scene from then on.
        /// </summary>
        void ISwitchableScene.OnLoadScene(SwitchSceneArgs switchSceneArgs)
        {
            if (mapRoot != null)
            {
                SceneManager.MoveGameObjectToScene(mapRoot.gameObject, SceneManager.GetActiveScene());
            }
        }
        void ISwitchableScene.OnUnloadScene(SwitchSceneArgs switchSceneArgs)
        {
        }

        /// <summary>
        /// Each submodule sizes its own storage first. The shader globals and OnMapCreate follow,
        /// so listeners see sized submodules.
        /// </summary>
        private void InitMapSize(Vector3Int mapSize)
        {
            for (int i = 0; i < subModuleCollection.Count; i++)
            {
                subModuleCollection[i].InitMapSize(mapSize);
            }
            Shader.SetGlobalVector("MapSize", new Vector4(mapSize.x, mapSize.y, mapSize.z, 0));
            // Reciprocals let shaders multiply instead of divide. For a 64-wide map x becomes 1/64
            // = 0.015625. A zero dimension gives infinity in float division, not an exception.
            Shader.SetGlobalVector("PerMapSize", new Vector4(1.0f / mapSize.x, 1.0f / mapSize.y, 1.0f / mapSize.z, 0));
            // Map-local space comes from the root transform as it is at load time; moving the root
            // later does not update this global.
            Shader.SetGlobalMatrix("MapSpeace", mapRoot.transform.worldToLocalMatrix);
            Shader.SetGlobalMatrix("GridSpeace", TiledMapTransfrom.worldToGrid);//设置格子空间的转换矩阵 每个格子为1米，左下角为原点

            // Fires once per map load, after sizing and before LoadFromMapPO, so handlers must not
            // expect map content yet.
            this.OnMapCreate?.Invoke(mapSize);
        }
        /// <summary>
        /// Each submodule writes its own part into the shared Map_PO in collection order; the
        /// null-conditional skips any empty slot in the collection.
        /// </summary>
        private Map_PO CreateMapPO(bool isEditorPO)
        {
            Map_PO mapPO = new Map_PO();
            mapPO.IsEditorPO = isEditorPO;
            mapPO.MapSize = MapSize;

            for (int i = 0; i < subModuleCollection.Count; i++)
            {
                subModuleCollection[i]?.SaveToMapPO(mapPO);
            }
            return mapPO;
        }
        /// <summary>
        /// A failing submodule is logged and skipped, so one bad section of saved data does not
        /// stop the others from loading. The map then finishes loading with that part missing.
        /// </summary>
        private void InitSubModuleData(Map_PO mapPO)
        {
            for (int i = 0; i < subModuleCollection.Count; i++)
            {
                MapSubModule subModule = subModuleCollection[i];
                try
                {
                    subModule.LoadFromMapPO(mapPO);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        /// <summary>
        /// Runs only after every submodule has read its data, so LoadMapCompleted handlers can rely
        /// on the other submodules' state. Exceptions are isolated per submodule, as in
        /// InitSubModuleData.
        /// </summary>
        private void NotifySubModuleLoadMapComleted()
        {
            for (int i = 0; i < subModuleCollection.Count; i++)
            {
                MapSubModule subModule = subModuleCollection[i];
                try
                {
                    subModule.LoadMapCompleted();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        /// <summary>
        /// Clears the current map at once, then loads an empty Map_PO of the given size with only
        /// the outside name set. The load runs on the global coroutine manager, so the new map is
        /// not ready when this returns.
        /// </summary>
        public void CreateNewMap(Vector3Int size, string outSideName)
        {
            CleanMap();
            Map_PO mapPO = new Map_PO();
            mapPO.MapSize = size;
            mapPO.outSide_PO.OutSideName = outSideName;
            Singleton<CoroutineManager>.Instance.StartCoroutine(LoadMapAsync(mapPO));
        }
        /// <summary>
        /// Timed end to end, including the one-frame yield after CleanMap, and logged in the
        /// TimeSpan "c" format.
        /// </summary>
        IEnumerator LoadMapAsync(Map_PO mapPO)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Set false before anything else so queries during a reload see the map as not ready
            // and new ActOrWaitAfterLoadMap calls queue up.
            MapIsLoaded = false;
            if (mapPO == null)
            {
                sw.Stop();
                LogNs.Log.MapLogger.Log($"加载失败，没有地图数据");
                yield break;
            }
            // Submodules are cleaned before the grid is replaced, and one frame passes before new
            // data is created, so work that reacts to the cleanup can finish first.
            CleanMap();
            yield return null;

            // A new grid replaces the old one. Anything still holding Block references from the
            // previous map now points into the old data.
            data = new Zennerix.Map.MapData(mapPO.MapSize);
            LogNs.Log.MapLogger.Log($"读取地图");
            InitMapSize(mapPO.MapSize);
            InitSubModuleData(mapPO);
            NotifySubModuleLoadMapComleted();

            // Ground is initialized after all submodules have loaded and completed.
            data.InitGround();

            // A throwing listener is logged so that MapIsLoaded is still set and the stopwatch
            // still stops.
            try { OnLoadMapCompelete?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            MapIsLoaded = true;
            sw.Stop();
            LogNs.Log.MapLogger.Log($"完成加载: {sw.Elapsed.ToString("c")}");
        }
        /// <summary>
        /// Walks the grid and re-raises OnStructureStateChanged for each block whose State is
        /// nonzero, so a listener that subscribes late can rebuild its view from current data.
        /// </summary>
        public void Notify()
        {
            Vector3Int size = this.MapSize;
            for (int x = 0; x < size.x; x++)
                for (int z = 0; z < size.y; z++)
                    for (int y = 0; y < size.z; y++)
                    {
                        var block = this.GetBlockUnsafe(x, z, y);
                        if (block.State != 0)
                        {
                            this.OnStructureStateChanged?.Invoke(block);
                        }
                    }
        }
        /// <summary>
        /// Forwards cleanup to every submodule in collection order. The grid itself is left alone;
        /// LoadMapAsync replaces it afterwards.
        /// </summary>
        public void CleanMap()
        {
            for (int i = 0; i < subModuleCollection.Count; i++)
            {
                subModuleCollection[i].CleanMap();
            }
        }

        /// <summary>
        /// Unity's bool conversion makes this false when the root is missing or destroyed, not only
        /// when it is inactive.
        /// </summary>
        public bool IsShowMap => mapRoot && mapRoot.gameObject.activeInHierarchy;
        /// <summary>
        /// Showing the map also lets character behaviour logic update again; this module is passed
        /// as the key, pairing with the lock in HideMap.
        /// </summary>
        public void ShowMap()
        {
            mapRoot.gameObject.SetActive(true);
            foreach (var item in subModuleCollection)
                item.OnShowMap();
            CharacterModule.Instance.CharacterBehaviourSubModule.UnlockLogicUpdate(this);
        }

        public void HideMap()
        {
            mapRoot.gameObject.SetActive(false);
            foreach (var item in subModuleCollection)
                item.OnHideMap();
            // The lock is keyed by this module, so it releases only through ShowMap's matching
            // unlock.
            CharacterModule.Instance.CharacterBehaviourSubModule.LockLogicUpdate(this);
        }

        #endregion
        #region 已实现的功能

        #region 点位是否在地图上和安全的获取区域的引用
        /// <summary>
        /// Reads the area id stored in the cell and resolves it through the room submodule; outside
        /// the map the result is null without touching the grid.
        /// </summary>
        public Room GetRoom(Vector3Int pos)
        {
            if (!CheckPointInMap(pos))
            {
                return null;
            }
            return this.roomSubModule.GetRoom(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
        }
        public Room GetRoom(int3 pos)
        {
            if (!CheckPointInMap(pos))
            {
                return null;
            }
            return this.roomSubModule.GetRoom(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
        }
        /// <summary>
        /// Looks up by room instance id with no grid access, so it works for any room the room
        /// submodule knows.
        /// </summary>
        public Room GetRoom(long instanceId)
        {
            return this.roomSubModule.GetRoom(instanceId);
        }
        /// <summary>
        /// 获取方块，如果Pos处于地图边界外，则返回false，并且block = null
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="block"></param>
        /// <returns></returns>
        public bool TryGetBlock(Vector3Int pos, out Block block)
        {
            // Outside the map this returns false with block null. Inside, the block comes from the
            // unchecked getter, since the bounds have just been checked.
            var (x, y, z) = (pos.x, pos.y, pos.z);
            if (!CheckPointInMap(x, y, z))
            {
                block = null;
                return false;
            }
            block = data.GetBlockDataUnsafe(x, y, z);
            return true;
        }
        public bool TryGetBlock(int3 pos, out Block block)
        {
            var (x, y, z) = (pos.x, pos.y, pos.z);
            if (!CheckPointInMap(x, y, z))
            {
                block = null;
                return false;
            }
            block = data.GetBlockDataUnsafe(x, y, z);
            return true;
        }
        /// <summary>
        /// Same contract as the other overloads, but it reads through the checked GetBlockData.
        /// </summary>
        public bool TryGetBlock(int x, int y, int z, out Block block)
        {
            if (!CheckPointInMap(x, y, z))
            {
                block = null;
                return false;
            }
            block = data.GetBlockData(x, y, z);
            return true;
        }
        /// <summary>
        /// 获取方块，如果Pos处于地图边界外，则返回null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Block GetBlock(Vector3Int pos)
        {
            // No bounds check here; per its documented contract, MapData.GetBlockData gives null
            // outside the map, so callers must handle a null Block.
            return data.GetBlockData(pos.x, pos.y, pos.z);
        }
        public Block GetBlock(int3 pos)
        {
            return data.GetBlockData(pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// 获取方块，如果Pos处于地图边界外，则报错
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Block GetBlockUnsafe(Vector3Int pos)
        {
            return data.GetBlockDataUnsafe(pos.x, pos.y, pos.z);
        }
        public Block GetBlockUnsafe(int3 pos)
        {
            return data.GetBlockDataUnsafe(pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// 获取方块，如果Pos处于地图边界外，则返回null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Block GetBlock(int x, int y, int z)
        {
            return data.GetBlockData(x, y, z);
        }

        /// <summary>
        /// 获取方块，如果Pos处于地图边界外，则报错
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Block GetBlockUnsafe(int x, int y, int z)
        {
            return data.GetBlockDataUnsafe(x, y, z);
        }

        #endregion
        #region 植被设置
        public void SetGrassHeight(Vector3Int pos, float height)
        {
            // The position must be inside the map: outside it, GetBlock's documented null makes
            // this assignment throw. Listeners get only x and z, because vegetation is addressed
            // per column.
            GetBlock(pos).GrassHeight = height;
            OnVegetationModifi?.Invoke(new Vector2Int(pos.x, pos.z));
        }

        public float GetGrassHeight(Vector2Int pos)
        {
            // Vegetation is stored on the ground layer y = 0. The Vector2Int's y component is used
            // as the map z coordinate.
            return data.GetBlockData(pos.x, 0, pos.y).GrassHeight;
        }

        /// <summary>
        /// Writes both flower fields on the block before notifying listeners with the (x, z)
        /// column.
        /// </summary>
        public void SetFlowerHeightIDAndHeight(Vector3Int pos, int floawer, float height)
        {
            var block = GetBlock(pos);
            block.FlowerID = floawer;
            block.FlowerHeight = height;
            OnVegetationModifi(new Vector2Int(pos.x, pos.z));
        }
        /// <summary>
        /// Reads the same y = 0 block twice: the height through the out parameter and the flower ID
        /// as the return value.
        /// </summary>
        public int GetFlowerHeightIDAndHeight(Vector2Int pos, out float FlowerHeight)
        {
            FlowerHeight = data.GetBlockData(pos.x, 0, pos.y).FlowerHeight;
            return data.GetBlockData(pos.x, 0, pos.y).FlowerID;
        }
        #endregion
        #region Area
        /// <summary>
        /// 获取方块内的区域，如果Pos处于地图边界外，则返回false且Area = null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool TryGetArea(Vector3Int pos, out Area area)
        {
            var (x, y, z) = (pos.x, pos.y, pos.z);
            if (!CheckPointInMap(x, y, z))
            {
                area = null;
                return false;
            }
            // The cell's area id is resolved by the area submodule, so a cell with no registered
            // area gives false as well as null.
            area = this.areaSubModule.GetArea(data.GetAreaUnsafe(x, y, z));
            return area != null;
        }
        public bool TryGetArea(int3 pos, out Area area)
        {
            if (!CheckPointInMap(pos.x, pos.y, pos.z))
            {
                area = null;
                return false;
            }
            area = this.areaSubModule.GetArea(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
            return area != null;
        }
        /// <summary>
        /// 获取方块内的区域，如果Pos处于地图边界外，则返回null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Area GetArea(Vector3Int pos)
        {
            // Bounds are checked first because GetAreaUnsafe on MapData does no checking of its
            // own.
            if (!CheckPointInMap(pos))
            {
                return null;
            }
            return this.areaSubModule.GetArea(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
        }
        public Area GetArea(int3 pos)
        {
            if (!CheckPointInMap(pos))
            {
                return null;
            }
            return this.areaSubModule.GetArea(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
        }

        /// <summary>
        /// 获取方块内的区域，如果Pos处于地图边界外，则报错
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Area GetAreaUnsafe(Vector3Int pos)
        {
            return this.areaSubModule.GetArea(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
        }

        public Area GetAreaUnsafe(int3 pos)
        {
            return this.areaSubModule.GetArea(data.GetAreaUnsafe(pos.x, pos.y, pos.z));
        }

        /// <summary>
        /// 获取方块内的区域，如果位置处于地图边界外，则返回null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Area GetArea(int x, int y, int z)
        {
            if (!CheckPointInMap(x, y, z))
            {
                return null;
            }
            return this.areaSubModule.GetArea(data.GetAreaUnsafe(x, y, z));
        }

        /// <summary>
        /// 获取方块内的区域，如果位置处于地图边界外，则报错
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Area GetAreaUnsafe(int x, int y, int z)
        {
            return this.areaSubModule.GetArea(data.GetAreaUnsafe(x, y, z));
        }
        /// <summary>
        /// 不检查位置，当位置处于地图边界外时会引发非托管内存读取错误
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Area GetAreaUncheckPoint(Vector3Int pos)
        {
            // Uses MapData.GetArea rather than GetAreaUnsafe, and this method itself does no
            // bounds check.
            return this.areaSubModule.GetArea(data.GetArea(pos.x, pos.y, pos.z));
        }

        public Area GetAreaUncheckPoint(int x, int y, int z)
        {
            return this.areaSubModule.GetArea(data.GetArea(x, y, z));
        }
        #endregion
        #region Building
        /// <summary>
        /// 如果位置处于地图边界外，则返回null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Building GetBuilding(Vector3Int pos)
        {
            // Building occupancy is stored per cell as a building instance id, which the building
            // submodule turns back into a Building.
            if (!CheckPointInMap(pos))
            {
                return null;
            }
            return this.buildingSubModule.GetBuilding(data.GetBuildingDataUnsafe(pos.x, pos.y, pos.z));
        }
        public Building GetBuilding(int3 pos)
        {
            if (!CheckPointInMap(pos))
            {
                return null;
            }
            return this.buildingSubModule.GetBuilding(data.GetBuildingDataUnsafe(pos.x, pos.y, pos.z));
        }

        /// <summary>
        /// 如果位置处于地图边界外，则报错
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Building GetBuildingUnsafe(Vector3Int pos)
        {
            return this.buildingSubModule.GetBuilding(data.GetBuildingDataUnsafe(pos.x, pos.y, pos.z));
        }

        /// <summary>
        /// 如果位置处于地图边界外，则返回null
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public Building GetBuilding(int x, int y, int z)
        {
            if (!CheckPointInMap(x, y, z))
            {
                return null;
            }
            return this.buildingSubModule.GetBuilding(data.GetBuildingDataUnsafe(x, y, z));
        }
        #endregion
        #region 伤害管理

        /// <summary>
        /// Returns false outside the map and on cells with no area. A room whose facility's
        /// organization id is in the wonder submodule's orgDict is also protected. Every other
        /// area, buildings included, can be damaged.
        /// </summary>
        public bool CanDamage(Vector3Int pos)
        {
            var area = GetArea(pos);
            if (area == null)
                return false;
            switch (area)
            {
                case Room room:
                    {
                        // A room without a facility, or a facility without an organization, gives
                        // a null org and stays damageable.
                        var org = room.facility?.organization;
                        if (org != null && wonderSubModule.orgDict.ContainsKey(org.Id))
                            return false;

                        break;
                    }
            }
            return true;
        }
        /// <summary>
        /// Same rules as CanDamage without the bounds check, so the position must already be inside
        /// the map.
        /// </summary>
        public bool CanDamageUnsafe(Vector3Int pos)
        {
            var area = GetAreaUnsafe(pos);
            if (area == null)
                return false;
            switch (area)
            {
                case Room room:
                    {
                        var org = room.facility?.organization;
                        if (org != null && wonderSubModule.orgDict.ContainsKey(org.Id))
                            return false;

                        break;
                    }
            }
            return true;
        }

        #endregion
        #region 区域设置

        /// <summary>
        /// Writes only the area id. Ground flags, walls and change events are left alone, so
        /// callers must refresh those themselves.
        /// </summary>
        public void SetAreaUnsafeFast(int x, int y, int z, long areaId)
        {
            data.SetAreaUnsafe(x, y, z, areaId);
        }
        public void SetArea(Vector3Int pos, Area area, bool notifyChanged = true, bool setWall = true)
        {
            // Assigns a cell to an area, then repairs what depends on it: the ground flag of this
            // cell and the cell above, the four side walls shared with neighbours, and change
            // notifications.
            var (x, y, z) = (pos.x, pos.y, pos.z);
            if (!CheckPointInMap(x, y, z))
            {
                return;
            }
            // A null area stores id 0, which clears the cell.
            var setId = area?.InstanceId ?? 0;
            data.SetAreaUnsafe(x, y, z, setId);
            var blockData = data.GetBlockDataUnsafe(x, y, z);
            UpdateHaveGround(blockData, area, pos, x, y, z);
            // The cell above is updated too, because its haveGround can depend on the area of the
            // cell below it (see UpdateHaveGround). On the top layer GetBlockData gives null and
            // this step is skipped.
            var upData = data.GetBlockData(x, y + 1, z);
            if (upData != null)
            {
                var upPos = new Vector3Int(x, y + 1, z);
                var upArea = GetArea(x, y + 1, z);
                UpdateHaveGround(upData, upArea, upPos, x, y + 1, z);
            }
            // A negative RoomWallID turns off wall handling for the whole call, so existing wall
            // flags around the cell stay as they were.
            if (area is Room && ((Room)area).RoomWallID < 0)
            {
                //当这个房间的墙壁id为负数时，关闭墙壁代理
                setWall = false;
            }
            //设置墙
            for (int i = 0; i < 4; i++)
            {
                // DirToolKit.FourDir gives the four horizontal neighbours; index i is also the
                // wall slot on this block, and GetOppositeDirIndex(i) is the facing slot on the
                // neighbour.
                var p = pos + DirToolKit.FourDir[i];
                (x, y, z) = (p.x, p.y, p.z);
                if (CheckPointInMap(x, y, z))
                {
                    if (setWall)
                    {
                        //默认：是墙壁，（有空气且id相同）互相取消，
                        //如果这个房间要求不要墙壁的话，就都设置为false吧
                        var otherArea = GetAreaUnsafe(x, y, z);
                        // A neighbour area with haveWall false counts as empty. Two such cells
                        // next to each other get no wall, and this area facing one gets a wall
                        // only if it is not empty itself.
                        if (otherArea != null && otherArea.haveWall == false)
                            otherArea = null;
                        var otherBlockData = data.GetBlockData(x, y, z);//和o的比较
                        // Walls exist only between different areas. For example, area A next to
                        // area B gives true on both sides, while A next to A gives false and opens
                        // the shared wall.
                        var setState = otherArea != area;
                        blockData.SetWall(i, setState);
                        // Both blocks are written, so each pair of neighbouring cells always
                        // agrees on its shared wall.
                        otherBlockData.SetWall(DirToolKit.GetOppositeDirIndex(i), setState);
                        if (notifyChanged)
                            OnStructureStateChanged?.Invoke(otherBlockData);
                    }
                }
                else
                {
                    // At the map edge there is no neighbour, so the outward wall is always set
                    // while walls are enabled.
                    if (setWall)
                        blockData.SetWall(i, true);
                }
            }

            //刷新显示
            if (notifyChanged)
            {
                // The edited block is announced last, after every neighbour it changed.
                OnStructureStateChanged?.Invoke(blockData);
            }
        }

        /// <summary>
        /// Works out whether a cell has a walkable floor from its area and the area below.
        /// </summary>
        private void UpdateHaveGround(Block block, Area currentArea, Vector3Int pos, int posX, int posY, int posZ)
        {
            // Only room cells listed in the room's airPoint set lose their floor. Every other cell
            // starts with ground.
            bool haveGround = !(currentArea is Room room && room.airPoint != null && room.airPoint.Contains(pos));
            // An empty cell above the bottom layer keeps ground only when the cell below holds a
            // Building, a building-pad room or a path room. For example, empty y = 1 over a
            // Building at y = 0 gets ground, while empty y = 1 over nothing does not. At y = 0 an
            // empty cell always has ground.
            if (haveGround && currentArea == null && posY != 0)
            {
                var downArea = GetArea(posX, posY - 1, posZ);
                haveGround = downArea is Building || (downArea is Room downRoom && (downRoom.isBuildingPad || downRoom.roomtype == roomType.path));
            }
            block.haveGround = haveGround;
        }

        /// <summary>
        /// Thin public entry point; ClearBuildingOccupy uses the same helper with no building and
        /// inside set to false.
        /// </summary>
        public void SetBuildingOccupy(Vector3Int pos, Building building, bool inside)
        {
            SetBuildingOccupyOnBuildingData(pos, building, inside);
        }

        public void ClearBuildingOccupy(Vector3Int pos)
        {
            SetBuildingOccupyOnBuildingData(pos, null, false);
        }

        /// <summary>
        /// Positions outside the map are ignored without an event.
        /// </summary>
        private void SetBuildingOccupyOnBuildingData(Vector3Int pos, Building building, bool inside)
        {
            if (!CheckPointInMap(pos))
            {
                return;
            }
            var blockData = data.GetBlockDataUnsafe(pos.x, pos.y, pos.z);
            // A null building stores id 0. The inside flag is written together with it, and one
            // structure event follows.
            data.SetBuildingDataUnsafe(pos.x, pos.y, pos.z, building?.InstanceId ?? 0);
            blockData.inside = inside;
            OnStructureStateChanged?.Invoke(blockData);
        }
        /// <summary>
        /// buildableBase is a counter, not a flag: each true call must be balanced by a false call,
        /// so several sources can mark the same cell and undo their marks separately.
        /// </summary>
        public void SetBuildableBase(Vector3Int pos, bool buildable)
        {
            if (CheckPointInMap(pos))
                GetBlockUnsafe(pos).buildableBase += buildable ? 1 : -1;
        }
        public void SetBuildableBase(int x, int y, int z, bool buildable)
        {
            if (CheckPointInMap(x, y, z))
                GetBlockUnsafe(x, y, z).buildableBase += buildable ? 1 : -1;
        }
        #endregion
        #region 地板管理
        /// <summary>
        /// Ground edits go through the ground display submodule, which owns groundID writes and
        /// their visuals.
        /// </summary>
        public void SetGround(Vector3Int pos, int groundID)
        {
            mapGroundDisplaySubModule.SetGround(pos, groundID);
        }
        /// <summary>
        /// Restores each point's ground to the ceiling ground of whatever building occupies the
        /// cell below it, or to id 0 when there is none.
        /// </summary>
        public void ResetGround(IEnumerable<Vector3Int> points)
        {
            foreach (var p in points)
            {
                int cellingID = 0;
                // For example, p = (5, 3, 7) reads the building at (5, 2, 7) and that building's
                // style entry for (5, 2, 7).
                var root = p + UnityEngine.Vector3Int.down;
                var building = GetBuilding(root);
                if (building != null)
                {
                    cellingID = building.styleDict[root].CellingGroundID;
                }
                SetGround(p, cellingID);
            }
        }
        public Ground GetGround(Vector3Int pos)
        {
            // A missing block, for example outside the map, falls back to ground id 0 instead of
            // throwing.
            int groundID = GetBlock(pos.x, pos.y, pos.z)?.groundID ?? 0;// 默认为0
            return this.MapGroundDisplaySubModule.GetGround(groundID);
        }
        public Ground GetGround(int x, int y, int z)
        {
            int groundID = GetBlock(x, y, z)?.groundID ?? 0;// 默认为0
            return this.MapGroundDisplaySubModule.GetGround(groundID);
        }
        public int GetGroundID(int x, int y, int z)
        {
            return this.GetBlock(x, y, z).groundID;
        }
        public int GetGroundIDUnsafe(int x, int y, int z)
        {
            return this.GetBlockUnsafe(x, y, z)?.groundID ?? 0;
        }
        public int GetGroundID(Vector3Int pos)
        {
            return this.GetBlock(pos).groundID;
        }
        public int GetGroundIDUnsafe(Vector3Int pos)
        {
            return this.GetBlock(pos).groundID;
        }
        #endregion
        #region 家具
        /// <summary>
        /// 获取一个格子上的物品
        /// </summary>
        /// <param name="Pos">物品位置</param>
        /// <param name="Slot">物品占用插槽的类型,起始值对应Block里的FurnitureSlot</param>
        public FurnitureInstance GetFurniture(Vector3Int Pos, Block.FurnitureSlot Slot = Block.FurnitureSlot.ground)
        {
            // Returns null outside the map. Otherwise the slot picks one stored instance id on the
            // block, and the furniture submodule turns it into an instance.
            var iPos = new int3(Pos.x, Pos.y, Pos.z);
            if (!CheckPointInMap(iPos))
            {
                return null;
            }
            // Wallpaper and window arrays are indexed N = 0, E = 1, S = 2, W = 3, matching the
            // slot names.
            switch (Slot)
            {
                case Block.FurnitureSlot.ground:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).MainFurniture);
                case Block.FurnitureSlot.WallPaper_N:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[0]);
                case Block.FurnitureSlot.WallPaper_E:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[1]);
                case Block.FurnitureSlot.WallPaper_S:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[2]);
                case Block.FurnitureSlot.WallPaper_W:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[3]);
                case Block.FurnitureSlot.Window_N:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[0]);
                case Block.FurnitureSlot.Window_E:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[1]);
                case Block.FurnitureSlot.Window_S:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[2]);
                case Block.FurnitureSlot.Window_W:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[3]);
                // Any slot value not listed falls back to the main ground furniture.
                default:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).MainFurniture);

            }
        }
        public FurnitureInstance GetFurniture(int3 Pos, Block.FurnitureSlot Slot)
        {
            var iPos = new int3(Pos.x, Pos.y, Pos.z);
            if (!CheckPointInMap(iPos))
            {
                return null;
            }
            switch (Slot)
            {
                case Block.FurnitureSlot.ground:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).MainFurniture);
                case Block.FurnitureSlot.WallPaper_N:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[0]);
                case Block.FurnitureSlot.WallPaper_E:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[1]);
                case Block.FurnitureSlot.WallPaper_S:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[2]);
                case Block.FurnitureSlot.WallPaper_W:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).WallPaper[3]);
                case Block.FurnitureSlot.Window_N:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[0]);
                case Block.FurnitureSlot.Window_E:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[1]);
                case Block.FurnitureSlot.Window_S:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[2]);
                case Block.FurnitureSlot.Window_W:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).Window[3]);
                default:
                    return mapFurnitureSubModule.GetFurnitureByInstanceId(GetBlockUnsafe(iPos).MainFurniture);

            }
        }
        /// <summary>
        /// Builds a bitmask of the four side neighbours that hold furniture with the same
        /// PlaceableBase as type in any slot. Each match ORs that direction's WorldEightDirAxis
        /// value into the result.
        /// </summary>
        public int getNeighbourhoodFurniture(Vector3Int pos, PlaceableBase type)
        {
            sbyte state = 0;
            // Tries slot indices 0 to 8 on one neighbour. GetFurniture returns null outside the
            // map, so edge neighbours add nothing.
            void Check(int3 checkPos, WorldEightDirAxis putaxis)
            {
                for (int i = 0; i < 9; i++)
                {
                    Block.FurnitureSlot f = (Block.FurnitureSlot)i;
                    var furntiure = GetFurniture(checkPos, f);
                    if (CheckPointInMap(checkPos) && furntiure != null)
                    {
                        if (furntiure.PlaceableBase == type)
                        {
                            // Several matching slots on the same neighbour set the same bit, so a
                            // direction counts at most once.
                            state |= (sbyte)putaxis;
                        }
                    }
                }
            }
            // Neighbour offsets come from GridTools for East, North, West and South; only the four
            // side directions are tested, not the diagonals.
            int3 Center = new int3(pos.x, pos.y, pos.z);
            int3 Check_Offect = Center + GridTools.WorldEightDirToGridOffect(WorldEightDirAxis.East).ToInt3();
            Check(Check_Offect, WorldEightDirAxis.East);

            Check_Offect = Center + GridTools.WorldEightDirToGridOffect(WorldEightDirAxis.North).ToInt3();
            Check(Check_Offect, WorldEightDirAxis.North);

            Check_Offect = Center + GridTools.WorldEightDirToGridOffect(WorldEightDirAxis.West).ToInt3();
            Check(Check_Offect, WorldEightDirAxis.West);

            Check_Offect = Center + GridTools.WorldEightDirToGridOffect(WorldEightDirAxis.South).ToInt3();
            Check(Check_Offect, WorldEightDirAxis.South);

            return state;
        }
        /// <summary>
        /// Collects the furniture ids stored on one block, ground plus four wallpapers plus four
        /// windows, skipping id 0. AddFurniture removes duplicates, so one instance that fills
        /// several slots is added once.
        /// </summary>
        public void AddAllFurniture(Vector3Int Pos, ICollection<FurnitureInstance> Furnitures)
        {
            Block block = GetBlock(Pos.x, Pos.y, Pos.z);
            if (block.MainFurniture != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.MainFurniture));
            }
            if (block.WallPaper[0] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[0]));
            }
            if (block.WallPaper[1] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[1]));
            }
            if (block.WallPaper[2] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[2]));
            }
            if (block.WallPaper[3] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[3]));
            }
            if (block.Window[0] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[0]));
            }
            if (block.Window[1] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[1]));
            }
            if (block.Window[2] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[2]));
            }
            if (block.Window[3] != 0)
            {
                AddFurniture(Furnitures, mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[3]));
            }
        }
        /// <summary>
        /// Same slot walk as the collection overload, but each non-zero id goes straight to the
        /// callback, with no duplicate or null filtering.
        /// </summary>
        public void AddAllFurniture(Vector3Int Pos, Action<FurnitureInstance> addFurnitures)
        {
            Block block = GetBlock(Pos.x, Pos.y, Pos.z);

            if (block.MainFurniture != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.MainFurniture));
            }
            if (block.WallPaper[0] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[0]));
            }
            if (block.WallPaper[1] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[1]));
            }
            if (block.WallPaper[2] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[2]));
            }
            if (block.WallPaper[3] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.WallPaper[3]));
            }
            if (block.Window[0] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[0]));
            }
            if (block.Window[1] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[1]));
            }
            if (block.Window[2] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[2]));
            }
            if (block.Window[3] != 0)
            {
                addFurnitures(mapFurnitureSubModule.GetFurnitureByInstanceId(block.Window[3]));
            }
        }
        /// <summary>
        /// Ids that resolve to no instance are dropped, and Contains keeps the collection free of
        /// repeats.
        /// </summary>
        private void AddFurniture(ICollection<FurnitureInstance> FurnituresList, FurnitureInstance Furnitures)
        {
            if (Furnitures == null)
            {
                return;
            }
            if (!FurnituresList.Contains(Furnitures))
            {
                FurnituresList.Add(Furnitures);
            }
        }
        #endregion

        #region 寻路网格管理
        /// <summary>
        /// 计算指点位置的方块的最近8个方块上的地板ID类型，按照八方位顺时针排列
        /// </summary>
        public int GetNeighbourhoodGround(int x, int y, int z, int currentGroundId)
        {
            int state = 0;
            for (int i = 0; i < 8; i++)
            {
                // The Vector2Int offset's y is applied to the map z axis; y stays fixed, so only
                // the same floor is compared.
                Vector2Int dir = GridTools.EightDirGridOffset[i];
                int x2 = x + dir.x;
                int z2 = z + dir.y;
                //中心点的同质地板也算是边界
                if (CheckPointInMap(x2, y, z2) && GetGroundID(x2, y, z2) == currentGroundId)
                {
                    // Bit i follows the order of EightDirGridOffset. For example, if only
                    // neighbours 0 and 2 share the ground id, the result is 1 | 4 = 5. Neighbours
                    // outside the map never set a bit.
                    state |= 1 << i;
                }
            }
            return state;
        }
        #endregion

        #endregion
        #region 查询点位是否在地图上
        /// <summary>
        /// True only for 0 &lt;= coordinate &lt;= size - 1 on every axis; for a 64-wide map, x must
        /// be 0..63. It reads the current MapData sizes, so it needs a loaded or loading map.
        /// </summary>
        public bool CheckPointInMap(Vector3Int point)
        {
            var (x, y, z) = (point.x, point.y, point.z);
            return x >= 0 && y >= 0 && z >= 0 && x <= data.mapSizeX - 1 && y <= data.mapSizeY - 1 && z <= data.mapSizeZ - 1;
        }
        public bool CheckPointInMap(int3 point)
        {
            return point.x >= 0 && point.y >= 0 && point.z >= 0 && point.x <= data.mapSizeX - 1 && point.y <= data.mapSizeY - 1 && point.z <= data.mapSizeZ - 1;
        }
        public bool CheckPointInMap(int x, int y, int z)
        {
            return x >= 0 && y >= 0 && z >= 0 && x <= data.mapSizeX - 1 && y <= data.mapSizeY - 1 && z <= data.mapSizeZ - 1;
        }
        #endregion

        #region 地图操作主要功能实现
        /// <summary>
        /// 如果地图加载完了，立即执行，否则会在加载完成后执行。无论执行与否，执行之后都会被移除
        /// </summary>
        /// <param name="action"></param>
        public void ActOrWaitAfterLoadMap(Action action)
        {
            // Runs now when the map is loaded, otherwise once after the next OnLoadMapCompelete.
            if (MapIsLoaded)
            {
                action?.Invoke();
            }
            else
            {
                // The handler is declared first so the lambda can refer to itself and unsubscribe
                // before running the action, which makes it fire only once even across later
                // reloads.
                Action handler = null;
                handler = () =>
                {
                    OnLoadMapCompelete -= handler;
                    action?.Invoke();
                };
                OnLoadMapCompelete += handler;
            }
        }
        #endregion

        /// <summary>
        /// Per-frame flush of the navigation rebuilds queued by AddBuildingPoints; it does nothing
        /// while the dirty flag is clean.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (BuildingRefreshFlag)
            {
                //处理需要更新寻路的楼层，该楼层和上下一层的寻路网格将会更新
                foreach (var floor in needUpdtaefloor)
                {
                    // Each floor index is rebuilt once per flush however many points queued it;
                    // indexes such as -1 from ground-level work are passed through unchanged.
                    this.navMeshSubModule.UpdateNavMesh(floor, false, true);
                }
                // The set is emptied and the flag washed only after all rebuilds, so floors queued
                // before this frame's flush are handled exactly once.
                needUpdtaefloor.Clear();
                BuildingRefreshFlag.Wash();
            }
        }
        #region 组合功能实现
        /// <summary>
        /// 添加建筑平面
        /// </summary>
        /// <param name="building">添加到的建筑对象</param>
        /// <param name="points">建筑点位</param>
        /// <param name="style">建筑风格</param>
        /// <param name="cleanlinessModify">是否修改卫生</param>
        /// <param name="curFloor">当前楼层，用于更新寻路图</param>
        public void AddBuildingPoints(Building building, ICollection<Vector3Int> points, BuildingStyleV2 style, bool cleanlinessModify = true, int curFloor = -1)
        {
            // Navigation updates here are deferred to OnUpdate rather than done at once, so many
            // calls in one frame share one rebuild per floor.
            building.AddAreaPoints(points, style, cleanlinessModify);
            if (points.Count > 0)
            {
                building.RefreshDisplay();

                // With no explicit floor, every point queues its own layer plus the layers above
                // and below. For points at y = 2 and y = 3 the queued set becomes {1, 2, 3, 4}.
                if (curFloor == -1)
                {
                    foreach (var p in points)
                    {
                        needUpdtaefloor.Add(p.y);
                        needUpdtaefloor.Add(p.y + 1);
                        needUpdtaefloor.Add(p.y - 1);
                    }
                }
                else
                {
                    needUpdtaefloor.Add(curFloor);
                    needUpdtaefloor.Add(curFloor + 1);
                    needUpdtaefloor.Add(curFloor - 1);
                }
                // Set only when points is non-empty; an empty call queues nothing and leaves the
                // building display as it was.
                BuildingRefreshFlag.SetDirty();
            }
        }
        /// <summary>
        /// 移除建筑平面
        /// </summary>
        /// <param name="building">移除的建筑物</param>
        /// <param name="curFloor">当前数建筑层数，用于刷新寻路图</param>
        /// <param name="points">你希望删除的位置</param>
        /// <param name="forceRemove">是否强制删除，为true会忽略连接性测试，默认为false</param>
        /// <returns></returns>
        public int RemoveBuildingPoints(Building building, int curFloor, IList<Vector3Int> points, List<Vector3Int> removedPoints, bool forceRemove = false, bool sellFurniture = true)
        {
            // Registers the building with the build-mode panel. A failure there is logged and
            // removal still goes ahead.
            try
            {
                UI_BuildMode_BuildingModePanel.instance.RegisterChangedBuilding(building);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // removedPoints receives the cells that were actually removed, which can be fewer than
            // requested unless forceRemove skips the connectivity test.
            building.RemoveAreaPoints(points, removedPoints, forceRemove, sellFurniture);
            // The count is removedPoints.Count, so callers should pass an empty list or the
            // returned count will include earlier entries.
            int removedCount = removedPoints.Count;
            if (removedCount > 0)
            {
                building.RefreshDisplay();
                // Unlike adding, removal rebuilds the navigation mesh at once for curFloor and the
                // floors above and below it.
                navMeshSubModule.UpdateNavMesh(curFloor, false, true);
                navMeshSubModule.UpdateNavMesh(curFloor + 1, false, true);
                navMeshSubModule.UpdateNavMesh(curFloor - 1, false, true);
            }
            return removedCount;
        }
        /// <summary>
        /// 添加房间平面
        /// </summary>
        /// <param name="room">目标房间</param>
        /// <param name="points">你希望添加的位置</param>
        /// <returns>添加成功的点数</returns>
        public int AddRoomPoints(Room room, List<Vector3Int> points)
        {
            // Two pooled hash sets gather the floors and buildings the request touches; the using
            // scopes return them to the pool on every exit path, including the early return.
            int addCount = room.AddAreaPoints(points);
            using (CollectionPool.HashSetScope<int> tempPool = CollectionPool.GetHashSetScope<int>(out var floors))
            using (CollectionPool.HashSetScope<Building> tempPoolBuilding = CollectionPool.GetHashSetScope<Building>(out var needUpdateBuilding))
            {
                // Floors and buildings are collected from all requested points, not only the ones
                // added, so the rebuilds below run even when addCount is 0.
                foreach (var p in points)
                {
                    floors.Add(p.y);
                    var building = this.GetBuilding(p);
                    if (building != null)
                        needUpdateBuilding.Add(building);
                }

                // Display, parent pad and collider updates run only when at least one point was
                // really added.
                if (addCount > 0)
                {
                    room.RefreshRoomDisplay();
                    if (room.ParientBuilding != null)
                    {
                        room.ParientBuilding.RefreshPadInsideArea();
                        room.ParientBuilding.RefrenshPadWallDisplay();
                    }

                    this.MapCollider.UpdateRoom(room);
                }
                foreach (var floor in floors)
                {
                    this.NavMeshSubModule.UpdateNavMesh(floor, false, true);
                }
                // Any building under the requested points redraws its selection frame, since the
                // room edit may have changed its outline.
                foreach (var b in needUpdateBuilding)
                {
                    b.RefreshSelectionFrame();
                }
                return addCount;
            }
        }

        /// <summary>
        /// 移除房间平面
        /// </summary>
        /// <param name="room">目标房间</param>
        /// <param name="points">你希望删除的位置</param>
        /// <returns></returns>
        public int RemoveRoomPoints(Room room, List<Vector3Int> points)
        {
            // The room's display, its parent building's pad and the map collider are refreshed
            // only when something was removed.
            int removedCount = room.RemoveAreaPoints(points);
            if (removedCount > 0)
            {
                room.RefreshRoomDisplay();
                // Only the floor of the first point is rebuilt, so every point in the list must
                // share one floor.
                navMeshSubModule.UpdateNavMesh(points[0].y, false, true);
                if (room.ParientBuilding != null)
                {
                    room.ParientBuilding.RefreshPadInsideArea();
                    room.ParientBuilding.RefrenshPadWallDisplay();
                }

                this.MapCollider.UpdateRoom(room);
            }
            return removedCount;
        }
        /// <summary>
        /// Removes a placed facility with its room. First it clears selections, then settles the
        /// owning organization and the refund, then deletes the facility and the room, then
        /// rebuilds navigation.
        /// </summary>
        public void DeleteMapFacility(MapFacility mapFacility)
        {
            mapSelecterSubModule.UnselectObject(mapFacility);
            var org = mapFacility.Owner;
            // Refund is the default, turned off below for an occupied wonder or a broken
            // organization.
            bool giveRefund = true;
            if (org != null)
            {
                mapSelecterSubModule.UnselectObject(org);
                // Organizations with lockDestroy survive; only the link to this facility is
                // removed.
                if (!org.lockDestroy)
                    OrganizationModule.Instance.RemoveOrganization(org);
                else
                    OrganizationModule.Instance.UnlinkMapFacility(mapFacility, org);
                if (org.isWonder)
                {
                    // A null Room makes the comparison false, so no payout happens. When the room
                    // is occupied, the template's overridePrice is paid out as recycle money with
                    // a money icon, instead of the normal room refund.
                    if (mapFacility.Room?.Occupy.Count > 0)
                    {
                        //有人在工作？
                        var addedMoney = mapFacility.Facility.Templete.overridePrice;
                        SchoolModule.Instance.AddMoney(addedMoney, MoneyUseType.Recycle);
                        SceneIconElementGroup.CreateIconCount("money", addedMoney, org, "event:/Receiving/MoneyStudents", ColorPlatteUtil.GetColorByMoneyCount);
                        giveRefund = false;
                    }
                }
                if (org.isBroken)
                {
                    giveRefund = false;
                }
            }
            // The floor is read before the room is removed, because it is needed for the
            // navigation rebuild afterwards.
            int floor = mapFacility.Room.floor;
            facilitySubModule.DeleteFacility(mapFacility);
            roomSubModule.RemoveRoom(mapFacility.Room, giveRefund);
            navMeshSubModule.UpdateNavMesh(floor);
        }
        /// <summary>
        /// Returns quietly when the template has no placed facilities.
        /// </summary>
        public void DeleteAllMapFacility(long facilityTemplateId)
        {
            if (!facilitySubModule.TemplateMapFacilities.TryGetValue(facilityTemplateId, out var mapFacilities))
            {
                return;
            }
            // The facilities are copied into a pooled list first, because each DeleteMapFacility
            // removes entries from the same template collection that is being walked.
            using (CollectionPool.GetCollectionScope<List<MapFacility>>(out var tmpMapFacilities))
            {
                tmpMapFacilities.AddRange(mapFacilities);
                foreach (var mapFacility in tmpMapFacilities)
                {
                    DeleteMapFacility(mapFacility);
                }
            }
        }
        /// <summary>
        /// Removes every organization of a template; the list is copied because removal changes the
        /// module's own collection.
        /// </summary>
        public void DeleteAllOrganization(long orgTemplateId)
        {
            if (!OrganizationModule.Instance.TryGetOrgainzations(orgTemplateId, out var orgs))
            {
                return;
            }
            using (CollectionPool.GetCollectionScope<List<OrganizationBase>>(out var tmpOrgs))
            {
                tmpOrgs.AddRange(orgs);
                foreach (var org in tmpOrgs)
                {
                    // Only entries of the concrete Organization type are removed; other
                    // OrganizationBase kinds are skipped.
                    if (org is Organization insOrg)
                    {
                        OrganizationModule.Instance.RemoveOrganization(insOrg);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every furniture instance of one template in two passes, collect then delete, so
        /// GuidLink is not changed while it is being enumerated.
        /// </summary>
        public void DeleteAllFurniture(long furnitureTemplateId)
        {
            using (CollectionPool.GetHashSetScope<int>(out var floors))
            using (CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var removeFurnitures))
            {
                foreach (var (_, ins) in mapFurnitureSubModule.GuidLink)
                {
                    if (ins.TempleteId == furnitureTemplateId)
                    {
                        removeFurnitures.Add(ins);
                    }
                }
                foreach (var ins in removeFurnitures)
                {
                    floors.Add(ins.pos.y);
                    // The floor goes into the set before deletion, so each floor's navigation mesh
                    // is rebuilt once after all deletions, not once per piece.
                    mapFurnitureSubModule.DeleteFurniture(ins, false);
                }

                foreach (var floor in floors)
                {
                    navMeshSubModule.UpdateNavMesh(floor, false, true);
                }
            }
        }

        /// <summary>
        /// Deletes a room together with any facility built in it, clearing the selection of room,
        /// facility and owner first, and removes the room with a refund.
        /// </summary>
        public void DeleteRoom(Room room)
        {
            mapSelecterSubModule.UnselectObject(room);
            if (facilitySubModule.TryGetMapFacilityByRoom(room, out var facility))
            {
                mapSelecterSubModule.UnselectObject(facility);
                var org = facility.Owner;
                if (org != null)
                {
                    mapSelecterSubModule.UnselectObject(org);
                }
                facilitySubModule.DeleteFacility(facility);
            }
            // The floor is read before RemoveRoom so the navigation rebuild targets the right
            // layer.
            int floor = room.floor;
            roomSubModule.RemoveRoom(room, true);
            navMeshSubModule.UpdateNavMesh(floor);
        }
        /// <summary>
        /// For rooms expected to have no facility. Finding one is logged as an error, yet the
        /// facility is still deleted. The room is removed without a refund.
        /// </summary>
        public void DeleteEmptyRoom(Room room)
        {
            mapSelecterSubModule.UnselectObject(room);
            if (facilitySubModule.TryGetMapFacilityByRoom(room, out var facility))
            {
                LogNs.Log.MapLogger.LogError("移除了一个空的房间，但是这个房间有关联的设施");
                mapSelecterSubModule.UnselectObject(facility);
                mapSelecterSubModule.UnselectObject(facility.Owner);
                facilitySubModule.DeleteFacility(facility);
            }
            int floor = room.floor;
            roomSubModule.RemoveRoom(room, false);
            navMeshSubModule.UpdateNavMesh(floor);
        }
        /// <summary>
        /// Creates an empty room set up from a facility template and registers it with the map
        /// collider; no cells are assigned yet, so callers add them with AddRoomPoints.
        /// </summary>
        public Room CreateNewRoomFromFacility(Facility facility)
        {
            var room = roomSubModule.CreateNewRoom();
            // A facility with a negative wallID gives a room whose SetArea calls leave walls
            // untouched.
            room.RoomWallID = facility.wallID;
            room.inSideGroundID = facility.groundID;
            room.roomtype = facility.roomType;
            this.MapCollider.AddRoom(room);
            return room;
        }
        #endregion
    }
}
