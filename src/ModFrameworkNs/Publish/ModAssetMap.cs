/*
 * Assigns each asset a game-side key of type TKey and keeps lookups in both directions. The order
 * of use is AddRange for the current assets, SetMapping to restore saved keys, then SetNewMapping
 * for assets still without one; OutputMapping then produces the list to save. Saved locations
 * whose asset is absent are not bound, so they drop out of the next output.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 给模组资产分配游戏内编号（如地面、墙的 id）：存档的对应先恢复，其余的再分配新编号
    /// </summary>
    public class ModAssetMap<TKey, TModAsset> : IEnumerable<KeyValuePair<ModAssetLocation, TModAsset>>
        where TModAsset : ModAssetBase
    {
        private readonly Dictionary<ModAssetLocation, TModAsset> modAssetDict = new Dictionary<ModAssetLocation, TModAsset>();
        private readonly Dictionary<ModAssetLocation, TKey> keysByLocation = new Dictionary<ModAssetLocation, TKey>();
        /// <summary>
        /// Reverse lookup; when two locations get the same key, the later Bind wins here while
        /// keysByLocation keeps both entries.
        /// </summary>
        private readonly Dictionary<TKey, TModAsset> assetsByKey = new Dictionary<TKey, TModAsset>();

        public IReadOnlyDictionary<ModAssetLocation, TModAsset> ModAssetDict => modAssetDict;

        public int Count => modAssetDict.Count;

        public void AddRange(IEnumerable<TModAsset> modAssets)
        {
            foreach (var modAsset in modAssets)
            {
                // Adding does not assign keys, and a location added twice keeps the last asset.
                modAssetDict[modAsset.AssetLocation] = modAsset;
            }
        }

        public void Clear()
        {
            modAssetDict.Clear();
            keysByLocation.Clear();
            assetsByKey.Clear();
        }

        /// <summary>
        /// 恢复存档中的对应，只对当前存在的资产生效
        /// </summary>
        public void SetMapping(List<ModAssetLocationMapping<TKey>> mappings, Action<ModAssetLocationMapping<TKey>, TModAsset> onMapped)
        {
            if (mappings == null)
            {
                return;
            }

            foreach (var mapping in mappings)
            {
                // The first mapping for a location wins; later duplicates and locations with no
                // current asset are skipped.
                if (mapping != null && modAssetDict.TryGetValue(mapping.Location, out var modAsset) && !keysByLocation.ContainsKey(mapping.Location))
                {
                    Bind(mapping.Location, mapping.Mapping, modAsset);
                    onMapped?.Invoke(mapping, modAsset);
                }
            }
        }

        /// <summary>
        /// 还没有编号的资产由 createKey 分配
        /// </summary>
        public void SetNewMapping(Func<TModAsset, TKey> createKey)
        {
            foreach (var (location, modAsset) in modAssetDict)
            {
                // createKey runs only for unbound assets and must avoid keys already restored, or
                // assetsByKey gets overwritten.
                if (!keysByLocation.ContainsKey(location))
                {
                    Bind(location, createKey(modAsset), modAsset);
                }
            }
        }

        private void Bind(ModAssetLocation location, TKey key, TModAsset modAsset)
        {
            keysByLocation[location] = key;
            assetsByKey[key] = modAsset;
        }

        public bool TryGetModAsset(ref TKey key, out TModAsset modAsset)
        {
            return assetsByKey.TryGetValue(key, out modAsset);
        }

        /// <summary>
        /// 写出当前的全部对应（存档用）
        /// </summary>
        public void OutputMapping(List<ModAssetLocationMapping<TKey>> result)
        {
            // Appends to result without clearing it first.
            foreach (var (location, key) in keysByLocation)
            {
                result.Add(new ModAssetLocationMapping<TKey> { Location = location, Mapping = key });
            }
        }

        public IEnumerator<KeyValuePair<ModAssetLocation, TModAsset>> GetEnumerator() => modAssetDict.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
