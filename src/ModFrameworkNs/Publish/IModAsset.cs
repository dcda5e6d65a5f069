/*
 * The common view of a mod asset: type, metadata, folder, icon, and an AssetLocation that
 * ModAssetBase builds from the mod location and the metadata guid.
 */
using UnityEngine;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组里的一个资产
    /// </summary>
    public interface IModAsset
    {
        string AssetType { get; }

        ModAssetBasicMetadata Metadata { get; }

        /// <summary>
        /// 资产所在的文件夹
        /// </summary>
        string Folder { get; }

        ModAssetLocation AssetLocation { get; }

        Sprite Icon { get; }
    }
}
