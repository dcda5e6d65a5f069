/*
 * Light asset entry built from metadata.json alone for lists; Read returns null for folders whose
 * metadata has no type, so callers can skip them. The icon sprite is loaded on first access.
 */
using System.IO;
using UnityEngine;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 只读了 metadata.json 的资产条目，列表显示用；要用资产时由 AssetHolder.GetAsset 完整读取
    /// </summary>
    public class ModAssetInfo : IModAsset
    {
        public string Folder { get; }

        public ModAssetBasicMetadata Metadata { get; }

        public ModAssetLocation AssetLocation { get; }

        public string AssetType => Metadata?.Description?.Type;

        private Sprite icon;

        /// <summary>
        /// 元数据里 IconName 指的图标，首次读取时载入，没有时为 null
        /// </summary>
        public Sprite Icon
        {
            get
            {
                var path = Path.Combine(Folder ?? string.Empty, Metadata?.Description?.IconName ?? string.Empty);
                // The sprite is kept once loaded; if loading yields null, the file is tried again
                // on the next read.
                if (icon == null && !string.IsNullOrEmpty(Metadata?.Description?.IconName))
                {
                    icon = ModImage.LoadSprite(path);
                }

                return icon;
            }
        }

        public ModAssetInfo(ModLocation modLocation, string folder, ModAssetBasicMetadata metadata)
        {
            Folder = folder;
            Metadata = metadata;
            // Without a guid in the metadata the folder name is used, e.g. a folder ending in abc
            // gives guid abc.
            AssetLocation = new ModAssetLocation(modLocation, metadata?.Description?.Guid ?? Path.GetFileName(folder));
        }

        /// <summary>
        /// 读取文件夹里的 metadata.json，没有或读不出时返回 null
        /// </summary>
        public static ModAssetInfo Read(ModLocation modLocation, string folder)
        {
            var metadata = ModJson.Read<ModAssetBasicMetadata>(Path.Combine(folder, LocalMod.MetadataFileName));
            // Metadata without a Description.Type is treated as no asset.
            return metadata?.Description?.Type == null ? null : new ModAssetInfo(modLocation, folder, metadata);
        }
    }
}
