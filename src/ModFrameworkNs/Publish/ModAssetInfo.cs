using System.IO;
using Newtonsoft.Json;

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
