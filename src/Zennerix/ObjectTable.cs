/*
 * Holds serialized name-to-path and name-to-asset lists and answers lookups by name through
 * per-category caches that are built on first use. Path entries are loaded through the framework
 * asset manager the first time they are asked for and then cached. Asset entries go into the cache
 * directly when it is built. Static accessors work on the table at
 * GameAssetManager.Instance.ObjectTable, while the texture, material and shader lookups read the
 * table they are called on. Instance helpers clone prefabs, and UI clones are parented to a given
 * transform or a layer root. Generic helpers that get no key derive one from the type name after
 * its last dot.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Zennerix
{
    /// <summary>
    /// A name and the load path for a prefab. ObjectDict drops the pair if either string is null or
    /// empty.
    /// </summary>
    [System.Serializable]
    public struct ObjectNamePathPair
    {
        public string Name;
        public string Path;
        public ObjectNamePathPair(string name, string path)
        {
            this.Name = name;
            this.Path = path;
        }
    }
    /// <summary>
    /// A name and a direct asset reference. ObjectDict keeps the pair only when the asset is of the
    /// dictionary's object type.
    /// </summary>
    [System.Serializable]
    public struct ObjectNameAssetPair
    {
        public string Name;
        public UnityEngine.Object Asset;
        public ObjectNameAssetPair(string name, UnityEngine.Object asset)
        {
            this.Name = name;
            this.Asset = asset;
        }
    }

    [CreateAssetMenu(menuName = "DataTable/System/ObjectTable")]
    public class ObjectTable : ScriptableObject, FrameworkNs.ConfigNs.IConfig
        , FrameworkNs.ConfigNs.IBeforeBuildConfig
    {
        /// <summary>
        /// Matches the run of non-dot characters at the end of a string, so a type string
        /// "Zennerix.Foo" yields the key "Foo".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^\.]+$");

        private string Resourcespath => "Assets/Resources/";
        private string UIpath => "LoadAsset/UI/";
        private string GameObjectPath => "LoadAsset/GameObject/";

        /// <summary>
        /// The caches are built from these lists on first lookup and are never rebuilt, so later
        /// edits to the lists do not reach an existing cache.
        /// </summary>
        public List<ObjectNamePathPair> GameObjectDatabasePaths=new List<ObjectNamePathPair> ();
        public List<ObjectNamePathPair> UIDatabasePaths= new List<ObjectNamePathPair> ();
        public List<ObjectNameAssetPair> TextureDatabasePaths= new List<ObjectNameAssetPair> ();
        public List<ObjectNameAssetPair> MaterialDatabasePaths = new List<ObjectNameAssetPair>();
        public List<ObjectNameAssetPair> ShaderDatabasePaths = new List<ObjectNameAssetPair>();

        #region 使用对象
        /// <summary>
        /// The dictionary itself caches resolved objects, and namePathDict holds paths that have
        /// not been loaded yet. A name found in neither gives a miss.
        /// </summary>
        private class ObjectDict<TObject> : Dictionary<string, TObject> where TObject : UnityEngine.Object
        {
            private Dictionary<string, string> namePathDict = new Dictionary<string, string>();

            public ObjectDict(List<ObjectNamePathPair> objectPathPaths)
            {
                if (objectPathPaths == null)
                    return;
                foreach (var item in objectPathPaths)
                {
                    // Pairs missing a name or path are skipped. For a duplicate name the later
                    // path overwrites the earlier one.
                    if (!string.IsNullOrEmpty(item.Path) && !string.IsNullOrEmpty(item.Name))
                        this.namePathDict[item.Name] = item.Path;
                }

            }
            public ObjectDict(List<ObjectNameAssetPair> objectNameAssetPairs)
            {
                if (objectNameAssetPairs == null)
                    return;
                foreach (var item in objectNameAssetPairs)
                {
                    // Null assets and assets of another type fail the pattern match and are
                    // skipped. For a duplicate name the later asset wins.
                    if (!string.IsNullOrEmpty(item.Name))
                        if (item.Asset is TObject t)
                            this[item.Name] = t;
                }
            }

            /// <summary>
            /// Checks the cache first, then loads from the stored path and caches the result. A
            /// null load result is cached too, so later calls return null from the cache without
            /// loading again.
            /// </summary>
            public TObject GetObject(string name)
            {
                if (string.IsNullOrEmpty(name))
                    return null;
                if (this.TryGetValue(name, out TObject obj))
                    return obj;
                if (namePathDict.TryGetValue(name, out string path))
                {
                    obj = FrameworkNs.Framework.AssetMgr.LoadAsset<TObject>(path);
                    this[name] = obj;
                }
                return obj;
            }

            /// <summary>
            /// Same lookup as GetObject, but reports success through the UnityEngine.Object bool
            /// conversion, which is false for null or destroyed objects.
            /// </summary>
            public bool TryGetObject(string name, out TObject obj)
            {
                obj = null;
                if (string.IsNullOrEmpty(name))
                    return false;
                if (this.TryGetValue(name, out TObject outObj))
                {
                    obj = outObj;
                    // A cached entry whose object is null or destroyed returns false here, even
                    // though the name is known.
                    return obj;
                }
                if (namePathDict.TryGetValue(name, out string path))
                {
                    outObj = FrameworkNs.Framework.AssetMgr.LoadAsset<TObject>(path);
                    this[name] = outObj;
                    obj = outObj;
                }
                // False when the name is unknown or the load returned nothing usable. A failed
                // load still leaves its entry in the cache.
                return obj;
            }
        }
        /// <summary>
        /// These stay null until the first lookup in their category builds them from the serialized
        /// lists.
        /// </summary>
        private ObjectDict<GameObject> gameObjectDatabase;
        private ObjectDict<GameObject> uIDatabase;
        private ObjectDict<Texture> textureDatabase;
        private ObjectDict<Material> materialDatabase;
        private ObjectDict<Shader> shaderDatabase;
        private ObjectDict<GameObject> audioDatabase;
        #endregion

        /// <summary>
        /// Resolved again on every access, so the static helpers always use whichever table the
        /// asset manager currently holds.
        /// </summary>
        private static ObjectTable instance => GameAssetManager.Instance.ObjectTable;

        /// <summary>
        /// With an empty key the type string is cut to its last dot-separated part. The loop keeps
        /// the final match, so for Zennerix.Foo the key becomes "Foo".
        /// </summary>
        public static T GetGameObjectDataInstanceComponment<T>(string KeyName = "", Transform parent = null)
        {
            if (string.IsNullOrEmpty(KeyName))
            {
                KeyName = typeof(T).ToString();
                foreach (Match item in regex.Matches(KeyName))
                {
                    KeyName = item.Value;
                }
            }
            return GetGameObjectDataInstance(KeyName, parent).GetComponent<T>();
        }

        /// <summary>
        /// Clones the cached prefab under the given parent. instantiateInWorldSpace is passed on to
        /// Instantiate to decide whether the world pose or the local pose is kept.
        /// </summary>
        public static GameObject GetGameObjectDataInstance(string KeyName, Transform parent = null, bool instantiateInWorldSpace = false)
        {
            GameObject gameObject = GetGameObjectData(KeyName);
            if (gameObject == null)
            {
                Debug.LogError("创建失败对象为空:" + KeyName);
                return null;
            }
            return UnityEngine.Object.Instantiate(gameObject, parent, instantiateInWorldSpace);
        }

        /// <summary>
        /// The first call builds the cache from GameObjectDatabasePaths. Unknown keys and failed
        /// loads log an error and return null.
        /// </summary>
        public static GameObject GetGameObjectData(string KeyName)
        {
            if (string.IsNullOrEmpty(KeyName))
                return null;
            if (instance.gameObjectDatabase == null)
            {
                instance.gameObjectDatabase = new ObjectDict<GameObject>(instance.GameObjectDatabasePaths);
            }
            if (!instance.gameObjectDatabase.TryGetObject(KeyName, out GameObject obj))
            {
                Debug.LogError("不存在Key:" + KeyName);
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Derives the key like the game-object variant, clones under a parent or layer, then
        /// resets the clone's local scale to one before fetching the component.
        /// </summary>
        public static T GetUIDataInstanceComponment<T>(string KeyName = "", UILayer layer = UILayer.MiddleUI, Transform parent = null) where T : UnityEngine.Object
        {
            if (string.IsNullOrEmpty(KeyName))
            {
                KeyName = typeof(T).ToString();
                foreach (Match item in regex.Matches(KeyName))
                {
                    KeyName = item.Value;
                }
            }
            var t = GetUIDataInstance(KeyName, layer, parent);
            if (t == null)
                return null;
            t.transform.localScale = Vector3.one;
            return t.GetComponent<T>();
        }

        /// <summary>
        /// Returns the component found on the cached prefab asset itself. No instance is created.
        /// </summary>
        public static T GetUIPrefab<T>(string KeyName = "") where T : UnityEngine.Object
        {
            if (string.IsNullOrEmpty(KeyName))
            {
                KeyName = typeof(T).ToString();
                foreach (Match item in regex.Matches(KeyName))
                {
                    KeyName = item.Value;
                }
            }
            return GetUIData(KeyName).GetComponent<T>();
        }

        /// <summary>
        /// An explicit parent wins. Otherwise the layer transform is used only while DynamicUIRoot
        /// exists, and failing both the clone has no parent.
        /// </summary>
        public static GameObject GetUIDataInstance(string KeyName, UILayer layer = UILayer.MiddleUI, Transform parent = null)
        {
            GameObject uIData = GetUIData(KeyName);
            if (uIData == null)
            {
                Debug.LogError("创建失败对象为空:" + KeyName);
                return null;
            }
            Transform parentNode = null;
            if (parent != null)
                parentNode = parent;
            else if (UIManager.Instance.DynamicUIRoot != null)
                parentNode = UIManager.Instance.GetLayerTransform(layer);

            // worldPositionStays is false, so the clone keeps the prefab's local layout relative
            // to its new parent.
            var instance = UnityEngine.Object.Instantiate(uIData, parentNode, false);
            // Moving the clone to the end of its siblings puts it last in the UI draw order, above
            // earlier siblings.
            instance.transform.SetAsLastSibling();
            return instance;
        }

        public static GameObject GetUIData(string KeyName)
        {
            if (string.IsNullOrEmpty(KeyName))
                return null;
            if (instance.uIDatabase == null)
            {
                instance.uIDatabase = new ObjectDict<GameObject>(instance.UIDatabasePaths);
            }
            if (!instance.uIDatabase.TryGetObject(KeyName, out GameObject obj))
            {
                Debug.LogError("不存在Key:" + KeyName);
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Performs the same lookup as GetUIData, then logs separately when the cached prefab is
        /// null and when it lacks component T, returning null in both cases.
        /// </summary>
        public static T GetUIData<T>(string KeyName) where T : UnityEngine.Component
        {
            if (string.IsNullOrEmpty(KeyName))
                return null;
            if (instance.uIDatabase == null)
            {
                instance.uIDatabase = new ObjectDict<GameObject>(instance.UIDatabasePaths);
            }
            if (!instance.uIDatabase.TryGetObject(KeyName, out GameObject obj))
            {
                Debug.LogError("不存在Key:" + KeyName);
                return null;
            }
            if (obj == null)
            {
                Debug.LogError("指定预制体为null:" + KeyName);
                return null;
            }
            var t = obj.GetComponent<T>();
            if (t == null)
            {
                Debug.LogError("指定预制体上没有指定组件:" + KeyName + " " + typeof(T).Name);
                return null;
            }

            return t;
        }
        /// <summary>
        /// Uses this table's own list rather than the static instance. Asset-list caches hold no
        /// paths, so any name missing from the list is a miss.
        /// </summary>
        public Texture GetTextureData(string KeyName)
        {
            if (string.IsNullOrEmpty(KeyName))
                return null;
            if (this.textureDatabase == null)
            {
                this.textureDatabase = new ObjectDict<Texture>(this.TextureDatabasePaths);
            }
            if (!this.textureDatabase.TryGetObject(KeyName, out Texture obj))
            {
                Debug.LogError("不存在Key:" + KeyName);
                return null;
            }
            return obj;
        }
        public Material GetMaterialData(string KeyName)
        {
            if (string.IsNullOrEmpty(KeyName))
                return null;
            if (this.materialDatabase == null)
            {
                this.materialDatabase = new ObjectDict<Material>(this.MaterialDatabasePaths);
            }
            if (!this.materialDatabase.TryGetObject(KeyName, out Material obj))
            {
                Debug.LogError("不存在Key:" + KeyName);
                return null;
            }
            return obj;
        }

        public Shader GetShaderData(string KeyName)
        {
            if (string.IsNullOrEmpty(KeyName))
                return null;
            if (this.shaderDatabase == null)
            {
                this.shaderDatabase = new ObjectDict<Shader>(this.ShaderDatabasePaths);
            }
            if (!this.shaderDatabase.TryGetObject(KeyName, out Shader obj))
            {
                Debug.LogError("不存在Key:" + KeyName);
                return null;
            }
            return obj;
        }

        /// <summary>
        /// UI 预制体的 Key 名
        /// </summary>
        public static class UIDataSerialNumberTable
        {
            /// <summary>
            /// Key for looking up the service counting tips UI prefab by name.
            /// </summary>
            public const string ServiceCounting_Tipes = "ServiceCountingTips";
        }
    }
}
