/*
 * Holds furniture assets built from the furniture config, together with furniture produced by
 * mods, and answers id lookups over both sets. Lookups try the lazily built Id index first and
 * then FurnitureModAssetDict, so a config entry wins over a mod entry with the same id.
 * RemapDlcFurnitures tags DLC furniture with its DLC as the source, and the listing methods then
 * hide tagged furniture whose DLC is not owned. ReloadFurnitureModAssets fills the mod dictionary
 * that InitFurnitureModAssets later walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.DLCNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.ModNs.ModelNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using TriLibCore;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.FurnitureNs
{
    public class FurnitureAssetTable : AssetTable<Furniture, FurnitureConfigItem>
    {
        /// <summary>
        /// 以Id为键的资产表索引。
        /// </summary>
        public IAssetTableIndex<long> IdIndex => idIndex ??= CreateTableIndex(t => t.Id);

        private IAssetTableIndex<long> idIndex;


        protected override void OnWakeup()
        {
            var config = Framework.ConfigMgr.GetConfig<FurnitureSubModuleConfig>();
            Init(config.FurnitureConfigItems);
        }

        /// <summary>
        /// 未解锁DLC的家具即使被引用也不会被构造出来，需要对其过滤
        /// </summary>
        public bool IsUnlockDlcFurnitureOrNotDlc(Furniture furniture)
        {
            // Furniture whose source is not a DLCConfig always passes. DLC furniture passes only
            // when the DLC manager reports that DLC as owned.
            if (furniture.sources is not DLCConfig dlcConfig)
            {
                return true;
            }

            return Singleton<DLCManager>.Instance.IsHaveDlc(dlcConfig.DLCId);
        }

        public IEnumerable<Furniture> FilterUnlockDlcFurnitures(Func<FurnitureConfigItem, bool> condition = null)
        {
            // Applies the optional config-item condition through GetAssetsWhenReference, then
            // drops DLC furniture that the player does not own.
            return GetAssetsWhenReference(condition).Where(IsUnlockDlcFurnitureOrNotDlc);
        }

        /// <summary>
        /// 覆写已解锁DLC的家具配置项的游戏内容来源
        /// </summary>
        public void RemapDlcFurnitures()
        {
            // For each DLC, its on-load unlock content and each tech attachment's content are
            // tagged with that DLC config as the source. DLC filtering sees a furniture as DLC
            // content only after this tagging.
            foreach (var dlcConfig in Singleton<DLCManager>.Instance.GetAllDlcConfigs())
            {
                RemapUnlockContent(dlcConfig, dlcConfig.unlockOnLoad);
                if (dlcConfig.techAttachList is { Length: > 0 })
                {
                    foreach (var techNodeAttachContent in dlcConfig.techAttachList)
                    {
                        RemapUnlockContent(dlcConfig, techNodeAttachContent.content);
                    }
                }
            }

            void RemapUnlockContent(I_GameContentSources sources, UnlockDataContent unlockDataContent)
            {
                if (unlockDataContent == null)
                {
                    return;
                }

                if (unlockDataContent.UnlockPlaceable is { Length: > 0 })
                {
                    foreach (var id in unlockDataContent.UnlockPlaceable)
                    {
                        // Ids that have no entry in IdIndex are skipped without any message.
                        if (IdIndex.TryGet(id, out var furniture))
                        {
                            furniture.sources = sources;
                        }
                    }
                }

                if (unlockDataContent.UnlockPlaceableGroup is { Length: > 0 })
                {
                    foreach (var group in unlockDataContent.UnlockPlaceableGroup)
                    {
                        // The group itself is tagged even when its Ids list is null or empty.
                        group.sources = sources;
                        if (group.Ids is { Count: > 0 })
                        {
                            foreach (var id in group.Ids)
                            {
                                if (IdIndex.TryGet(id, out var furniture))
                                {
                                    furniture.sources = sources;
                                }
                            }
                        }
                    }
                }
            }
        }

        public Furniture Get(long id)
        {
            if (IdIndex.TryGet(id, out var furniture))
            {
                return furniture;
            }

            // Returns null when the id is found neither in the index nor in the mod dictionary.
            return FurnitureModAssetDict.TryGetValue(id, out var modAsset) ? modAsset.Data : null;
        }

        public bool TryGet(long id, out Furniture furniture)
        {
            if (IdIndex.TryGet(id, out furniture))
            {
                // The Furniture reference converts to bool through Unity's object test, so the
                // result is true only for a live object.
                return furniture;
            }

            if (FurnitureModAssetDict.TryGetValue(id, out var modAsset))
            {
                furniture = modAsset.Data;
                return furniture;
            }

            furniture = null;
            return false;
        }

        public IEnumerable<Furniture> GetAllFurnitures()
        {
            // Owned or non-DLC config furniture comes first, followed by all mod furniture. Mod
            // furniture is not filtered by DLC.
            return FilterUnlockDlcFurnitures().Concat(GetModFurnitures());
        }

        public IEnumerable<Furniture> GetAllFurnituresInModEditor()
        {
            // The mod editor list keeps only config items marked ModTemplate that have a non-zero
            // Id, and then appends the mod furniture.
            return FilterUnlockDlcFurnitures(t => t.ModTemplate && t.Id != 0).Concat(GetModFurnitures());
        }

        /// <summary>
        /// 模组家具产生的家具数据列表。
        /// </summary>
        public readonly Dictionary<long, FurnitureModAsset> FurnitureModAssetDict = new();

        public IEnumerable<Furniture> GetModFurnitures()
        {
            return FurnitureModAssetDict.Values.Select(t => t.Data);
        }

        /// <summary>
        /// 重加载模组家具数据，同步到游戏数据库。
        /// </summary>
        public void ReloadFurnitureModAssets()
        {
            // Destroys the data and model of every previously loaded entry before clearing the
            // dictionary.
            foreach (var (_, modAsset) in FurnitureModAssetDict)
            {
                modAsset.DestroyData();
                modAsset.DestroyModel();
            }

            FurnitureModAssetDict.Clear();

            // The loader factory is registered under the Furniture model type before the loop,
            // because each LoadModel call asks ModelLoadManager for that type.
            Singleton<ModelLoadManager>.Instance.RegisterModelLoaderFactory(FurnitureModAsset.ModelTypeConst,
                new CommonFactory<IModelLoader>(() => new FurnitureModelLoader()));

            try
            {
                foreach (var modAsset in Singleton<ModManager>.Instance.GameContext.MapDataContext.FurnitureModAssets)
                {
                    var furniture = modAsset.Data;
                    if (furniture == null)
                    {
                        // Mod assets whose Data is null are skipped, so they never get a model or
                        // a dictionary entry.
                        continue;
                    }

                    modAsset.LoadModel();
                    // When two mod assets share an id, the later one replaces the earlier one.
                    FurnitureModAssetDict[furniture.Id] = modAsset;
                }
            }
            catch (Exception e)
            {
                // An exception stops the remaining loop, but entries added before it stay in the
                // dictionary.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// 初始化模组家具数据。
        /// </summary>
        public void InitFurnitureModAssets()
        {
            foreach (var (_, modAsset) in FurnitureModAssetDict)
            {
                // Only mod furniture whose saved data sets UnlockOnStart is unlocked. These are
                // the entries that the last reload put into the dictionary.
                if (modAsset.SerializeData.UnlockOnStart)
                {
                    Module<SchoolModule>.Instance.UnlockFurniture(modAsset.Data, false);
                }
            }
        }

        public void UnloadAll()
        {
        }


        private class FurnitureModelLoader : ModelLoader
        {
            /// <summary>
            /// Static, so every loader instance shares one options object, created the first time
            /// one is needed.
            /// </summary>
            private static AssetLoaderOptions assetLoaderOptions = null;

            protected override AssetLoaderOptions GetAssetLoaderOptions()
            {
                if (assetLoaderOptions == null)
                {
                    assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
                    // Materials are not imported, and animation is turned off. SetPrefab later
                    // puts its own material on every renderer.
                    assetLoaderOptions.ImportMaterials = false;
                    assetLoaderOptions.AddAssetUnloader = false;
                    assetLoaderOptions.AnimationType = TriLibCore.General.AnimationType.None;
                }

                return assetLoaderOptions;
            }
        }
    }
}
