/*
 * Lazily loaded asset lookups: the constructor maps each reference's key to its virtual path, and
 * the first request for a key loads the asset through the given loader and caches it. The two-key
 * variant caches by path, so both keys of one reference share a single load.
 */
using System.Collections.Generic;

namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// Assets looked up by key from a list of references, each loaded on first request and kept
    /// until ClearAssets.
    /// </summary>
    public class AssetContainer<TKey, TAsset, TReference>
        where TAsset : UnityEngine.Object
        where TReference : IAssetVirtualReference<TKey>
    {
        private readonly Dictionary<TKey, string> pathDict = new Dictionary<TKey, string>();
        private readonly Dictionary<TKey, TAsset> assetDict = new Dictionary<TKey, TAsset>();
        private readonly IAssetLoader assetLoader;

        public AssetContainer(IEnumerable<TReference> references, IAssetLoader assetLoader)
        {
            this.assetLoader = assetLoader;
            if (references == null)
            {
                return;
            }
            foreach (var reference in references)
            {
                if (reference.Key != null)
                {
                    // References with a null key are skipped; with duplicate keys the later
                    // reference's path wins.
                    pathDict[reference.Key] = reference.VirtualPath;
                }
            }
        }

        public bool TryGetAsset(TKey key, out TAsset asset)
        {
            asset = null;
            if (key == null)
            {
                return false;
            }
            // The cache also keeps null results, so a path that failed to load is not retried
            // until ClearAssets and keeps returning false.
            if (assetDict.TryGetValue(key, out asset))
            {
                return asset != null;
            }
            // Keys not listed in the references never reach the loader.
            if (!pathDict.TryGetValue(key, out var path))
            {
                return false;
            }
            asset = assetLoader.LoadAsset<TAsset>(path);
            assetDict[key] = asset;
            return asset != null;
        }

        public TAsset GetAsset(TKey key)
        {
            return TryGetAsset(key, out var asset) ? asset : null;
        }

        public void ClearAssets()
        {
            // Only forgets cached results; the key-to-path map stays, so later requests load
            // again. Nothing is unloaded here.
            assetDict.Clear();
        }
    }

    /// <summary>
    /// Assets that can be looked up by either of two keys of their references.
    /// </summary>
    public class AssetContainer<TKey1, TKey2, TAsset, TReference>
        where TAsset : UnityEngine.Object
        where TReference : IAssetVirtualReference<TKey1>, IAssetVirtualReference<TKey2>
    {
        private readonly Dictionary<TKey1, string> pathDict1 = new Dictionary<TKey1, string>();
        private readonly Dictionary<TKey2, string> pathDict2 = new Dictionary<TKey2, string>();
        /// <summary>
        /// Keyed by path rather than by key, so a lookup through either key reuses the same loaded
        /// asset.
        /// </summary>
        private readonly Dictionary<string, TAsset> assetDict = new Dictionary<string, TAsset>();
        private readonly IAssetLoader assetLoader;

        public AssetContainer(IEnumerable<TReference> references, IAssetLoader assetLoader)
        {
            this.assetLoader = assetLoader;
            if (references == null)
            {
                return;
            }
            foreach (var reference in references)
            {
                // The same reference is read through each interface, and the path comes from the
                // TKey1 view.
                var path = ((IAssetVirtualReference<TKey1>)reference).VirtualPath;
                var key1 = ((IAssetVirtualReference<TKey1>)reference).Key;
                var key2 = ((IAssetVirtualReference<TKey2>)reference).Key;
                if (key1 != null) pathDict1[key1] = path;
                if (key2 != null) pathDict2[key2] = path;
            }
        }

        /// <summary>
        /// Every listed asset, loading those not loaded yet.
        /// </summary>
        public IEnumerable<TAsset> GetAssets()
        {
            // Lazy: assets load as the caller enumerates. Only references with a non-null first
            // key are listed, and two keys sharing a path yield that asset twice.
            foreach (var path in new List<string>(pathDict1.Values))
            {
                if (TryLoad(path, out var asset))
                {
                    yield return asset;
                }
            }
        }

        public bool TryGetAsset(TKey1 key, out TAsset asset)
        {
            asset = null;
            // Short-circuits, so an unknown or null key leaves asset null and returns false
            // without loading.
            return key != null && pathDict1.TryGetValue(key, out var path) && TryLoad(path, out asset);
        }

        public bool TryGetAsset(TKey2 key, out TAsset asset)
        {
            asset = null;
            return key != null && pathDict2.TryGetValue(key, out var path) && TryLoad(path, out asset);
        }

        private bool TryLoad(string path, out TAsset asset)
        {
            if (path == null)
            {
                asset = null;
                return false;
            }
            // Null load results are cached too, so a missing asset is not requested again.
            if (!assetDict.TryGetValue(path, out asset))
            {
                asset = assetLoader.LoadAsset<TAsset>(path);
                assetDict[path] = asset;
            }
            return asset != null;
        }

        public void ClearAssets()
        {
            assetDict.Clear();
        }
    }
}
