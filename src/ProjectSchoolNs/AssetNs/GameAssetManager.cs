/*
 * Resolves sprites and prefabs from two data tables, SpriteTable and ObjectTable, which InitAsync
 * loads through Framework.AssetMgr and on which the lookups depend. A sprite name is searched
 * first among the table's auto-collect sprites, then in a cache of sprites already loaded from
 * auto-collect asset paths, then by loading from such a path, and only then in the manual sprite
 * list. The name dictionaries behind these steps are built lazily from the table on first use.
 * Sprites loaded from paths stay in a timestamped cache until CleanLoadedAssets empties it.
 * Enum-keyed sprite dictionaries for organization property types and item self-use function types
 * are likewise built on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.ManagerNs;
using Zennerix;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.AssetNs
{
    public class GameAssetManager : Singleton<GameAssetManager>, IManager 
    {
        /// <summary>
        /// Wraps one loaded asset with two realtimeSinceStartup stamps: both are equal at creation,
        /// and LastUseTime moves forward on each cache hit in TryGetAutoCollectSprite.
        /// </summary>
        class LoadedAsset<T>
        {
            public T Asset;
            public float LoadTime, LastUseTime;

            public LoadedAsset(T asset)
            {
                Asset = asset;
                LoadTime = UnityEngine.Time.realtimeSinceStartup;
                LastUseTime = LoadTime;
            }
        }

        /// <summary>
        /// Cache of sprites loaded on demand from path entries, keyed by sprite name and
        /// preallocated for 128 entries; TryGetAutoCollectSprite fills it and CleanLoadedAssets
        /// empties it.
        /// </summary>
        readonly Dictionary<string, LoadedAsset<UnityEngine.Sprite>> autoCollectLoadedSprites = new Dictionary<string, LoadedAsset<UnityEngine.Sprite>>(128);
        private SpriteTable spriteTable;
        private ObjectTable objectTable;
        /// <summary>
        /// These name dictionaries stay null until the first lookup that needs them, are then built
        /// once from spriteTable, and are not rebuilt afterwards.
        /// </summary>
        Dictionary<string, string> autoCollectSpritePaths;
        Dictionary<string, UnityEngine.Sprite> autoCollectSprites;
        Dictionary<string, UnityEngine.Sprite> spriteDict;
        
        private Dictionary<OrganizationPorpertyType, UnityEngine.Sprite> organizationPorpertyTypeSpriteDict;
        private Dictionary<GameItemSelfUseFuncationType, UnityEngine.Sprite> gameItemSelfUseFuncationTypeSpriteDict;
        
        public Dictionary<OrganizationPorpertyType, UnityEngine.Sprite> OrganizationPorpertyTypeSpriteDict
        {
            get
            {
                // Built on first read from the table's tuple array, so spriteTable must already be
                // loaded; if two tuples share a key, the later one wins.
                if (organizationPorpertyTypeSpriteDict == null)
                {
                    organizationPorpertyTypeSpriteDict = new Dictionary<OrganizationPorpertyType, UnityEngine.Sprite>();
                    foreach (var tuple in spriteTable.OrganizationPorpertyTypes)
                    {
                        organizationPorpertyTypeSpriteDict[tuple.item1] = tuple.item2;
                    }
                }

                return organizationPorpertyTypeSpriteDict;
            }
        }

        public Dictionary<GameItemSelfUseFuncationType, UnityEngine.Sprite> GameItemSelfUseFuncationTypeSpriteDict
        {
            get
            {
                if (gameItemSelfUseFuncationTypeSpriteDict == null)
                {
                    gameItemSelfUseFuncationTypeSpriteDict = new Dictionary<GameItemSelfUseFuncationType, UnityEngine.Sprite>();
                    // Filled from the GameItemSaleTypeSprites array, whose tuples are keyed by
                    // GameItemSelfUseFuncationType; for a repeated key the later tuple wins.
                    foreach (var tuple in spriteTable.GameItemSaleTypeSprites)
                    {
                        gameItemSelfUseFuncationTypeSpriteDict[tuple.item1] = tuple.item2;
                    }
                }

                return gameItemSelfUseFuncationTypeSpriteDict;
            }
        }

        public SpriteTable SpriteTable => spriteTable;

        public ObjectTable ObjectTable => objectTable;

        /// <summary>
        /// 清理已加载资源
        /// </summary>
        public void CleanLoadedAssets()
        {
            // Only the on-demand cache is emptied, and the table-backed dictionaries are left
            // alone, so a later lookup of a cleared name loads it again from its path entry.
            foreach (var (_, loadedAsset) in autoCollectLoadedSprites)
            {
                loadedAsset.Asset = null;
            }
            
            autoCollectLoadedSprites.Clear();
        }

        void Init()
        {
        }

#region 获取资源
        /// <summary>
        /// 获取预制体
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public UnityEngine.GameObject GetPrefab(string key) => ObjectTable.GetUIData(key);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetPrefab<T>(string key) where T : UnityEngine.Component => ObjectTable.GetUIData<T>(key);

        /// <summary>
        /// 获取Sprite
        /// </summary>
        public bool TryGetAoMSprite(string spriteName, out UnityEngine.Sprite sprite)
        {
            if (string.IsNullOrEmpty(spriteName))
            {
                sprite = null;
                return false;
            }

            // Auto-collect is tried first, so a name present in both sets resolves to the
            // auto-collect sprite; the manual dictionary is consulted only when every auto-collect
            // step misses.
            return TryGetAutoCollectSprite(spriteName, out sprite) || TryGetManualSprite(spriteName, out sprite);
        }

        public bool TryGetManualSprite(string spriteName, out UnityEngine.Sprite sprite)
        {
            if (string.IsNullOrEmpty(spriteName))
            {
                sprite = null;
                return false;
            }
            
            // Built on first use from SpriteTable.SpriteItems, which needs the table loaded by
            // InitAsync.
            if (spriteDict == null)
            {
                InitSpriteDict();
            }
            
            return spriteDict.TryGetValue(spriteName, out sprite);
        }

        public bool TryGetAutoCollectSprite(string spriteName, out UnityEngine.Sprite sprite)
        {
            if (string.IsNullOrEmpty(spriteName))
            {
                sprite = null;
                return false;
            }

            // Three steps follow: sprites assigned directly in the table, then the cache of
            // earlier loads, then a load by asset path.
            if (autoCollectSprites == null)
            {
                InitAutoCollectSprites();
            }

            if (autoCollectSprites.TryGetValue(spriteName, out sprite))
            {
                return true;
            }

            // A cache hit refreshes LastUseTime but leaves LoadTime as it was.
            if (autoCollectLoadedSprites.TryGetValue(spriteName, out var loadedAsset))
            {
                sprite = loadedAsset.Asset;
                loadedAsset.LastUseTime = UnityEngine.Time.realtimeSinceStartup;
                return true;
            }

            if (autoCollectSpritePaths == null)
            {
                InitAutoCollectSpriteDict();
            }
            
            // The load is synchronous, and its result is cached under the name, so a second
            // request for the same name is served by the cache step above. True is returned for
            // any name that has a path entry.
            if (autoCollectSpritePaths.TryGetValue(spriteName, out var spritePath))
            {
                sprite = Framework.AssetMgr.LoadAsset<UnityEngine.Sprite>(spritePath);
                autoCollectLoadedSprites[spriteName] = new LoadedAsset<UnityEngine.Sprite>(sprite);
                return true;
            }
                
            sprite = null;
            return false;
        }

        void InitAutoCollectSprites()
        {
            // Capacity is preset to the entry count; when entries repeat a Name, the later one
            // overwrites the earlier.
            this.autoCollectSprites = new Dictionary<string, UnityEngine.Sprite>(spriteTable.AutoCollectSprites.Count);
            foreach (var entry in spriteTable.AutoCollectSprites)
            {
                autoCollectSprites[entry.Name] = entry.Sprite;
            }
        }

        void InitSpriteDict()
        {
            this.spriteDict = new Dictionary<string, UnityEngine.Sprite>(spriteTable.SpriteItems.Count);
            foreach (var item in spriteTable.SpriteItems)
            {
                spriteDict[item.Name] = item.Sprite;
            }
        }
        
        void InitAutoCollectSpriteDict()
        {
            this.autoCollectSpritePaths = new Dictionary<string, string>(spriteTable.AutoCollectSpritePaths.Count);
            foreach (var item in spriteTable.AutoCollectSpritePaths)
            {
                autoCollectSpritePaths[item.Name] = item.AssetPath;
            }
        }
#endregion

#region 实现IManager
        /// <summary>
        /// Loads SpriteTable, then ObjectTable, yielding each handle so the second load begins only
        /// after the first finishes. The sprite and prefab lookups need these tables, so they may
        /// only run once this has completed.
        /// </summary>
        IEnumerator IManager.InitAsync()
        {
            {
                var handle = Framework.AssetMgr.LoadAssetAsync<SpriteTable>("DataTable/SpriteTable");
                yield return handle;
                spriteTable = handle.Asset;
            }

            {
                var handle = Framework.AssetMgr.LoadAssetAsync<ObjectTable>("DataTable/ObjectTable");
                yield return handle;
                objectTable = handle.Asset;
            }

            Init();
        }

        void IManager.Dispose()
        { }

#endregion
    }

    /// <summary>
    /// Attribute carrying a preview width and height, stored together as the Vector2 in size.
    /// </summary>
    public class SpriteAssetAttribute : Attribute
    {
        public UnityEngine.Vector2 size;

        public SpriteAssetAttribute(float previewX, float previewY)
        {
            this.size = new UnityEngine.Vector2(previewX, previewY);
        }
    }
}
