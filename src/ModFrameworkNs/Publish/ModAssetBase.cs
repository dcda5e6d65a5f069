/*
 * Provides the base for assets stored one per folder. Load binds the mod location and folder and
 * runs OnLoad, which the generic subclasses fill in layers: metadata.json first, then a JSON data
 * file, then conversion into game data. Textures and sprites made by the load helpers, and any
 * object passed to RegisterObject, go into one list that Dispose empties, destroying Unity objects
 * and disposing IDisposable ones. AssetLocation and AssetType come from the metadata, so they only
 * mean something once metadata exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组资产基类：一个资产是模组里的一个文件夹（metadata.json 加数据和图片），
    /// 读取时创建的引擎对象登记后在 Dispose 时销毁
    /// </summary>
    public abstract class ModAssetBase : IModAsset, IDisposable
    {
        /// <summary>
        /// Holds everything registered for this asset; entries are released only by Dispose.
        /// </summary>
        private readonly List<object> registeredObjects = new List<object>();

        public string Folder { get; private set; }

        public ModLocation ModLocation { get; private set; }

        /// <summary>
        /// The key asset tables use; with no metadata or description, the guid part is null.
        /// </summary>
        public ModAssetLocation AssetLocation => new ModAssetLocation(ModLocation, Metadata?.Description?.Guid);

        public abstract ModAssetBasicMetadata Metadata { get; }

        public string AssetType => Metadata?.Description?.Type;

        public ModAssetLocation Location => AssetLocation;

        /// <summary>
        /// Cache behind Icon; if the icon file is missing it stays null, so every later Icon read
        /// tries to load again.
        /// </summary>
        private Sprite icon;

        /// <summary>
        /// 元数据里 IconName 指的图标，首次读取时载入
        /// </summary>
        public Sprite Icon => icon ??= LoadSprite(Metadata?.Description?.IconName);

        /// <summary>
        /// 绑定到文件夹并读取
        /// </summary>
        public void Load(ModLocation modLocation, string folder)
        {
            ModLocation = modLocation;
            Folder = folder;
            OnLoad();
        }

        /// <summary>
        /// 只绑定文件夹（新建资产时用），不读取
        /// </summary>
        internal void Bind(ModLocation modLocation, string folder)
        {
            ModLocation = modLocation;
            Folder = folder;
        }

        protected abstract void OnLoad();

        internal abstract void SaveMetadata();

        public string GetFilePath(string fileName)
        {
            // A null folder or name becomes empty, so with Folder null and name a.json the result
            // is just a.json.
            return Path.Combine(Folder ?? string.Empty, fileName ?? string.Empty);
        }

        /// <summary>
        /// 文件夹中符合通配符的全部文件路径
        /// </summary>
        public void GetFilePaths(string searchPattern, List<string> result)
        {
            // Appends matches to result, and adds nothing when the folder is unset or doesn't
            // exist.
            if (Folder != null && Directory.Exists(Folder))
            {
                result.AddRange(Directory.GetFiles(Folder, searchPattern));
            }
        }

        public T RegisterObject<T>(T obj)
        {
            // Null is never recorded, and the same object is returned so a load can register
            // inline.
            if (obj != null)
            {
                registeredObjects.Add(obj);
            }

            return obj;
        }

        /// <summary>
        /// register 为 false 时（如游戏自带的图片）不登记，Dispose 时不销毁
        /// </summary>
        public T RegisterObject<T>(T obj, bool register)
        {
            return register ? RegisterObject(obj) : obj;
        }

        /// <summary>
        /// 读资产文件夹中的 JSON 文件
        /// </summary>
        public T FromJsonFile<T>(string fileName)
        {
            return ModJson.Read<T>(GetFilePath(fileName));
        }

        public void ToJsonFile(string fileName, object value)
        {
            ModJson.Write(GetFilePath(fileName), value);
        }

        public Texture2D LoadImage(string fileName)
        {
            // An empty or null name yields null without touching the disk.
            var texture = string.IsNullOrEmpty(fileName) ? null : ModImage.LoadTexture(GetFilePath(fileName));
            if (texture == null)
            {
                return null;
            }

            // Point filtering samples single pixels without blending their neighbours.
            texture.filterMode = FilterMode.Point;
            return RegisterObject(texture);
        }

        /// <summary>
        /// 读图片，没有时建一张 width×height 的图（有 fallback 时按它缩放复制，否则透明）
        /// </summary>
        public Texture2D LoadOrCreateImage(string fileName, int width, int height, Texture2D fallback = null)
        {
            var texture = LoadImage(fileName);
            if (texture)
            {
                return texture;
            }

            if (fallback)
            {
                // The scaled copy is a new registered texture; fallback itself is only read, not
                // registered or changed.
                return ResizeTexture(fallback, width, height);
            }

            texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // A new Color array is all zero, so every pixel starts transparent black.
            texture.SetPixels(new Color[width * height]);
            texture.Apply();
            texture.filterMode = FilterMode.Point;
            return RegisterObject(texture);
        }

        /// <summary>
        /// 读图片并保证尺寸为 width×height
        /// </summary>
        public Texture2D LoadFixedSizeImage(string fileName, int width, int height, Texture2D fallback = null)
        {
            var texture = LoadOrCreateImage(fileName, width, height, fallback);
            // When the sizes differ, the loaded texture and its resized copy are both registered,
            // so Dispose destroys both.
            return texture.width == width && texture.height == height ? texture : ResizeTexture(texture, width, height);
        }

        /// <summary>
        /// 最近邻缩放为新的贴图
        /// </summary>
        public Texture2D ResizeTexture(Texture2D source, int width, int height)
        {
            var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Integer nearest-neighbour mapping. Shrinking 64 wide to 32, x 31 reads
                    // source column 31*64/32 = 62. Enlarging 16 to 32, x 31 reads 31*16/32 = 15.
                    // Because x is below width, every index stays inside the source.
                    pixels[y * width + x] = source.GetPixel(x * source.width / width, y * source.height / height);
                }
            }

            result.SetPixels(pixels);
            result.Apply();
            result.filterMode = FilterMode.Point;
            return RegisterObject(result);
        }

        public Sprite LoadSprite(string fileName)
        {
            var texture = LoadImage(fileName);
            // Returns null rather than a sprite when the image is missing, which is what lets
            // LoadIcon fall back.
            return texture ? CreateSprite(texture) : null;
        }

        public Sprite LoadOrCreateSprite(string fileName, int width, int height)
        {
            // A missing file gives a blank width×height sprite rather than null, since
            // LoadOrCreateImage always returns a texture.
            return CreateSprite(LoadOrCreateImage(fileName, width, height));
        }

        public Sprite LoadFixedSizeSprite(string fileName, int width, int height)
        {
            return CreateSprite(LoadFixedSizeImage(fileName, width, height));
        }

        /// <summary>
        /// 读图标，没有时用 fallback
        /// </summary>
        public Sprite LoadIcon(string fileName, Sprite fallback)
        {
            return LoadSprite(fileName) ?? fallback;
        }

        private Sprite CreateSprite(Texture2D texture)
        {
            // The sprite is registered separately from its texture, so Dispose destroys both.
            return RegisterObject(ModImage.CreateSprite(texture));
        }

        public void Dispose()
        {
            // OnDispose runs while the registered objects still exist; Unity's Object.Destroy then
            // takes effect at the end of the current frame.
            OnDispose();
            foreach (var obj in registeredObjects)
            {
                if (obj is Object unityObject)
                {
                    Object.Destroy(unityObject);
                }
                else if (obj is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            // Clearing the list means a second Dispose has nothing left to release.
            registeredObjects.Clear();
        }

        protected virtual void OnDispose()
        {
        }
    }

    /// <summary>
    /// 只有 metadata.json 的资产
    /// </summary>
    public abstract class ModAssetBase<TMetadata> : ModAssetBase where TMetadata : ModAssetBasicMetadata, new()
    {
        /// <summary>
        /// Starts as an empty default, so an asset that is only bound, never loaded, still has
        /// metadata to edit and save.
        /// </summary>
        public TMetadata metadata = new TMetadata();

        public TMetadata GenericMetadata => metadata;

        public override ModAssetBasicMetadata Metadata => metadata;

        protected override void OnLoad()
        {
            // If Read gives null, a fresh default is used, so Metadata isn't null after OnLoad.
            metadata = ModJson.Read<TMetadata>(GetFilePath(LocalMod.MetadataFileName)) ?? new TMetadata();
        }

        internal override void SaveMetadata()
        {
            ModJson.Write(GetFilePath(LocalMod.MetadataFileName), metadata);
        }
    }

    /// <summary>
    /// 带一个 JSON 数据文件（DataPath）的资产
    /// </summary>
    public abstract class ModAssetBase<TSerializeData, TMetadata> : ModAssetBase<TMetadata>
        where TMetadata : ModAssetBasicMetadata, new()
    {
        public TSerializeData SerializeData;

        public TSerializeData Data => SerializeData;

        /// <summary>
        /// 数据文件名
        /// </summary>
        public abstract string DataPath { get; }

        protected override void OnLoad()
        {
            // Metadata is read first, then the data file named by DataPath; SerializeData may be
            // null if that read gives nothing.
            base.OnLoad();
            SerializeData = ModJson.Read<TSerializeData>(GetFilePath(DataPath));
        }

        internal void SaveSerializeData()
        {
            ModJson.Write(GetFilePath(DataPath), SerializeData);
        }

        /// <summary>
        /// 数据文件资产的创建器：编辑 SerializeData 的副本，保存时写回数据文件
        /// </summary>
        public abstract class ModAssetCreatorTSM<TModAsset> : ModAssetCreatorTM<TModAsset>
            where TModAsset : ModAssetBase<TSerializeData, TMetadata>, new()
        {
            /// <summary>
            /// The working value the creator edits; the asset's own data is replaced only in
            /// OnSave.
            /// </summary>
            public TSerializeData SerializeData;

            protected override void OnReset()
            {
                SerializeData = ModJson.Clone(modAsset.SerializeData);
            }

            protected override void OnSave()
            {
                // When TSerializeData is a class, the asset and this creator share one object
                // after this line, until the next OnReset.
                modAsset.SerializeData = SerializeData;
                modAsset.SaveSerializeData();
            }
        }
    }

    /// <summary>
    /// 数据文件读出后再转成游戏数据（Data）的资产
    /// </summary>
    public abstract class ModAssetBase<TData, TSerializeData, TMetadata> : ModAssetBase<TSerializeData, TMetadata>
        where TMetadata : ModAssetBasicMetadata, new()
    {
        /// <summary>
        /// Hides the inherited Data, which returns SerializeData; through a base-class reference,
        /// Data still gives the serialized form.
        /// </summary>
        public new TData Data { get; private set; }

        protected override void OnLoad()
        {
            base.OnLoad();
            // Conversion is skipped and Data stays default when no data file was read.
            Data = SerializeData == null ? default : ReadFromSerializeData(SerializeData);
        }

        protected abstract TData ReadFromSerializeData(TSerializeData serializeData);

        /// <summary>
        /// 销毁读出的游戏数据（引擎对象时）并清空
        /// </summary>
        public void DestroyData()
        {
            // Only Unity objects are destroyed; any other value is just dropped when Data is reset
            // to default.
            if (Data is Object unityObject)
            {
                Object.Destroy(unityObject);
            }

            Data = default;
        }
    }
}
