using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 只读了 metadata.json 的资产条目，列表显示用；要用资产时由 AssetHolder.GetAsset 完整读取
    /// </summary>
    public class ModAssetInfo : IModAsset
    {
        public const string MetadataFileName = "metadata.json";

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
                if (icon == null && !string.IsNullOrEmpty(Metadata?.Description?.IconName) && File.Exists(path))
                {
                    var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    texture.LoadImage(File.ReadAllBytes(path));
                    icon = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }

                return icon;
            }
        }

        public ModAssetInfo(ModLocation modLocation, string folder, ModAssetBasicMetadata metadata)
        {
            Folder = folder;
            Metadata = metadata;
            AssetLocation = new ModAssetLocation(modLocation, metadata?.Description?.Guid ?? Path.GetFileName(folder));
        }

        /// <summary>
        /// 读取文件夹里的 metadata.json，没有或读不出时返回 null
        /// </summary>
        public static ModAssetInfo Read(ModLocation modLocation, string folder)
        {
            var path = Path.Combine(folder, MetadataFileName);
            if (!File.Exists(path))
            {
                return null;
            }

            var metadata = JsonConvert.DeserializeObject<ModAssetBasicMetadata>(File.ReadAllText(path));
            return metadata?.Description?.Type == null ? null : new ModAssetInfo(modLocation, folder, metadata);
        }
    }
}
