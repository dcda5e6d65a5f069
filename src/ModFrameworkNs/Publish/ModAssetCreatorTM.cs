/*
 * Generic base for editors that create or change one asset of type TModAsset. Reset must run
 * first: it sets mod and modAsset, either reloading an existing asset from its folder or binding a
 * new one to a fresh guid, then copies name and icon into editable properties and calls OnReset.
 * The editor then changes AssetName and IconPath, may call NewAssetGuid or SaveIcon, and Save
 * writes the icon, subclass data through OnSave, and the metadata back to the folder. Subclasses
 * work on the protected modAsset through the file helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 资产创建器：编辑一个资产的名字、图标和 metadata，子类在 OnReset/OnSave 中处理自己的数据
    /// </summary>
    public abstract class ModAssetCreatorTM<TModAsset> : IModAssetCreator, IModAssetBasicEditor, IModAssetCreatorCloneSupport
        where TModAsset : ModAssetBase, new()
    {
        /// <summary>
        /// Both are set by Reset, and the other members read them.
        /// </summary>
        protected IMod mod;
        protected TModAsset modAsset;

        public abstract string AssetType { get; }

        public Type ModAssetClass => typeof(TModAsset);

        public IModAsset ModAsset => modAsset;

        public string AssetName { get; set; }

        public string IconPath { get; set; }

        protected virtual bool SupportClone => true;

        bool IModAssetCreatorCloneSupport.Support => SupportClone;

        void IModAssetCreatorCloneSupport.OnClone() => OnClone();

        /// <summary>
        /// Always builds a new instance from the folder, so edits act on their own instance.
        /// </summary>
        public ModAssetBase LoadAsset(ModLocation modLocation, string folder)
        {
            var asset = new TModAsset();
            asset.Load(modLocation, folder);
            return asset;
        }

        /// <summary>
        /// 载入要编辑的资产：已有的重新从文件读一份，null 时在模组中新建一个
        /// </summary>
        public void Reset(IMod mod, IModAsset asset)
        {
            this.mod = mod;
            if (asset != null && asset.Folder != null)
            {
                // The asset is reloaded rather than cast, since the IModAsset passed in may be
                // only a ModAssetInfo carrying metadata.
                modAsset = (TModAsset)LoadAsset(asset.AssetLocation.ModLocation, asset.Folder);
            }
            else
            {
                modAsset = new TModAsset();
                // The N format gives 32 hex digits without hyphens; the same string goes to
                // GetAssetFolder and into the metadata.
                var guid = Guid.NewGuid().ToString("N");
                // With no mod the location is default; when the mod's holder is not a
                // LocalModAssetHolder the folder stays null.
                modAsset.Bind(mod?.Location ?? default, mod?.AssetHolder is LocalModAssetHolder holder ? holder.GetAssetFolder(guid) : null);
                modAsset.Metadata.Description.Guid = guid;
                modAsset.Metadata.Description.Type = AssetType;
            }

            AssetName = modAsset.Metadata.Description.Name;
            // Empty when the metadata names no icon or its file is gone.
            IconPath = GetExistFilePathOrEmpty(modAsset.Metadata.Description.IconName);
            OnReset();
        }

        /// <summary>
        /// 换新编号和新文件夹，并把原文件夹的文件复制过去
        /// </summary>
        public void NewAssetGuid()
        {
            var oldFolder = modAsset.Folder;
            var guid = Guid.NewGuid().ToString("N");
            // Without a local holder the folder is kept and only the guid changes.
            var newFolder = mod?.AssetHolder is LocalModAssetHolder holder ? holder.GetAssetFolder(guid) : oldFolder;
            // GetFiles lists only top-level files, so subfolders are not carried over.
            if (oldFolder != null && newFolder != oldFolder && Directory.Exists(oldFolder))
            {
                Directory.CreateDirectory(newFolder);
                foreach (var file in Directory.GetFiles(oldFolder))
                {
                    File.Copy(file, Path.Combine(newFolder, Path.GetFileName(file)), true);
                }

                // An icon inside the old folder is repointed to its copy, so the same-path check
                // in Save skips copying it.
                if (IconPath != null && IconPath.StartsWith(oldFolder))
                {
                    IconPath = Path.Combine(newFolder, Path.GetFileName(IconPath));
                }
            }

            // Keeps the asset in the same mod while moving it to the new folder.
            modAsset.Bind(modAsset.ModLocation, newFolder);
            modAsset.Metadata.Description.Guid = guid;
        }

        /// <summary>
        /// 写回文件夹：图标、子类数据、metadata
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(modAsset.Folder);
            // Type, name and icon are set before OnSave so subclasses see final values, and
            // SaveMetadata runs last so any changes OnSave makes to Metadata are written too.
            modAsset.Metadata.Description.Type = AssetType;
            modAsset.Metadata.Description.Name = AssetName;
            // An empty IconPath deletes the stored icon and clears IconName; a missing source file
            // keeps any existing icon.
            modAsset.Metadata.Description.IconName = string.IsNullOrEmpty(TryCopyFileToLocal(IconPath, LocalMod.IconFileName)) ? null : LocalMod.IconFileName;
            OnSave();
            modAsset.SaveMetadata();
        }

        /// <summary>
        /// 把生成的图标存为资产文件夹里的 Icon.png，并作为图标路径
        /// </summary>
        public void SaveIcon(UnityEngine.Texture2D texture)
        {
            // With no folder nothing is written; otherwise the PNG overwrites the icon file and
            // IconPath points at it, so the next Save finds the icon already in place.
            if (texture == null || modAsset.Folder == null)
            {
                return;
            }

            Directory.CreateDirectory(modAsset.Folder);
            IconPath = modAsset.GetFilePath(LocalMod.IconFileName);
            File.WriteAllBytes(IconPath, texture.EncodeToPNG());
        }

        protected virtual void OnReset()
        {
        }

        protected virtual void OnSave()
        {
        }

        protected virtual void OnClone()
        {
        }

        protected string GetExistFilePathOrEmpty(string fileName)
        {
            return ModAssetCreatorHandleUtil.GetExistFilePathOrEmpty(modAsset, fileName);
        }

        /// <summary>
        /// 文件在资产文件夹里时返回文件名，否则为 null
        /// </summary>
        protected string GetExistFileNameOrDefault(string fileName)
        {
            // Turns the path check into a value for metadata fields, e.g. "a.png" when that file
            // exists and null when it does not.
            return string.IsNullOrEmpty(GetExistFilePathOrEmpty(fileName)) ? null : fileName;
        }

        /// <summary>
        /// 资产文件夹中符合通配符的文件路径
        /// </summary>
        protected void GetFileNames(string searchPattern, List<string> result)
        {
            modAsset.GetFilePaths(searchPattern, result);
        }

        protected string TryCopyFileToLocal(string sourcePath, string localName)
        {
            return ModAssetCreatorHandleUtil.TryCopyFileToLocal(modAsset, sourcePath, localName);
        }

        protected string CopyFileToLocal(string sourcePath, string localName)
        {
            return TryCopyFileToLocal(sourcePath, localName);
        }

        /// <summary>
        /// fileName is replaced by the copied file's name, or by null when the source is empty or
        /// missing.
        /// </summary>
        protected string TryCopyFileToLocalByFileName(string sourcePath, ref string fileName)
        {
            var path = ModAssetCreatorHandleUtil.TryCopyFileToLocalByFileName(modAsset, sourcePath, out var name);
            fileName = name;
            return path;
        }

        /// <summary>
        /// Goes through TryCopyFileToLocal's rules, so a missing source returns the existing local
        /// copy of that name or empty, not null.
        /// </summary>
        protected string CopyFileToLocalByFileName(string sourcePath)
        {
            return CopyFileToLocal(sourcePath, Path.GetFileName(sourcePath));
        }
    }
}
