/*
 * Builds and draws the map's wall layer. It packs built-in and mod wall textures into two global
 * texture arrays, turns rooms and buildings into procedural wall instances, and adds wall boxes to
 * navmesh sources. OnLoad reads the config, applies the display mode and loads mod wall assets
 * before packing textures, because packing reads the mod asset map. OnInitMapSize creates the
 * wall-cut 3D texture, compute kernels and buffer that SetWallCut uses. Both procedural renderers
 * share tempBoundData, which UpdateRoom and UpdateBuilding refill before each UpdateInstance call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix;
using Zennerix.Common;
using Zennerix.Map;
using Zennerix.Procedural;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.AI;

namespace ProjectSchoolNs.WorldNs.WallNs
{
    public class WallSubModule : MapSubModule
    {
        /// <summary>
        /// Cached shader property IDs for the display-mode float and the wall-cut 3D texture, both
        /// set as globals.
        /// </summary>
        private static readonly int wallModeShaderProperty = Shader.PropertyToID("WallMode");
        private static readonly int wallCutLayoutShaderProperty = Shader.PropertyToID("WallCutLayout");
        /// <summary>
        /// Renderer property key. UpdateBuilding sets it to false before drawing building walls.
        /// </summary>
        public const string balconyWallKey = "balcony";

        /// <summary>
        /// Turning third-person mode off resets the global WallScale to 1 on each axis. The wall
        /// drawer is refreshed only when the value actually changes, so setting the same value
        /// again does not redraw.
        /// </summary>
        public bool ThridPersionMode
        {
            get => isThridPersionMode;
            set
            {
                var needRedraw = isThridPersionMode != value;
                isThridPersionMode = value;
                if (!isThridPersionMode)
                {
                    Shader.SetGlobalVector("WallScale", new Vector3(1, 1, 1));
                }

                if (needRedraw)
                {
                    GameControlModule.RefreshWallDrawer();
                }
            }
        }

        private ComputeShader shader;
        private RenderTexture wallCutLayout;

        /// <summary>
        /// One compute buffer element: an id plus a position packed into a Color. That is five
        /// floats in all, which matches the stride InitBuffer gives the ComputeBuffer.
        /// </summary>
        [System.Serializable]
        private struct ColorData
        {
            public float id;
            public Color pos;
        }


        private ColorData[] data;
        private ComputeBuffer buffer;
        /// <summary>
        /// Kernel handles by slot: 0 is "SetNorth", 1 is "SetEast", 2 is "SetSouth" and 3 is
        /// "SetWast".
        /// </summary>
        private int[] Kernel;

        /// <summary>
        /// Map from cell to wall id. Both renderers hold this same instance as their "Bound"
        /// property, and it is cleared and refilled before every room or building update.
        /// </summary>
        private readonly Dictionary<Vector3Int, Zennerix.Procedural.ProceduralUtility.GridData> tempBoundData = new Dictionary<Vector3Int, Zennerix.Procedural.ProceduralUtility.GridData>();
        private Material scourcesMaterialWall;
        private Material scourcesMaterialCross;

        public WallShowType CurrentType { get; private set; } = WallShowType.full;

        public event OnWallDisplayModeChange OnWallDisplayModeChangeDelegate;
        private Zennerix.Procedural.ProceduralRenderer buildingWallRenderer;
        private Zennerix.Procedural.ProceduralRenderer roomWallRenderer;

        public readonly ModAssetMap<int, WallModAsset> WallModAssetMap = new ModAssetMap<int, WallModAsset>();

        // 全局唯一 iD 0~10000 预留给内置墙壁
        public const int BuiltInWallMaxIndex = 10000;

        /// <summary>
        /// IDs below BuiltInWallMaxIndex go straight to the built-in table. Higher IDs are looked
        /// up in the mod asset map; on a miss they fall back to the built-in table, using the id as
        /// TryGetModAsset left it, since it is passed by ref.
        /// </summary>
        public Wall GetWall(int id)
        {
            if (id < BuiltInWallMaxIndex)
            {
                return config.WallDataTable.GetWall(id);
            }
            
            if (WallModAssetMap.TryGetModAsset(ref id, out var modAsset))
            {
                return modAsset.Data!;
            }
            return config.WallDataTable.GetWall(id);
        }

        /// <summary>
        /// Restores mod wall ID assignments from the save, using an empty Wall_PO when the save has
        /// none, then forces third-person mode off.
        /// </summary>
        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            InitWallModAssets(mapPO.Wall ?? new Wall_PO());
            ThridPersionMode = false;
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            // Clearing first keeps the saved mapping list free of entries from an earlier save
            // into the same Map_PO.
            mapPO.Wall ??= new Wall_PO();
            mapPO.Wall.WallIdsMapping.Clear();
            WallModAssetMap.OutputMapping(mapPO.Wall.WallIdsMapping);
        }

        /// <summary>
        /// Setting the current mode again does nothing: no shader update, no tip and no event.
        /// </summary>
        public void SetWallDisplayMode(WallShowType mode)
        {
            if (CurrentType == mode)
                return;
            CurrentType = mode;
            UpdateWallShowType();
            OnWallDisplayModeChangeDelegate?.Invoke(CurrentType);
        }

        public WallSubModuleConfig Config => config;
        private WallSubModuleConfig config;

        /// <summary>
        /// The mod wall assets are loaded before GenWallTexture because that method only packs mod
        /// textures when the mod asset map has entries.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            var config = Owner.GetConfig<WallSubModuleConfig>();
            this.config = config;
            shader = config.Shader;
            scourcesMaterialWall = config.ScourcesMaterialWall;
            scourcesMaterialCross = config.ScourcesMaterialCross;

            CurrentType = WallShowType.full;
            UpdateWallShowType();
            LoadWallModAssets();
            GenWallTexture();

            ThridPersionMode = false;
        }

        /// <summary>
        /// Packs built-in and mod wall textures into two 512x512 Texture2DArrays, one for base maps
        /// and one for specular maps, with one layer per list entry. It then publishes them as the
        /// globals WallTexture and WallTexture_S. Each built-in texture must be 512x512, since it
        /// fills a whole layer.
        /// </summary>
        public void GenWallTexture()
        {
            using var _ = CollectionPool.GetCollectionScope<List<TextureAssets>>(out var textureList);
            using var _1 = CollectionPool.GetCollectionScope<List<TextureAssets>>(out var tempCollection);
            
            textureList.AddRange(config.wallTextureList);
            // Each 512x512 layer holds 128 mod slots of 32x64 (16 across, 8 down), and mod slots
            // are numbered after all built-in layers. For example, with 3 built-in textures the
            // first mod slot is 3 * 128 = 384.
            var offsetIndex = textureList.Count * 128;
            if (Module<MapModule>.Instance?.WallSubModule is {} wallSubModule
                && wallSubModule.WallModAssetMap is {Count: > 0 } wallModAssetMap)
            {
                var tex = TakeNewTexture();
                tempCollection.Add(tex);
                var localIndex = 0;
                var index = 0;
                foreach (var (_, modAsset) in wallModAssetMap)
                {
                    // A new texture joins the list only when its first slot is filled. So a
                    // texture taken right after slot 127 fills, with no assets left, stays out of
                    // the arrays and is only destroyed below.
                    if (localIndex == 0)
                    {
                        textureList.Add(tex);
                    }
                
                    modAsset.SetIndex(offsetIndex + index);
                
                    // Places the asset's 32x64 block by localIndex. The 131st asset (index 130)
                    // with 3 built-in layers gets slot 384 + 130 = 514 and lands in the second
                    // packing texture at localIndex 2, which is x = 64, y = 0. Mod base and
                    // specular maps must each hold exactly 32x64 pixels.
                    tex.baseMAP.SetPixels((localIndex % 16) * 32, (localIndex / 16) * 64, 32, 64, modAsset.TextureAssets.baseMAP.GetPixels());
                    tex.SpecularMap.SetPixels((localIndex % 16) * 32, (localIndex / 16) * 64, 32, 64, modAsset.TextureAssets.SpecularMap.GetPixels());
                    localIndex++;
                    index++;
                    // After 128 slots the current packing texture is full, and a fresh one is
                    // started.
                    if (localIndex >= 128)
                    {
                        tex = TakeNewTexture();
                        tempCollection.Add(tex);
                        localIndex = 0;
                    }
                }
            }
            
            wallTextureArrary = new Texture2DArray(512, 512, textureList.Count, TextureFormat.ARGB32, false);
            wallTextureArrary.filterMode = FilterMode.Point;
            wallTextureArrary_S = new Texture2DArray(512, 512, textureList.Count, TextureFormat.ARGB32, false);
            wallTextureArrary_S.filterMode = FilterMode.Point;
            for (int i = 0; i < textureList.Count; i++)
            {
                wallTextureArrary.SetPixels(textureList[i].baseMAP.GetPixels(), i);
                wallTextureArrary_S.SetPixels(textureList[i].SpecularMap.GetPixels(), i);
            }

            // The temporary packing textures are destroyed here; their pixels have already been
            // copied into the arrays by SetPixels.
            foreach (var tex in tempCollection)
            {
                UnityEngine.Object.DestroyImmediate(tex.baseMAP, true);
                UnityEngine.Object.DestroyImmediate(tex.SpecularMap, true);
                
                tex.baseMAP = null;
                tex.SpecularMap = null;
            }
            
            // Apply uploads the layers to the GPU. After that the arrays are bound as globals and
            // registered with the dynamic asset provider.
            wallTextureArrary.Apply();
            wallTextureArrary_S.Apply();
            
            Shader.SetGlobalTexture("WallTexture", wallTextureArrary);
            Shader.SetGlobalTexture("WallTexture_S", wallTextureArrary_S);
            
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(wallTextureArrary);
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(wallTextureArrary_S);
        }

        /// <summary>
        /// Creates point-filtered, repeat-wrapped 512x512 RGBA32 base and specular textures, used
        /// as packing targets for mod slots.
        /// </summary>
        private TextureAssets TakeNewTexture()
        {
            var texture = new TextureAssets
            {
                baseMAP = new Texture2D(512, 512, TextureFormat.RGBA32, false),
                SpecularMap = new Texture2D(512, 512, TextureFormat.RGBA32, false),
            };
            
            texture.baseMAP.filterMode = FilterMode.Point;
            texture.baseMAP.wrapMode = TextureWrapMode.Repeat;
            texture.SpecularMap.filterMode = FilterMode.Point;
            texture.SpecularMap.wrapMode = TextureWrapMode.Repeat;
            return texture;
        }

        private bool isThridPersionMode;

        public Texture2DArray wallTextureArrary;
        public Texture2DArray wallTextureArrary_S;

        protected override void OnStart()
        {
            // Both renderers are placed at the world origin under the map root and are given the
            // same tempBoundData instance as "Bound".
            buildingWallRenderer = Zennerix.ObjectTable.GetGameObjectDataInstanceComponment<ProceduralRenderer>("BuildingWallRenderer", Module<MapModule>.Instance.MapRootTrans);
            buildingWallRenderer.transform.position = default;
            buildingWallRenderer.porperty.SetPorperty("Bound", tempBoundData);
            roomWallRenderer = Zennerix.ObjectTable.GetGameObjectDataInstanceComponment<ProceduralRenderer>("RoomWallRenderer", Module<MapModule>.Instance.MapRootTrans);
            roomWallRenderer.transform.position = default;
            roomWallRenderer.porperty.SetPorperty("Bound", tempBoundData);

            // Subscribed here and removed in OnStop, so the input toggle only cycles wall modes
            // while the sub-module is running.
            Module<InputModule>.Instance.OnChangeWall += ChangeWallDisplay;
        }

        protected override void OnStop()
        {
            Module<InputModule>.Instance.OnChangeWall -= ChangeWallDisplay;
            
            base.OnStop();
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            // Frees the GPU resources made by Initialization. Setting buffer to null makes
            // SetWallCut return early afterwards.
            if (wallCutLayout)
            {
                UnityEngine.Object.DestroyImmediate(wallCutLayout, true);
            }

            buffer?.Release();
            buffer = null;
        }

        private void UpdateWallShowType()
        {
            // The shader receives the mode as its integer enum value. The tip text follows the
            // mode, and a mode outside the three cases passes null to ShowTips.
            Shader.SetGlobalFloat(wallModeShaderProperty, (int)CurrentType);
            
            var tips = Module<MapModule>.Instance.WallSubModule.CurrentType switch
            {
                WallShowType.halfHide => Framework.I18nMgr.GetText("半墙模式"),
                WallShowType.hide => Framework.I18nMgr.GetText("隐藏墙面模式"),
                WallShowType.full => Framework.I18nMgr.GetText("显示墙面模式"),
                _ => null,
            };
            Singleton<UIManager>.Instance.ShowTips(tips);
        }

        /// <summary>
        /// This order is required: the kernels bind wallCutLayout as their output, so the 3D
        /// texture must exist before InitKernelAndTexture runs.
        /// </summary>
        public void Initialization(Vector3Int mapSize)
        {
            InitBuffer();
            InitWallCutLayout(mapSize);
            InitKernelAndTexture();
        }

        private void InitBuffer()
        {
            // Any earlier buffer is released first, so a repeated map-size initialisation does not
            // leave the old buffer allocated.
            buffer?.Release();
            buffer = null;

            data = new ColorData[1];
            buffer = new ComputeBuffer(data.Length, sizeof(float) * 5);
        }

        private void InitKernelAndTexture()
        {
            Kernel = new int[4];

            Kernel[0] = shader.FindKernel("SetNorth");
            Kernel[1] = shader.FindKernel("SetEast");
            Kernel[2] = shader.FindKernel("SetSouth");
            Kernel[3] = shader.FindKernel("SetWast");

            shader.SetTexture(Kernel[0], "outputTexture", wallCutLayout);
            shader.SetTexture(Kernel[1], "outputTexture", wallCutLayout);
            shader.SetTexture(Kernel[2], "outputTexture", wallCutLayout);
            shader.SetTexture(Kernel[3], "outputTexture", wallCutLayout);
        }

        /// <summary>
        /// Recreates the wall-cut 3D render texture at map size: x by y, with z slices. It uses
        /// integer ARGB with random write so the compute kernels can write into it, and point
        /// filtering so each cell is read without blending.
        /// </summary>
        private void InitWallCutLayout(Vector3Int mapSize)
        {
            if (wallCutLayout)
            {
                UnityEngine.Object.DestroyImmediate(wallCutLayout, true);
            }
            wallCutLayout = new RenderTexture(mapSize.x, mapSize.y, 0, RenderTextureFormat.ARGBInt)
            {
                enableRandomWrite = true, dimension = UnityEngine.Rendering.TextureDimension.Tex3D, volumeDepth = mapSize.z
            };

            wallCutLayout.filterMode = FilterMode.Point;
            wallCutLayout.wrapMode = TextureWrapMode.Clamp;
            
            wallCutLayout.Create();
            Shader.SetGlobalTexture(wallCutLayoutShaderProperty, wallCutLayout);
        }

        /// <summary>
        /// Writes the id for one wall face and for its back face into the wall-cut texture. Does
        /// nothing until Initialization has created the buffer.
        /// </summary>
        public void SetWallCut(GridTransform inputData, int ID)
        {
            if (buffer == null)
            {
                return;
            }
            
            data[0].id = ID;
            data[0].pos = new Color(inputData.position.x, inputData.position.y, inputData.position.z, 1);
            buffer.SetData(data);

            // The kernel for the face's direction runs as a single group over the one-element
            // buffer.
            shader.SetBuffer(Kernel[inputData.rotation.FourDirToIndex3()], "dataBuffer", buffer);
            shader.Dispatch(Kernel[inputData.rotation.FourDirToIndex3()], 1, 1, 1);

            // Update back wall
            var backPos = inputData.position - inputData.rotation.DirVector();
            // The back face is the cell one step against the direction, written with the opposite
            // direction's kernel. For example, a face at (5,0,3) whose direction vector is (0,0,1)
            // also writes cell (5,0,2).
            data[0].id = ID;
            data[0].pos = new Color(backPos.x, backPos.y, backPos.z, 1);
            buffer.SetData(data);

            shader.SetBuffer(Kernel[inputData.rotation.GetOppositeDirAxis().FourDirToIndex3()], "dataBuffer", buffer);
            shader.Dispatch(Kernel[inputData.rotation.GetOppositeDirAxis().FourDirToIndex3()], 1, 1, 1);
        }

        protected override void OnInitMapSize(Vector3Int mapSize)
        {
            base.OnInitMapSize(mapSize);
            
            Initialization(mapSize);
        }

        /// <summary>
        /// Cycles full to halfHide, halfHide to hide, and hide to full. Any other current value
        /// leaves the mode unchanged.
        /// </summary>
        public void ChangeWallDisplay()
        {
            switch (CurrentType)
            {
                case WallShowType.halfHide:
                    SetWallDisplayMode(WallShowType.hide);
                    break;
                case WallShowType.hide:
                    SetWallDisplayMode(WallShowType.full);
                    break;
                case WallShowType.full:
                    SetWallDisplayMode(WallShowType.halfHide);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds one room's wall instances; a null room or a negative RoomWallID is skipped.
        /// Otherwise the old instances are removed, the shared bound map gets a wall id per
        /// occupied cell, and the room renderer's output is stored on the room. MaterialIndex
        /// defaults to 11.
        /// </summary>
        public void UpdateRoom(Room room, int MaterialIndex = 11)
        {
            if (room == null)
            {
                return;
            }

            if (room.RoomWallID < 0)
            {
                return;
            }

            ClearRoom(room);

            tempBoundData.Clear();

            var building = room.ParientBuilding;
            // Building pads take each cell's inside wall id from the building style. The
            // building's override replaces it when the override is above 0.
            if (room.isBuildingPad && building != null)
            {
                foreach (var idx in room.Occupy)
                {
                    var insideWallId = building.styleDict[idx].insideWallId;
                    if (building.overwrideWallID > 0)
                    {
                        insideWallId = room.ParientBuilding.overwrideWallID;
                    }

                    tempBoundData.Add(idx, new Zennerix.Procedural.ProceduralUtility.GridData(insideWallId));
                }
            }
            else
            {
                var wallId = room.RoomWallID;
                var facitySettingData = room.facility;
                // When there is an owning organization, the wall id comes from wallIDList by star
                // rank if the list is long enough, otherwise from the facility's wallID. For
                // example, a 3-element list with StarRank 2 uses element 2, while StarRank 3 falls
                // back to wallID. A facility override above 0 wins over both.
                var owner = facitySettingData?.organization;
                if (owner)
                {
                    if (facitySettingData.Facility.wallIDList?.Length > owner.StarRank)
                    {
                        wallId = facitySettingData.Facility.wallIDList[owner.StarRank];
                    }
                    else
                    {
                        wallId = facitySettingData.Facility.wallID;
                    }

                    if (facitySettingData.overwrideWallID > 0)
                        wallId = facitySettingData.overwrideWallID;
                    
                    // Only the default index 11 switches to 10 for a broken owner; any other index
                    // passed by the caller is kept.
                    if (MaterialIndex == 11 && owner.isBroken) MaterialIndex = 10;
                }

                foreach (var idx in room.Occupy)
                {
                    tempBoundData.Add(idx, new Zennerix.Procedural.ProceduralUtility.GridData(wallId));
                }
            }

            // Bridge cells of the parent building use wall id 200. Dictionary.Add throws on an
            // existing key, so a bridge cell must not also be in Occupy.
            if (room.ParientBuilding != null)
            {
                foreach (var idx in room.ParientBuilding.bridge)
                {
                    tempBoundData.Add(idx, new Zennerix.Procedural.ProceduralUtility.GridData(200));
                }
            }

            // Without a room renderer the room is left with no render data, since ClearRoom
            // already ran above.
            if (!roomWallRenderer)
            {
                return;
            }

            roomWallRenderer.porperty ??= new DynamicPorperty();
            
            // Ordinary rooms pass their floor count, or 0 when wallbound or its floor list is
            // null. Building pads always pass 1.
            if (!room.isBuildingPad)
            {
                roomWallRenderer.porperty.SetPorperty("FloorCount", room.wallbound?.floor?.Count ?? 0);
            }
            else
            {
                roomWallRenderer.porperty.SetPorperty("FloorCount", 1);
            }
            
            roomWallRenderer.porperty.SetPorperty("MaterialIndex", MaterialIndex);
            roomWallRenderer.UpdateInstance();
            // Instances and bounds are copied onto the room before the renderer's instance list is
            // cleared, so the next update starts from an empty instance list.
            room.wallRenderData = roomWallRenderer.instanceData.InstanceObjects.ToArray();
            room.wallBounds = roomWallRenderer.instanceData.bounds.ToArray();
            roomWallRenderer.instanceData.InstanceObjects.Clear();
        }

        /// <summary>
        /// Removes each stored instance from its renderer, skipping null entries, then drops the
        /// room's render data and bounds. A null room is ignored.
        /// </summary>
        public void ClearRoom(Room room)
        {
            if (room == null)
                return;

            if (room.wallRenderData != null)
            {
                foreach (var r in room.wallRenderData)
                {
                    r?.RemoveFromRenderer();
                }
            }
            
            room.wallRenderData = null;
            room.wallBounds = null;
        }

        /// <summary>
        /// Follows the same flow as UpdateRoom, but for a whole building. Each occupied cell gets
        /// its style ID and bridge cells get 20, balcony drawing is turned off, and MaterialIndex
        /// defaults to 0. The building must not be null, and bridge cells must not overlap occupied
        /// cells.
        /// </summary>
        public void UpdateBuilding(Building building, int MaterialIndex = 0)
        {
            ClearBuilding(building);
            tempBoundData.Clear();

            foreach (var idx in building.Occupy)
            {
                var id = building.styleDict[idx].ID;
                tempBoundData.Add(idx, new Zennerix.Procedural.ProceduralUtility.GridData(id));
            }

            foreach (var idx in building.bridge)
            {
                
                tempBoundData.Add(idx, new Zennerix.Procedural.ProceduralUtility.GridData(20));
            }
            buildingWallRenderer.porperty.SetPorperty(balconyWallKey, false);
            buildingWallRenderer.porperty.SetPorperty("MaterialIndex", MaterialIndex);
            buildingWallRenderer.UpdateInstance();
            building.wallRenderData = buildingWallRenderer.instanceData.InstanceObjects.ToArray();
            building.wallBounds = buildingWallRenderer.instanceData.bounds.ToArray();
            buildingWallRenderer.instanceData.InstanceObjects.Clear();
        }

        /// <summary>
        /// Removes regular and balcony wall instances from their renderers and clears the
        /// building's references. Unlike ClearRoom, it expects a non-null building and non-null
        /// entries.
        /// </summary>
        public void ClearBuilding(Building building)
        {
            if (building.wallRenderData != null)
            {
                foreach (var instanceObject in building.wallRenderData)
                {
                    instanceObject.RemoveFromRenderer();
                }
                building.wallRenderData = null;
            }
            if (building.balconyWallRenderData != null)
            {
                foreach (var instanceObject in building.balconyWallRenderData)
                {
                    instanceObject.RemoveFromRenderer();
                }
                building.balconyWallRenderData = null;
            }
            building.wallBounds = null;
        }

        /// <summary>
        /// Redraws every building first, then every room, each with its default material index.
        /// </summary>
        public void UpdateAll()
        {
            foreach (var building in Module<MapModule>.Instance.BuildingSubModule.buildingDic.Values)
            {
                UpdateBuilding(building);
            }

            foreach (var room in Module<MapModule>.Instance.RoomSubModule.roomDict.Values)
            {
                UpdateRoom(room);
            }
        }

        public void ClearAll()
        {
            foreach (var building in Module<MapModule>.Instance.BuildingSubModule.buildingDic.Values)
            {
                ClearBuilding(building);
            }

            foreach (var room in Module<MapModule>.Instance.RoomSubModule.roomDict.Values)
            {
                ClearRoom(room);
            }
        }

        /// <summary>
        /// Adds a box source (area 1, rotated 45 degrees about Y) for each stored wall bound on the
        /// requested floor. The first tuple element is the box position and the second is its size.
        /// The floor is FloorToInt((y + 1.5) / 3.535534) of the position's y: y = 2 gives 0.99,
        /// floor 0, and y = 5 gives 1.84, floor 1.
        /// </summary>
        public void UpdateNavMesh(List<NavMeshBuildSource> list, int floor)
        {
            float floorHeight = 3.535534f;
            foreach (var building in Module<MapModule>.Instance.BuildingSubModule.buildingDic.Values)
            {
                var wallBound = building.wallBounds;
                if (wallBound != null)
                {
                    foreach (var (boundsSize, center) in wallBound)
                    {
                        if (Mathf.FloorToInt((boundsSize.y + 1.5f) / floorHeight) == floor)
                        {
                            list.Add(new()
                            {
                                area = 1,
                                transform = Matrix4x4.TRS(boundsSize, Quaternion.Euler(0, 45, 0), Vector3.one), shape = NavMeshBuildSourceShape.Box, size = center
                            });
                        }
                    }
                }
            }

            foreach (var room in Module<MapModule>.Instance.RoomSubModule.roomDict.Values)
            {
                var wallBounds = room.wallBounds;
                if (wallBounds != null)
                {
                    foreach (var (boundsSize, center) in wallBounds)
                    {
                        var floorFactor = Mathf.FloorToInt((boundsSize.y + 1.5f) / floorHeight);
                        // For rooms, any size component under 0.15 is replaced by 0.09. For
                        // example, (1, 3, 0.05) becomes (1, 3, 0.09).
                        var newCenter = center.ConvertEachComponent(f => f < 0.15f ? 0.09f : f);
                        if (floorFactor == floor)
                        {
                            list.Add(new()
                            {
                                area = 1,
                                transform = Matrix4x4.TRS(boundsSize, Quaternion.Euler(0, 45, 0), Vector3.one), shape = NavMeshBuildSourceShape.Box, size = newCenter
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every mod wall asset from the mod manager's map data context into
        /// WallModAssetMap.
        /// </summary>
        private void LoadWallModAssets()
        {
            var modAssetDict = Singleton<ModManager>.Instance.GameContext.MapDataContext.WallModAssets.AssetDict;
            WallModAssetMap.AddRange(modAssetDict.Values);
        }
        
        /// <summary>
        /// Saved mappings keep their IDs and push the next free ID past the highest one; new assets
        /// then get consecutive IDs from there. For example, saved IDs 10000 and 10003 leave
        /// currentIndex at 10004, so two new assets get 10004 and 10005. With nothing saved, new
        /// IDs start at 10000.
        /// </summary>
        private void InitWallModAssets(Wall_PO po)
        {
            var currentIndex = BuiltInWallMaxIndex;
            WallModAssetMap.SetMapping(po.WallIdsMapping, (mapping, modAsset) =>
            {
                modAsset.Data.ID = mapping.Mapping;
                currentIndex = Mathf.Max(currentIndex, mapping.Mapping + 1);
            });

            WallModAssetMap.SetNewMapping(modAsset => { modAsset.Data.ID = currentIndex; return currentIndex++;});
        }
    }
}
