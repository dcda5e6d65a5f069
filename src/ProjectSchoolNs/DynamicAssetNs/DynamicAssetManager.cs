/*
 * Loads PNG files from disk into cached textures, packs them into named sprite atlases, and tracks
 * generated Unity objects in providers that destroy them on release. Textures are cached by file
 * path and atlases by name, and Clean destroys both together. DynamicAtlasSelecter is the
 * serializable front end: its atlas path is both the atlas name and a folder under
 * StreamingAssets. On first use it builds or reuses that atlas and picks sprites from it by file
 * name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrameworkNs.PoolNs;
using UnityEngine;

namespace ProjectSchoolNs.DynamicAssetNs
{
    public class DynamicAssetManager : FrameworkNs.Singleton<DynamicAssetManager>
    {
        /// <summary>
        /// Cache keyed by the exact path string, so two spellings of one file load it twice.
        /// </summary>
        private Dictionary<string, DynamicAsset> dynamicAssets = new Dictionary<string, DynamicAsset>();
        private Dictionary<string, DynamicAtlas> dynamicAtlasMap = new Dictionary<string, DynamicAtlas>();
        private List<IDynamicAssetProvider> dynamicAssetProviders = new List<IDynamicAssetProvider>();
        private readonly IDynamicAssetProvider globalDynamicAssetProvider = new DynamicAssetProvider(16);
        /// <summary>
        /// Extra file paths per category; the category is matched against a folder's last path
        /// segment when an atlas is built from that folder.
        /// </summary>
        private readonly Dictionary<string, List<string>> exAssets = new Dictionary<string, List<string>>();
        public IDynamicAssetProvider GlobalDynamicAssetProvider => globalDynamicAssetProvider;

        protected override void OnCreateInstance()
        {
            base.OnCreateInstance();
            // Listing the global provider from the start means ReleaseAllDynamicAssetProvider
            // releases it as well.
            dynamicAssetProviders.Add(globalDynamicAssetProvider);
        }

        public void RegisterPaths(string category, IEnumerable<string> paths)
        {
            if (!exAssets.TryGetValue(category, out var list))
            {
                list = new List<string>();
                exAssets[category] = list;
            }

            list.AddRange(paths);
        }

        public void UnregisterPaths(string category, IEnumerable<string> paths)
        {
            if (!exAssets.TryGetValue(category, out var list))
            {
                return;
            }

            foreach (var p in paths)
            {
                // List.Remove drops only the first copy, so a path registered twice needs two
                // removals.
                list.Remove(p);
            }
        }

        public void Clean()
        {
            // Atlas textures and sprites go first, then the cached source textures; afterwards
            // every path is read from disk again and any atlas name can be reused.
            foreach (var (_, dynamicAtlas) in dynamicAtlasMap)
            {
                Object.DestroyImmediate(dynamicAtlas.Texture2D);
                if (dynamicAtlas.Sprites != null)
                {
                    foreach (var sprite in dynamicAtlas.Sprites)
                    {
                        Object.DestroyImmediate(sprite);
                    }
                }
            }

            dynamicAtlasMap.Clear();
            foreach (var (_, dynamicAsset) in dynamicAssets)
            {
                dynamicAsset.Release();
            }

            dynamicAssets.Clear();
        }

        public bool TryGetDynamicAtlas(string name, out DynamicAtlas dynamicAtlas)
        {
            // Null or empty names return false before the lookup, since a null key would make the
            // dictionary throw.
            if (string.IsNullOrEmpty(name))
            {
                dynamicAtlas = null;
                return false;
            }
            return dynamicAtlasMap.TryGetValue(name, out dynamicAtlas);
        }

        public DynamicTexture2D LoadTexture2D(string filePath)
        {
            // The file check comes before the cache, so a cached file that has since been deleted
            // yields null.
            if (!File.Exists(filePath))
            {
                return null;
            }

            if (dynamicAssets.TryGetValue(filePath, out var value))
            {
                return value as DynamicTexture2D;
            }

            var fileData = File.ReadAllBytes(filePath);
            var dynamicTexture2D = new DynamicTexture2D();
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            dynamicTexture2D.Path = filePath;
            // Starts as 0 by 0; LoadImage replaces the size and pixels with the decoded image.
            dynamicTexture2D.Texture2D = new Texture2D(0, 0);
            // The file name without extension becomes the sprite name in atlases, so icon.png is
            // found as icon.
            dynamicTexture2D.Texture2D.name = fileName;
            dynamicTexture2D.Texture2D.LoadImage(fileData);
            dynamicAssets[filePath] = dynamicTexture2D;
            return dynamicTexture2D;
        }


        public DynamicAtlas
            CreateDynamicAtlasByFolder(string name, string folder)
        {
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("创建了名称为空的动态图集");
                return null;
            }

            if (dynamicAtlasMap.ContainsKey(name))
            {
                Debug.LogError("创建了相同名称的动态图集");
                return null;
            }

            if (!Directory.Exists(folder))
            {
                Debug.LogError($"没有找到指定文件夹:{folder}");
                return null;
            }

            using var dynamicTexture2Ds =
                CollectionPool.GetCollectionScope<List<DynamicTexture2D>>();
            // Every PNG below the folder, subfolders included, loads through the cache.
            foreach (var path in Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories))
            {
                var dynamicTexture2D = LoadTexture2D(path);
                if (dynamicTexture2D != null)
                {
                    dynamicTexture2Ds.Collection.Add(dynamicTexture2D);
                }
            }
            // The set drops repeats within the registered list, which may hold duplicates.
            using var fromHashSetPool = CollectionPool.GetHashSetScope<string>(out var hashSet);
            // Path.GetFileName takes the last segment, so a folder ending in Icons picks up the
            // paths registered under Icons.
            if (exAssets.TryGetValue(Path.GetFileName(folder), out var list))
            {
                foreach (var path in list)
                {
                    if (hashSet.Add(path))
                    {
                        var dynamicTexture2D = LoadTexture2D(path);
                        if (dynamicTexture2D != null)
                        {
                            dynamicTexture2Ds.Collection.Add(dynamicTexture2D);
                        }
                    }
                }
            }
            // Both pooled collections return to the pool when this method exits, after
            // CreateDynamicAtlas has copied the textures into an array.
            return CreateDynamicAtlas(name, dynamicTexture2Ds.Collection);
        }


        public DynamicAtlas CreateDynamicAtlas(string name, IList<DynamicTexture2D> dynamicTexture2Ds)
        {
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("创建了名称为空的动态图集");
                return null;
            }

            if (dynamicAtlasMap.ContainsKey(name))
            {
                Debug.LogError("创建了相同名称的动态图集");
                return null;
            }

            var dynamicAtlas = new DynamicAtlas();
            dynamicAtlas.Name = name;
            // The atlas is registered before packing, so the name is taken from here on.
            dynamicAtlasMap[name] = dynamicAtlas;
            // Starts at the maximum size; PackTextures resizes it to fit the packed images, up to
            // 8192 per side.
            dynamicAtlas.Texture2D = new Texture2D(altasMaxSize, altasMaxSize);
            dynamicAtlas.Texture2D.filterMode = FilterMode.Point;
            dynamicAtlas.Texture2D.wrapMode = TextureWrapMode.Clamp;
            var texture2Ds = System.Linq.Enumerable.Select(dynamicTexture2Ds, tmp => tmp.Texture2D).ToArray();
            // Padding is 2 pixels, and the returned rects are fractions of the atlas size in the
            // same order as the input textures.
            var rects = dynamicAtlas.Texture2D.PackTextures(texture2Ds, 2,
                altasMaxSize);
            var width = dynamicAtlas.Texture2D.width;
            var height = dynamicAtlas.Texture2D.height;
            for (var i = 0; i < rects.Length; i++)
            {
                var texture = texture2Ds[i];
                var rect = rects[i];
                // Turns fractions into pixels: an x of 0.25 in a 2048-wide atlas becomes 512.
                rect.x *= width;
                rect.y *= height;
                rect.width *= width;
                rect.height *= height;
                var sprite = Sprite.Create(dynamicAtlas.Texture2D, rect, new Vector2(0.5f, 0.5f));
                sprite.name = texture.name;
                dynamicAtlas.Sprites.Add(sprite);
            }

            return dynamicAtlas;
        }

        public IDynamicAssetProvider TakeDynamicAssetProvider(int capacity = 16)
        {
            var dynamicAssetProvider = new DynamicAssetProvider(capacity);
            this.dynamicAssetProviders.Add(dynamicAssetProvider);
            return dynamicAssetProvider;
        }

        public void RecycleDynamicAssetProvider(ref IDynamicAssetProvider dynamicAssetProvider)
        {
            if (dynamicAssetProvider == null)
            {
                return;
            }

            // Removes the provider from the list, destroys everything it holds and clears the
            // caller's reference.
            this.dynamicAssetProviders.Remove(dynamicAssetProvider);
            dynamicAssetProvider.ReleaseAll();
            dynamicAssetProvider = null;
        }

        public void ReleaseAllDynamicAssetProvider()
        {
            // Every listed provider is released, the global one included, and the list is then
            // reset to the global one alone.
            foreach (var dynamicAssetProvider in dynamicAssetProviders)
            {
                dynamicAssetProvider.ReleaseAll();
            }

            this.dynamicAssetProviders.Clear();
            this.dynamicAssetProviders.Add(globalDynamicAssetProvider);
        }

        /// <summary>
        /// Owns a set of Unity objects and destroys them on release; passing true to
        /// DestroyImmediate lets it destroy assets as well as scene objects.
        /// </summary>
        private class DynamicAssetProvider : IDynamicAssetProvider
        {
            private HashSet<Object> assets;

            public DynamicAssetProvider(int capacity)
            {
                assets = new HashSet<Object>(capacity);
            }

            public Mesh NewMesh()
            {
                var mesh = new Mesh();
                mesh.name = nameof(DynamicAssetManager);
                assets.Add(mesh);
                return mesh;
            }

            public bool Register(Object asset)
            {
                // Unity's bool check rejects null and already destroyed objects, and a repeat
                // registration returns false.
                if (!asset)
                {
                    return false;
                }

                return assets.Add(asset);
            }

            public bool Unregister(Object asset)
            {
                // A plain reference test, so an object destroyed elsewhere can still be taken out
                // of the set.
                if (asset is null)
                {
                    return false;
                }

                return assets.Remove(asset);
            }

            public void Release(ref Object asset)
            {
                if (asset is not null)
                {
                    assets.Remove(asset);
                }

                if (asset)
                {
                    Object.DestroyImmediate(asset, true);
                }

                asset = null;
            }

            public void Release<T>() where T : Object
            {
                var clean = false;
                foreach (var asset in assets)
                {
                    if (!asset)
                    {
                        clean = true;
                        continue;
                    }

                    if (asset is T)
                    {
                        Object.DestroyImmediate(asset, true);
                        clean = true;
                    }
                }

                // Removal waits until after the loop because a HashSet cannot change while it is
                // enumerated; RemoveWhere then drops every dead entry, including the ones just
                // destroyed.
                if (clean)
                {
                    assets.RemoveWhere(t => !t);
                }
            }

            public void ReleaseAll()
            {
                foreach (var asset in assets)
                {
                    if (asset)
                    {
                        Object.DestroyImmediate(asset, true);
                    }
                }

                assets.Clear();
            }
        }

        private const int altasMaxSize = 8192;
    }


    /// <summary>
    /// 动态资源
    /// </summary>
    public class DynamicAsset
    {
        public string Path;

        public virtual void Release()
        {
        }
    }

    public class DynamicTexture2D : DynamicAsset
    {
        public Texture2D Texture2D;

        /// <summary>
        /// Destroys the loaded texture; the manager drops the cache entry itself in Clean.
        /// </summary>
        public override void Release()
        {
            base.Release();
            GameObject.DestroyImmediate(Texture2D);
        }
    }

    public class DynamicAtlas
    {
        public string Name;
        public Texture2D Texture2D;

        /// <summary>
        /// Filled in packing order, so an index matches the position of its source texture.
        /// </summary>
        public readonly List<Sprite> Sprites = new List<Sprite>();
        public Dictionary<string, Sprite> spritesLink = null;
    }


    /// <summary>
    /// Serialized handle to one atlas and one icon in it; both are resolved on first use and cached
    /// in the fields below.
    /// </summary>
    [System.Serializable]
    public class DynamicAtlasSelecter
    {
        [SerializeField]
        private string iconName;
        [SerializeField]
        private string atlaspath;

        /// <summary>
        /// The atlas path also serves as the atlas name, so selecters with the same path share one
        /// atlas built from this folder.
        /// </summary>
        private string classIconFolder => Path.Combine(Application.streamingAssetsPath, atlaspath);
        public List<Sprite> spriteList => dynamicAtlas?.Sprites;

        public Dictionary<string, Sprite> spritesLink => dynamicAtlas?.spritesLink;

        private bool isLoaded;
        private DynamicAtlas dynamicAtlas;

        private bool isLoadedIcon;
        private Sprite icon;

        public string IconName => iconName;

        public Texture2D Texture2D
        {
            get
            {
                if (!isLoaded)
                {
                    LoadAtlas();
                }
                return dynamicAtlas?.Texture2D;
            }
        }

        public string AtlasPath
        {
            get => atlaspath;
            set
            {
                // Setting the path drops the cached atlas and icon so the next access resolves
                // both again; the old atlas stays registered in the manager.
                atlaspath = value;

                dynamicAtlas = null;
                isLoaded = false;
                icon = null;
                isLoadedIcon = false;
            }
        }

        /// <summary>
        /// 图标
        /// </summary>
        public Sprite Icon
        {
            get
            {
                if (!isLoadedIcon)
                {
                    LoadIcon();
                }
                return icon;
            }
        }

        public Vector4 IconRect
        {
            get
            {
                var currentIcon = Icon;
                if (currentIcon != null)
                {
                    return currentIcon.rect.ToVector4();
                }
                return Vector4.zero;
            }
        }

        public DynamicAtlasSelecter()
        {
        }

        public DynamicAtlasSelecter(string iconName, string atlaspath)
        {
            this.iconName = iconName;
            this.atlaspath = atlaspath;
        }

        private void LoadAtlas()
        {
            if (isLoaded)
            {
                return;
            }
            // An empty path returns before isLoaded is set, so each later access checks again.
            if (string.IsNullOrEmpty(atlaspath))
            {
                return;
            }

            if (!DynamicAssetManager.Instance.TryGetDynamicAtlas(atlaspath, out dynamicAtlas))
            {
                dynamicAtlas = DynamicAssetManager.Instance.CreateDynamicAtlasByFolder(atlaspath, classIconFolder);
            }
            // Marked loaded even when creation returned null, so it is not retried until AtlasPath
            // is set.
            isLoaded = true;
        }

        private void LoadIcon()
        {
            if (isLoadedIcon)
            {
                return;
            }

            icon = GetIconByName(this.iconName);
            // An unmatched name falls back to the atlas's first sprite.
            if (icon == null)
            {
                if(dynamicAtlas?.Sprites.Count>0)
                {
                    icon = dynamicAtlas.Sprites[0];
                }
            }
            isLoadedIcon = true;
        }

        public void SetIcon(string iconName)
        {
            LoadAtlas();
            var tempIcon = GetIconByName(iconName);
            // An unknown name leaves the current icon and name unchanged.
            if (tempIcon == null)
            {
                return;
            }

            isLoadedIcon = true;
            icon = tempIcon;
            this.iconName = iconName;
        }

        public Sprite GetRandomIcon()
        {
            LoadAtlas();
            if (dynamicAtlas == null)
            {
                return null;
            }

            if (dynamicAtlas.Sprites.Count <= 0)
            {
                return null;
            }

            // The int overload of Random.Range excludes its upper bound, so the index runs from 0
            // to Count minus 1.
            return dynamicAtlas.Sprites[UnityEngine.Random.Range(0, dynamicAtlas.Sprites.Count)];
        }

        public Sprite GetIconByName(string name)
        {
            LoadAtlas();
            if (dynamicAtlas == null)
            {
                return null;
            }

            // Linear search; if files in different subfolders share a name, the one packed first
            // wins.
            for (int i = 0; i < dynamicAtlas.Sprites.Count; i++)
            {
                if (dynamicAtlas.Sprites[i].name == name)
                {
                    return dynamicAtlas.Sprites[i];
                }
            }
            return null;
        }
    }
}
