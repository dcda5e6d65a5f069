/*
 * Indexes the assets of one mod folder. Refresh scans each subfolder of Assets into a cached
 * ModAssetInfo list that every query reads, and GetAsset turns an entry into a loaded asset
 * through the creator for its type. Only the constructor, Refresh and RemoveAsset rebuild the
 * cache, so folders changed on disk by other means stay unseen until Refresh.
 */
using System.Collections.Generic;
using System.IO;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组文件夹下 Assets 子文件夹中的资产，每个资产一个子文件夹
    /// </summary>
    public class LocalModAssetHolder : IModAssetHolder
    {
        public const string AssetsFolderName = "Assets";

        private readonly List<ModAssetInfo> infos = new List<ModAssetInfo>();
        private readonly ModLocation location;

        public string AssetsFolder { get; }

        public LocalModAssetHolder(ModLocation location, string modFolder)
        {
            this.location = location;
            AssetsFolder = Path.Combine(modFolder, AssetsFolderName);
            Refresh();
        }

        public string GetAssetFolder(string guid)
        {
            return Path.Combine(AssetsFolder, guid);
        }

        public void Refresh()
        {
            infos.Clear();
            if (!Directory.Exists(AssetsFolder))
            {
                return;
            }

            foreach (var folder in Directory.GetDirectories(AssetsFolder))
            {
                var info = ModAssetInfo.Read(location, folder);
                // Folders that ModAssetInfo.Read can't make an entry from are skipped.
                if (info != null)
                {
                    infos.Add(info);
                }
            }
        }

        public bool HasAsset(string assetType)
        {
            return infos.Exists(t => t.AssetType == assetType);
        }

        /// <summary>
        /// True if any one of the types is present; an empty array gives false.
        /// </summary>
        public bool HasAssets(params string[] assetTypes)
        {
            foreach (var assetType in assetTypes)
            {
                if (HasAsset(assetType))
                {
                    return true;
                }
            }

            return false;
        }

        public void GetAllAssetInfo(List<ModAssetInfo> result)
        {
            result.Clear();
            result.AddRange(infos);
        }

        /// <summary>
        /// 某类型的全部资产条目
        /// </summary>
        public void GetAssetInfos(string assetType, List<ModAssetInfo> result)
        {
            // Appends without clearing result, unlike GetAllAssetInfo, so calls for several types
            // can collect into one list.
            result.AddRange(infos.FindAll(t => t.AssetType == assetType));
        }

        public IModAsset GetAsset(ModAssetInfo info)
        {
            // When no creator is registered for the type, the info entry itself is returned as the
            // asset.
            if (info == null || !ModAssetCreatorFactory.TryGetModAssetCreator(info.AssetType, out var creator))
            {
                return info;
            }

            return creator.LoadAsset(location, info.Folder);
        }

        public bool RemoveAsset(IModAsset asset)
        {
            if (asset?.Folder == null || !Directory.Exists(asset.Folder))
            {
                return false;
            }

            // Deletes the folder recursively and then rescans, so the removed entry drops out of
            // the cache.
            Directory.Delete(asset.Folder, true);
            Refresh();
            return true;
        }
    }
}
