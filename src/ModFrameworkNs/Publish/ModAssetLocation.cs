/*
 * Names one asset by its mod and its guid string; equality and hashing cover both fields, so it
 * works as a dictionary key in the asset collections.
 */
using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 一个模组资产的位置：所在模组和资产编号
    /// </summary>
    [Serializable]
    public struct ModAssetLocation : IEquatable<ModAssetLocation>
    {
        public ModLocation ModLocation;
        public string AssetGuid;

        public ModAssetLocation(ModLocation modLocation, string assetGuid)
        {
            ModLocation = modLocation;
            AssetGuid = assetGuid;
        }

        public bool Equals(ModAssetLocation other) => ModLocation.Equals(other.ModLocation) && AssetGuid == other.AssetGuid;

        public override bool Equals(object obj) => obj is ModAssetLocation other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(ModLocation, AssetGuid);

        /// <summary>
        /// E.g. channel 1, UID 42 and guid abc give 1:42/abc.
        /// </summary>
        public override string ToString() => ModLocation + "/" + AssetGuid;
    }
}
