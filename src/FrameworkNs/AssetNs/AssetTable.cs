/*
 * Asset table that fills itself on first use: Wakeup calls the subclass's OnWakeup once, where a
 * subclass passes its references to Init. Assets then load one by one on first request through the
 * framework's asset loader. Key indexes built by CreateTableIndex map keys to positions in the
 * reference list and read through the same per-position cache.
 */
using System;
using System.Collections.Generic;

namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// A table of assets listed by references (each with the path it loads from). The table wakes
    /// up on first use, when OnWakeup gives it its references; assets load on first request.
    /// </summary>
    public abstract class AssetTable<TAsset, TReference>
        where TAsset : UnityEngine.Object
        where TReference : IAssetVirtualReference
    {
        /// <summary>
        /// Looks up the table's assets by one key of their references.
        /// </summary>
        public interface IAssetTableIndex<TKey>
        {
            bool TryGet(TKey key, out TAsset asset);

            /// <summary>
            /// The asset of the key, or null.
            /// </summary>
            TAsset Get(TKey key);
        }

        private class AssetTableIndex<TKey> : IAssetTableIndex<TKey>
        {
            private readonly AssetTable<TAsset, TReference> table;
            private readonly Dictionary<TKey, int> indexDict = new Dictionary<TKey, int>();

            public AssetTableIndex(AssetTable<TAsset, TReference> table, Func<TReference, TKey> keySelector)
            {
                this.table = table;
                // Built from the references present now; CreateTableIndex wakes the table first so
                // that they are set. Null keys are skipped, and with duplicate keys the later
                // reference wins.
                for (int i = 0; i < table.references.Count; i++)
                {
                    var key = keySelector(table.references[i]);
                    if (key != null)
                    {
                        indexDict[key] = i;
                    }
                }
            }

            public bool TryGet(TKey key, out TAsset asset)
            {
                if (key != null && indexDict.TryGetValue(key, out var index))
                {
                    asset = table.GetAsset(index);
                    // A position whose asset failed to load counts as not found.
                    return asset != null;
                }
                asset = null;
                return false;
            }

            public TAsset Get(TKey key)
            {
                TryGet(key, out var asset);
                return asset;
            }
        }

        private readonly List<TReference> references = new List<TReference>();
        private readonly List<TAsset> assets = new List<TAsset>();
        /// <summary>
        /// Kept apart from assets so a null load result is remembered and not retried.
        /// </summary>
        private readonly List<bool> loaded = new List<bool>();
        private bool isAwake;

        private static IAssetLoader Loader => Framework.AssetMgr.AssetLoader;

        private void Wakeup()
        {
            if (isAwake)
            {
                return;
            }
            // Set before OnWakeup so that OnWakeup may call Init or CreateTableIndex without
            // waking the table again.
            isAwake = true;
            OnWakeup();
        }

        protected abstract void OnWakeup();

        /// <summary>
        /// Sets the table's references, dropping what was loaded before.
        /// </summary>
        protected void Init(IEnumerable<TReference> items)
        {
            // Marks the table awake so a later first use does not run OnWakeup and replace these
            // references.
            isAwake = true;
            references.Clear();
            assets.Clear();
            loaded.Clear();
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                references.Add(item);
                // The three lists stay the same length and are indexed by position.
                assets.Add(null);
                loaded.Add(false);
            }
        }

        protected IAssetTableIndex<TKey> CreateTableIndex<TKey>(Func<TReference, TKey> keySelector)
        {
            Wakeup();
            return new AssetTableIndex<TKey>(this, keySelector);
        }

        private TAsset GetAsset(int index)
        {
            if (!loaded[index])
            {
                assets[index] = Loader.LoadAsset<TAsset>(references[index].VirtualPath);
                loaded[index] = true;
            }
            return assets[index];
        }

        public IEnumerable<TAsset> GetAssets()
        {
            return GetAssetsWhenReference(null);
        }

        /// <summary>
        /// The loaded assets whose reference meets the condition (all with no condition).
        /// </summary>
        public IEnumerable<TAsset> GetAssetsWhenReference(Func<TReference, bool> condition)
        {
            // Lazy iterator: waking, filtering and loading happen only as the caller enumerates.
            Wakeup();
            for (int i = 0; i < references.Count; i++)
            {
                // The condition looks at references before any loading, so unmatched assets are
                // never loaded; null assets are skipped.
                if (condition != null && !condition(references[i]))
                {
                    continue;
                }
                var asset = GetAsset(i);
                if (asset != null)
                {
                    yield return asset;
                }
            }
        }

        public IEnumerable<TAsset> GetAssetsWhenAsset(Func<TAsset, bool> condition)
        {
            // Unlike GetAssetsWhenReference, this loads every asset before the condition can
            // reject it.
            foreach (var asset in GetAssets())
            {
                if (condition == null || condition(asset))
                {
                    yield return asset;
                }
            }
        }
    }
}
