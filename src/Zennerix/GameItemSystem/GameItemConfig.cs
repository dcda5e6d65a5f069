/*
 * Asset that groups the geometry config with the list of item config entries. Each entry exposes
 * its Path and Id only through explicit interface members. Code that works through the virtual
 * reference interfaces therefore reads them as VirtualPath and Key.
 */
using System;
using System.Collections.Generic;

using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;

using ProjectSchoolNs.GPUInstanceNs;

using UnityEngine;

using Random = UnityEngine.Random;

namespace Zennerix.GameItemSystem
{
    [Serializable]
    [CreateAssetMenu( menuName = "DataTable/GameItem/GameItemConfig" )]
    public class GameItemConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public GeoGroupConfig GeoGroup;
        public List<ItemConfigReference> ItemConfigPaths = new List<ItemConfigReference>();
    }

    [Serializable]
    public struct ItemConfigReference : IAssetVirtualReference<long>, IAssetVirtualReference
    {
        public long Id;
        public string Path;
        public bool IsShopItem;
        string IAssetVirtualReference.VirtualPath => Path;

        long IAssetVirtualReference<long>.Key => Id;
    }
}
