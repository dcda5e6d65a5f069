/*
 * Builds the global ground texture arrays that shaders sample, resolves ground IDs to Ground
 * configs, and turns each map block's ground ID into a color for the floor view. Built-in IDs sit
 * below BuiltInGroundMaxIndex and are looked up in the config table. Mod grounds get IDs from
 * GroundModAssetMap, whose mapping is saved with the map and restored on load, so stored IDs stay
 * bound to the same mod assets. SetGround calls only queue changed blocks, and OnUpdate repaints
 * the queue once, raises OnGroundModify with it and clears it. A season change or a finished map
 * load repaints every block instead.
 */
using System.Collections.Generic;
using System;
using Zennerix;
using Zennerix.Map.Object;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.WorldNs.GroundNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using Debug = UnityEngine.Debug;
using FrameworkNs;
using Zennerix.Map;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 负责显示地面材质
    /// </summary>
    public class MapGroundDisplaySubModule : MapSubModule, IUpdatable
    {
        public GroundDataTable groundList;
        /// <summary>
        /// Static so GenGroundTexture can rebuild it without an instance. When built there, layers
        /// 0 and 1 hold the facility and nature pages and later layers hold packed mod tiles. The
        /// _S array holds the specular pages at the same layers.
        /// </summary>
        public static Texture2DArray groundTextureArrary;
        public static Texture2DArray groundTextureArrary_S;
        
        /// <summary>
        /// 内置地面的最大索引值（exclusive）
        /// 用于更方便的区分内置和模组的地面
        /// </summary>
        public const int BuiltInGroundMaxIndex = 10000;
        
        /// <summary>
        /// 主要用来进行每个地面只修改一次
        /// </summary>
        private HashSet<Zennerix.Map.Block> updateGroundList = new HashSet<Zennerix.Map.Block>();
        
        /// <summary>
        /// Raised with the set of blocks repainted in one update, or with null after
        /// RefreshAllGround. The set is cleared right after the handlers return, so a handler that
        /// needs it later must copy it.
        /// </summary>
        public event Action<HashSet<Zennerix.Map.Block>> OnGroundModify;
        
        /// <summary>
        /// Holds the mod ground assets. Each asset gets a ground ID of BuiltInGroundMaxIndex or
        /// above and the index of its first tile in the texture arrays.
        /// </summary>
        public readonly ModAssetMap<int, GroundModAsset> GroundModAssetMap = new();

        protected override void OnLoad()
        {
            base.OnLoad();
            groundList = GetConfig<GroundDataTable>();

            // Removing the handler before adding it keeps a single subscription if OnLoad runs
            // more than once.
            Module<MapModule>.Instance.SeasonModule.OnSeasonChanged -= OnSeasonChanged;
            Module<MapModule>.Instance.SeasonModule.OnSeasonChanged += OnSeasonChanged;
            // Mod assets are added before the textures are generated, because GenGroundTexture
            // packs the tiles it finds in GroundModAssetMap.
            LoadGroundModAssets();
            GenGroundTexture();
        }

        void OnSeasonChanged(Season season)
        {
            RefreshAllGround();
        }

        /// <summary>
        /// Static so it can run during initialization with no MapModule; it then uses
        /// GroundDataTable.GlobalTable and packs no mod tiles. Each TextureAssets page is 512x512
        /// pixels, holds 16x16 tiles of 32 pixels and becomes one layer of both arrays.
        /// </summary>
        public static void GenGroundTexture()
        {
            List<TextureAssets> textures = new List<TextureAssets>();

            // 如果Module为null，则是初始化阶段
            if (Module<MapModule>.Instance == null)
            {
                textures.Add(GroundDataTable.GlobalTable.facilityGround);
                textures.Add(GroundDataTable.GlobalTable.TempnetureGround);
            }
            else
            {
                textures.Add(Module<MapModule>.Instance.MapGroundDisplaySubModule.groundList.facilityGround);
                textures.Add(Module<GameModeModule>.Instance.MapConfig.mapStyle.natureGround);
            }

            // Global tile index where mod tiles begin. Each page holds 256 tiles, so with the two
            // built-in pages the first mod tile gets 2 * 256 = 512, the first tile of layer 2.
            int startIndex = textures.Count * 256;
            
            // 从模组读取材质
            if (Module<MapModule>.Instance?.MapGroundDisplaySubModule is { } mapGroundDisplaySubModule &&
                mapGroundDisplaySubModule.GroundModAssetMap is var map && map is { Count: > 0 })
            {
                // localIndex counts tiles on the current page, while totalIndex counts all mod
                // tiles so far and gives each asset its starting index.
                TextureAssets texture = TakeNewTexture();
                int localIndex = 0;
                int totalIndex = 0;

                foreach (var (modLocation, modAsset) in map.ModAssetDict)
                {
                    // An asset of 64x64 pixels uses 2 x 2 = 4 tiles, so if it starts at 512 the
                    // next asset starts at 516.
                    modAsset.SetIndex(startIndex + totalIndex);
                    TextureAssets assets = modAsset.TextureAssets;
                    int localIndex2 = 0;
                    // Integer division drops any part of the source beyond the last whole 32-pixel
                    // tile.
                    int widthCount = assets.baseMAP.width / 32;
                    int heightCount = assets.baseMAP.height / 32;
                    
                    for (int i = 0; i < widthCount; i++)
                    for (int j = 0; j < heightCount; j++)
                    {
                        // Source tiles are read row by row from the bottom-left. With widthCount
                        // 2, localIndex2 3 gives column 1, row 1, which is pixel (32, 32).
                        var srcPos = new Vector2Int(localIndex2 % widthCount, localIndex2 / widthCount) * 32;
                        // Destination slot on the page: localIndex 17 gives x = 17 % 16 * 32 = 32
                        // and y = 17 / 16 * 32 = 32.
                        texture.baseMAP.SetPixels( localIndex % 16 * 32, localIndex / 16 * 32, 32, 32,
                            assets.baseMAP.GetPixels(srcPos.x, srcPos.y, 32, 32));
                        texture.SpecularMap.SetPixels( localIndex % 16 * 32, localIndex / 16 * 32, 32, 32,
                            assets.SpecularMap.GetPixels(srcPos.x, srcPos.y, 32, 32));
                        localIndex++;
                        localIndex2++;
                        totalIndex++;
                        
                        // 当材质满了，创建新材质
                        if (localIndex >= 256)
                        {
                            // After 256 tiles the page is full; it is stored as the next layer and
                            // packing continues on a fresh page.
                            textures.Add(texture);
                            texture = TakeNewTexture();
                            localIndex = 0;
                        }
                        
                    }
                }

                // 如果没用完，手动添加
                if (localIndex != 0)
                {
                    // Stores the last, partly filled page. When the last tile exactly filled a
                    // page, localIndex is already 0 and nothing more is added.
                    textures.Add(texture);
                    texture = TakeNewTexture();
                    localIndex = 0;
                }
            }
            
            // 创建纹理数组
            groundTextureArrary = new Texture2DArray(512, 512, textures.Count, TextureFormat.RGBA32, false);
            // Point filtering keeps neighbouring 32-pixel tiles from being interpolated into each
            // other.
            groundTextureArrary.filterMode = FilterMode.Point;
            groundTextureArrary_S = new Texture2DArray(512, 512, textures.Count, TextureFormat.RGBA32, false);
            groundTextureArrary_S.filterMode = FilterMode.Point;
            
            
            // Layer i of both arrays takes page i, so base and specular tiles share the same
            // indices.
            for (int i = 0; i < textures.Count; i++)
            {
                groundTextureArrary.SetPixels(textures[i].baseMAP.GetPixels(), i);
                groundTextureArrary_S.SetPixels(textures[i].SpecularMap.GetPixels(), i);
            }
            groundTextureArrary.Apply();
            groundTextureArrary_S.Apply();
            
            // Publishes the arrays as global shader textures, so any shader reading GroundTexture
            // or GroundTexture_S sees the new layers.
            Shader.SetGlobalTexture("GroundTexture", groundTextureArrary);
            Shader.SetGlobalTexture("GroundTexture_S", groundTextureArrary_S);

            // Registration happens only when the DynamicAssetManager singleton exists.
            if (Singleton<DynamicAssetManager>.Instance != null)
            {
                Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(groundTextureArrary);
                Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(groundTextureArrary_S);
            }
        }
        
        /// <summary>
        /// Makes an empty page: two 512x512 RGBA32 textures with point filtering and repeat wrap,
        /// sized for 16x16 tiles of 32 pixels.
        /// </summary>
        static TextureAssets TakeNewTexture()
        {
            TextureAssets assets = new TextureAssets()
            {
                baseMAP = new Texture2D(512, 512, TextureFormat.RGBA32, mipChain: false),
                SpecularMap = new Texture2D(512, 512, TextureFormat.RGBA32, mipChain: false),
            };
            assets.baseMAP.filterMode = FilterMode.Point;
            assets.baseMAP.wrapMode = TextureWrapMode.Repeat;
            assets.SpecularMap.filterMode = FilterMode.Point;
            assets.SpecularMap.wrapMode = TextureWrapMode.Repeat;
            return assets;
        }
        
        /// <summary>
        /// Builds only the two built-in layers, from the global table and the given style, with no
        /// mod tiles. The arrays stay local: they are bound to the shader globals but not stored in
        /// the static fields or registered.
        /// </summary>
        public static void GenGroundTextureEditor(MapStyle style)
        {
            List<TextureAssets> textures = new List<TextureAssets> { GroundDataTable.GlobalTable.facilityGround };
            textures.Add(style.natureGround);
            
            // 创建纹理数组
            Texture2DArray  groundTextureArrary = new Texture2DArray(512, 512, textures.Count, TextureFormat.RGBA32, false);
            groundTextureArrary.filterMode = FilterMode.Point;
            Texture2DArray  groundTextureArrary_S = new Texture2DArray(512, 512, textures.Count, TextureFormat.RGBA32, false);
            groundTextureArrary_S.filterMode = FilterMode.Point;
            
            
            for (int i = 0; i < textures.Count; i++)
            {
                groundTextureArrary.SetPixels(textures[i].baseMAP.GetPixels(), i);
                groundTextureArrary_S.SetPixels(textures[i].SpecularMap.GetPixels(), i);
            }
            groundTextureArrary.Apply();
            groundTextureArrary_S.Apply();
            
            
            Shader.SetGlobalTexture("GroundTexture", groundTextureArrary);
            Shader.SetGlobalTexture("GroundTexture_S", groundTextureArrary_S);
        }


        /// <summary>
        /// 查询对应Id的地面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Ground GetGround(int id)
        {
            // Loads the table lazily so lookups also work before OnLoad has set it.
            if (groundList == null)
            {
                groundList = GetConfig<GroundDataTable>();
            }

            // IDs below 10000 are built-in and go straight to the config table; every other ID is
            // treated as a mod ground.
            if (id < BuiltInGroundMaxIndex)
            {
                return groundList.GetGround(id);
            }
            else
            {
                if (GroundModAssetMap.TryGetModAsset(ref id, out var modAsset))
                {
                    return modAsset.Data;
                }
                else
                {
                    // An ID with no mod asset falls back to built-in ground 6 instead of returning
                    // nothing.
                    return groundList.GetGround(6);
                }
            }
        }


        /// <summary>
        /// Repaints every block queued since the last update. The HashSet means a block changed
        /// several times in between is repainted once, with its latest ID.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (updateGroundList.Count <= 0)
            {
                return;
            }

            foreach (Zennerix.Map.Block block in updateGroundList)
            {
                RefreshGround(block);
            }

            // A failing handler is logged rather than rethrown, so the Clear below still runs and
            // the same blocks are not processed again next update.
            try
            {
                OnGroundModify?.Invoke(updateGroundList);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            updateGroundList.Clear();
        }

        /// <summary>
        /// Drops pending blocks and detaches the season handler added in OnLoad.
        /// </summary>
        protected override void OnUnload()
        {
            updateGroundList.Clear();
            
            Module<MapModule>.Instance.SeasonModule.OnSeasonChanged -= OnSeasonChanged;
            
            base.OnUnload();
        }
        
        /// <summary>
        /// 修改某点对应地面对应材质
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="groundId"></param>
        public void SetGround(Vector3Int pos, int groundId)
        {
            // 检查是否在地图内
            Zennerix.Map.Block block = Owner.GetBlock(pos);

            // 如果ID一样，就不需要修改
            if (groundId == block.groundID)
            {
                // An unchanged ID is not queued, so writing the same ground again causes no
                // repaint and no OnGroundModify entry.
                return;
            }

            block.groundID = groundId;
            updateGroundList.Add(block);
        }

        /// <summary>
        /// 修改某点对应地面对应材质
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="groundId"></param>
        public void SetGround(int x, int y, int z, int groundId)
        {
            // 检查是否在地图内
            Zennerix.Map.Block block = Owner.GetBlock(x, y, z);

            // 如果ID一样，就不需要修改
            if (groundId == block.groundID)
            {
                return;
            }

            block.groundID = groundId;
            updateGroundList.Add(block);
        }
        
        /// <summary>
        /// Same as SetGround but fetches the block with GetBlockUnsafe; the load loop calls it with
        /// coordinates bounded by the map size.
        /// </summary>
        public void SetGroundUnsafe(int x, int y, int z, int groundId)
        {
            Zennerix.Map.Block block = Owner.GetBlockUnsafe(x, y, z);

            // 如果ID一样，就不需要修改
            if (groundId == block.groundID)
            {
                return;
            }

            block.groundID = groundId;
            updateGroundList.Add(block);
        }
        

        /// <summary>
        /// 根据Ground配置获取UV位置
        /// </summary>
        /// <param name="ground"></param>
        /// <param name="Pos"></param>
        /// <returns></returns>
        public static Vector2Int GetGroundAgency(Ground ground, Vector3Int Pos)
        {
            // Index into the sprite lists, chosen by the ground's generation rule from the
            // position and SpriteSize.
            int i2 = GroundGenerativeRule.GetSpriteID(ground.rule, Pos, ground.SpriteSize);

            Vector2Int result_sprite = new Vector2Int();

            // Seasonal lists are used only when the ground sets useSeason and its rule is not
            // Tile; Season1 to Season4 follow Spring to Winter. A season outside these four leaves
            // the result at (0, 0).
            if (ground.rule != GroundGenRuleEnum.Tile && ground.useSeason)
            {
                //添加季节分支
                switch (Module<MapModule>.Instance.SeasonModule.CurrentSeason)
                {
                    case Season.Spring:
                        result_sprite = ground.Season1[i2];
                        break;
                    case Season.Summer:
                        result_sprite = ground.Season2[i2];
                        break;
                    case Season.Autumn:
                        result_sprite = ground.Season3[i2];
                        break;
                    case Season.Winter:
                        result_sprite = ground.Season4[i2];
                        break;
                }
            }
            else
            {
                result_sprite = ground.sprite[i2];
            }

            return result_sprite;
        }

        /// <summary>
        /// 根据Ground配置获取UV位置
        /// </summary>
        /// <param name="ground"></param>
        /// <param name="Pos"></param>
        /// <returns></returns>
        public static Color GetGroundColor(Ground ground, Vector3Int Pos)
        {
            Vector2Int result_sprite = GetGroundAgency(ground, Pos);

            // Packs what the floor view receives: sprite x in red, the ground's Blend in green,
            // sprite y in blue, and unscaled time truncated to whole seconds in alpha.
            return new Color(r: result_sprite.x, g: ground.Blend,
                b: result_sprite.y, a: (int)Time.unscaledTime);
        }

        /// <summary>
        /// 刷新所有单位的顶点缓冲
        /// </summary>
        public void RefreshAllGround()
        {
            // Repaints every block; this runs after a season change and after the map finishes
            // loading.
            Vector3Int size = Owner.MapSize;
            
            int x = size.x, y = size.y, z = size.z;
            for (int _x = 0; _x < x; _x++)
            {
                for (int _y = 0; _y < y; _y++)
                {
                    for (int _z = 0; _z < z; _z++)
                    {
                        RefreshGround(Owner.GetBlockUnsafe(_x, _y, _z));
                    }
                }
            }
            // Passes null instead of a block set, so handlers must treat null as every block
            // having changed.
            OnGroundModify?.Invoke(null);
        }


        private void RefreshGround(Zennerix.Map.Block block)
        {
            Vector3Int pos = block.pos;
            int x = pos.x, y = pos.y, z = pos.z;
            Ground ground_flooring = GetGround(block.groundID);

            Color color = GetGroundColor(ground_flooring, pos);

            // The floor view takes the coordinates in y, x, z order.
            Owner.FloorViewSubModule.SetGroundLayout(y, x, z, color);
        }

        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            RefreshAllGround();
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            // Saves every block's ground ID plus the mod ID mapping, so mod grounds resolve to the
            // same assets on load.
            var po = CreateGroundPO(Owner.MapData);
            mapPO.Ground = po;
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            // Restores the mappings first, so mod assets get their saved IDs before the stored
            // block IDs are applied. A map saved without ground data still gets new IDs for all
            // mod assets.
            InitGroundModAssets(mapPO.Ground ?? new Ground_PO());
            Vector3Int mapSize = mapPO.MapSize;
            Ground_PO po = mapPO.Ground;
            
            // 初始化地面
            int k = 0;
            // Walks x, y, z with z innermost, the order in which CreateGroundPO wrote GroundIds,
            // so k stays in step with the blocks.
            for (int i = 0; i < mapSize.x; i++)
            {
                for (int j = 0; j < mapSize.y; j++)
                {
                    for (int x = 0; x < mapSize.z; x++)
                    {
                        // Without saved ground data every block gets ground ID 0.
                        if (po == null)
                        {
                            SetGroundUnsafe(i, j, x, 0);
                        }
                        else
                        {
                            // SetGroundUnsafe skips blocks whose stored ID equals their current
                            // one; the others are queued and repainted on the next OnUpdate.
                            int index = po.GroundIds[k];
                            k++;
                            SetGroundUnsafe(i, j, x, index);
                        }
                    }
                }
            }
        }


        private Ground_PO CreateGroundPO(MapData data)
        {
            // The size is converted to float, so the int loop counters are compared with float
            // bounds.
            var mapSize = (Vector3)data.mapSize;
            var po = new Ground_PO();
            for (var i = 0; i < mapSize.x; i++)
                for (var j = 0; j < mapSize.y; j++)
                    for (var k = 0; k < mapSize.z; k++)
                    {
                        var block = data.GetBlockDataUnsafe(i, j, k);
                        var index = block.groundID;
                        po.GroundIds.Add(index);
                    }

            // Writes the current mapping from mod asset to ID, so InitGroundModAssets can rebind
            // it on load.
            GroundModAssetMap.OutputMapping(po.GroundIdsMapping);

            return po;
        }

        private void LoadGroundModAssets()
        {
            // 初始化添加资产
            var modAssetDict =
                Singleton<ModManager>.Instance.GameContext.MapDataContext.GroundModAssetDict.AssetDict;
            // Copies every ground mod asset held by the mod manager's map data context into the
            // map.
            GroundModAssetMap.AddRange(modAssetDict.Values);
        }

        private void InitGroundModAssets(Ground_PO po)
        {
            // 绑定映射
            var currentIndex = BuiltInGroundMaxIndex;
            // Sets each saved mapping's ID on its asset, while currentIndex tracks one past the
            // highest ID seen: saved IDs 10000 and 10003 leave it at 10004.
            GroundModAssetMap.SetMapping(po.GroundIdsMapping, (mapping, modAsset) =>
            {
                // 建立映射
                modAsset.Data.ID =  mapping.Mapping;
                currentIndex = Mathf.Max(currentIndex, mapping.Mapping + 1);
            });

            // 为剩余未绑定的方块建立映射
            GroundModAssetMap.SetNewMapping(modAsset =>
            {
                // Assets with no saved mapping take the next free IDs in turn (10004, 10005 in the
                // example above), all above every saved ID.
                var mapping = currentIndex;
                modAsset.Data.ID =  currentIndex++;
                return mapping;
            });
        }
    }
}
