/*
 * Represents one mod kept in a folder. Load or NewMod binds the folder, Reload reads
 * metadata.json, the icon and a fresh asset holder, and Save writes the metadata back. The
 * ModLocation is built from channel 1 and the metadata UID, and the asset holder is created with
 * that location, so the UID must be set before the holder is made.
 */
using System.Collections.Generic;
using System.IO;
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ModFrameworkNs
{
    /// <summary>
    /// 存在本地文件夹中的模组：metadata.json、可选的 Icon.png 和 Assets 文件夹
    /// </summary>
    public class LocalMod : IMod
    {
        public const string MetadataFileName = "metadata.json";
        public const string IconFileName = "Icon.png";

        /// <summary>
        /// 本地编辑的模组都在渠道 1
        /// </summary>
        public const byte LocalChannelId = 1;

        private Sprite icon;

        public string Folder { get; private set; }

        public LocalModMetadata GenericMetadata { get; private set; }

        public IModMetadata Metadata => GenericMetadata;

        /// <summary>
        /// Falls back to UID 0 when there is no metadata, for example a folder loaded without
        /// metadata.json.
        /// </summary>
        public ModLocation Location => new ModLocation(LocalChannelId, GenericMetadata?.UID ?? 0);

        public LocalModAssetHolder LocalAssetHolder { get; private set; }

        public IModAssetHolder AssetHolder => LocalAssetHolder;

        public Sprite Icon => icon;

        /// <summary>
        /// 从文件夹读取；没有 metadata.json 时 GenericMetadata 为 null
        /// </summary>
        public void Load(string folder)
        {
            Folder = folder;
            Reload();
        }

        public void Reload()
        {
            // Metadata is read before the holder is built, because Location, which is passed to
            // the holder, depends on its UID.
            GenericMetadata = ModJson.Read<LocalModMetadata>(Path.Combine(Folder, MetadataFileName));
            icon = LoadIcon();
            LocalAssetHolder = new LocalModAssetHolder(Location, Folder);
        }

        /// <summary>
        /// Only sets state in memory: nothing is written until Save, and no icon is loaded.
        /// </summary>
        public void NewMod(ulong uid, string folder)
        {
            Folder = folder;
            GenericMetadata = new LocalModMetadata { UID = uid };
            LocalAssetHolder = new LocalModAssetHolder(Location, Folder);
        }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            ModJson.Write(Path.Combine(Folder, MetadataFileName), GenericMetadata);
        }

        public void GetTags(List<string> tags)
        {
            var infos = new List<ModAssetInfo>();
            LocalAssetHolder?.GetAllAssetInfo(infos);
            // Each type is appended to the caller's list once: null types and those already
            // present are skipped, and the list is never cleared first.
            foreach (var info in infos)
            {
                if (info.AssetType != null && !tags.Contains(info.AssetType))
                {
                    tags.Add(info.AssetType);
                }
            }
        }

        /// <summary>
        /// 把选中的图片复制为模组的 Icon.png 并重新读取；路径为空时不变
        /// </summary>
        public void SetIcon(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            var target = Path.Combine(Folder, IconFileName);
            // Skips the copy when the chosen file already is the icon file, so then only the
            // sprite is reloaded.
            if (Path.GetFullPath(path) != Path.GetFullPath(target))
            {
                Directory.CreateDirectory(Folder);
                File.Copy(path, target, true);
            }

            icon = LoadIcon();
        }

        private Sprite LoadIcon()
        {
            return ModImage.LoadSprite(Path.Combine(Folder, IconFileName));
        }
    }
}
