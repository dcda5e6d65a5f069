/*
 * Keeps the loaded assets of one class keyed by ModAssetLocation and raises OnAdded and OnRemoved
 * as entries change. The dictionary owns what it holds: replacing or removing an entry disposes
 * that asset, so callers must not keep using an asset once it leaves.
 */
using System;
using System.Collections.Generic;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 按资产位置存放的一类资产，增删时通知游戏
    /// </summary>
    public class ModAssetDict<TModAsset> : IModAssetDict where TModAsset : ModAssetBase
    {
        private readonly Dictionary<ModAssetLocation, TModAsset> assetDict = new Dictionary<ModAssetLocation, TModAsset>();

        public IReadOnlyDictionary<ModAssetLocation, TModAsset> AssetDict => assetDict;

        public event Action<ModAssetLocation, TModAsset> OnAdded;

        public event Action<ModAssetLocation, TModAsset> OnRemoved;

        public Type AssetClass => typeof(TModAsset);

        /// <summary>
        /// 同一位置已有资产时先移除旧的
        /// </summary>
        public void Add(ModAssetLocation location, TModAsset asset)
        {
            if (asset == null)
            {
                return;
            }

            // Replacing an entry removes the old one first, so listeners see OnRemoved and then
            // OnAdded, and the old asset is disposed.
            Remove(location);
            assetDict[location] = asset;
            OnAdded?.Invoke(location, asset);
        }

        void IModAssetDict.Add(ModAssetLocation location, IModAsset asset)
        {
            // Assets of another class are ignored without error.
            if (asset is TModAsset typed)
            {
                Add(location, typed);
            }
        }

        /// <summary>
        /// 移除并释放资产
        /// </summary>
        public bool Remove(ModAssetLocation location)
        {
            if (!assetDict.Remove(location, out var asset))
            {
                return false;
            }

            // Listeners run before Dispose, so they can still read the asset.
            OnRemoved?.Invoke(location, asset);
            asset.Dispose();
            return true;
        }

        public bool TryGetValue(ModAssetLocation location, out TModAsset asset)
        {
            return assetDict.TryGetValue(location, out asset);
        }

        public IEnumerator<TModAsset> GetEnumerator()
        {
            return assetDict.Values.GetEnumerator();
        }
    }
}
