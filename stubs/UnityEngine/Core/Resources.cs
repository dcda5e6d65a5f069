// Stand-in for the Unity engine: UnityEngine.Resources and TextAsset, reading plain JSON assets from the Resources/ folder next to the running assembly.
//
// The asset format (files under src/Resources/, copied to <output>/Resources/; a path is given without extension):
//  * A ScriptableObject (or other Object) asset: <path>.json =
//      { "type": "Namespace.TypeName", "name": "optional name", "fields": { "<field>": <value>, ... } }
//  * A prefab: <path>.json = one object node (it holds "components" or "children"):
//      { "name": "Root", "active": true, "tag": "Untagged", "layer": 0,
//        "components": [ { "type": "Namespace.TypeName", "enabled": true, "fields": { ... } }, ... ],
//        "children": [ <node>, ... ] }
//    A component of type "UnityEngine.RectTransform" turns the node's transform into a RectTransform; "UnityEngine.Transform" or
//    "UnityEngine.RectTransform" entries set the transform through property names (localPosition, localEulerAngles, localScale,
//    anchorMin, anchorMax, anchoredPosition, sizeDelta, pivot).
//    A node { "prefab": "Folder/Name", "name": ..., "active": ... } is a nested prefab: that prefab's root node built in place,
//    with the name and active state given; its own references resolve inside it, as in the engine.
//  * "fields" name serialized fields (public or [SerializeField]); a name that is no such field but a writable public property
//    sets the property. Values are read by Newtonsoft.Json into the member's type: Vector3 = {"x":1,"y":2,"z":3},
//    Color = {"r":1,"g":1,"b":1,"a":1}, enums as numbers or names, lists as arrays, [Serializable] classes as objects;
//    a [SerializeReference] or abstract member names its concrete class first: {"$type": "Namespace.Type", ...}.
//  * A member that holds a UnityEngine.Object: null; {"ref": "Child/Grandchild"} = the object at that path in the same prefab
//    ("" = its root), or its component of the member's type; {"asset": "Folder/Name"} or "Folder/Name" = another asset
//    loaded by Resources.Load; {"type": "...", "fields": {...}} = an asset written inline (a sub-asset).
//  * As in the engine, a serialized string, array, list or [Serializable] class of the game's types that the data doesn't give
//    loads empty, not null.
//  * Any other file (.txt, .bytes, .csv, or .json holding neither "type" nor "components"/"children") is a TextAsset,
//    and any file loads as a TextAsset when a TextAsset is asked for.
//  * Missing art (a Sprite or Texture asked for and absent) gives a blank placeholder; any other missing asset gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = Encoding.UTF8.GetBytes(m_Text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => m_Text ??= DecodeText(m_Bytes);
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
        static string DecodeText(byte[] b)
        {
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
            return Encoding.UTF8.GetString(b);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
        internal ResourceRequest(Object asset) : base(op => true) { m_Asset = asset; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, TextAsset> s_Texts = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The Resources folder: next to the running assembly.</summary>
        public static string RootFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            var type = systemTypeInstance ?? typeof(Object);
            // an asset loaded before comes from the caches without searching the folders again ("" = no file needed)
            var file = s_Cache.ContainsKey(path) || type == typeof(TextAsset) && s_Texts.ContainsKey(path) ? "" : FindFile(path, type);
            Object result = null;
            if (file != null)
            {
                try { result = LoadFile(path, file, type); }
                catch (Exception e) { Debug.LogError($"Resources.Load(\"{path}\"): {e.Message}"); }
            }
            if (result == null && (type == typeof(Sprite) || type == typeof(Texture) || type == typeof(Texture2D))) result = Placeholder(path, type);
            return result;
        }

        static string FindFile(string path, Type type)
        {
            string dir = FindFolder(Path.GetDirectoryName(path));
            if (dir == null) return null;
            string name = Path.GetFileName(path);
            var files = Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta")).ToArray();
            if (files.Length == 0) return null;
            if (type == typeof(TextAsset)) return files.FirstOrDefault(f => !f.EndsWith(".json")) ?? files[0];
            return files.FirstOrDefault(f => f.EndsWith(".json")) ?? files[0];
        }

        // a folder under RootFolder, its names matched without regard to case (as on the engine's desktop platforms)
        static string FindFolder(string rel)
        {
            string dir = RootFolder;
            if (!Directory.Exists(dir)) return null;
            foreach (var part in (rel ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }

        static Object LoadFile(string path, string file, Type type)
        {
            if (!s_Cache.TryGetValue(path, out var asset) && type != typeof(TextAsset) && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                var jo = JToken.Parse(File.ReadAllText(file)) as JObject;
                if (jo != null && jo["type"] != null && jo["components"] == null) asset = LoadObject(jo, path);
                else if (jo != null && (jo["components"] != null || jo["children"] != null)) asset = LoadPrefab(jo, path);
            }
            if (asset == null)
            {
                // any other file, plain JSON data included, is a TextAsset
                if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
                if (!s_Texts.TryGetValue(path, out var ta)) s_Texts[path] = ta = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                return ta;
            }
            if (type.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        // an asset of its own type; path null for one written inline in another asset's fields
        internal static Object LoadObject(JObject jo, string path)
        {
            var t = TypeFinder.Find((string)jo["type"]);
            if (t == null || !typeof(Object).IsAssignableFrom(t)) { Debug.LogError($"Resources: unknown asset type {(string)jo["type"]}"); return null; }
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = (string)jo["name"] ?? Path.GetFileName(path ?? t.Name);
            if (path != null) s_Cache[path] = o;
            UnityJson.Populate(o, jo["fields"] as JObject ?? new JObject(), UnityJson.Lenient);
            if (o is ScriptableObject so) ScriptableObject.Created(so);
            return o;
        }

        /// <summary>Builds a prefab asset (not in any scene, no messages) from its JSON node.</summary>
        internal static GameObject LoadPrefab(JObject node, string path)
        {
            var nodes = new List<(JObject, GameObject, GameObject)>();
            var root = BuildNode(node, null, nodes, null);
            if (path != null) s_Cache[path] = root;
            var old = UnityJson.s_PrefabRoot;
            UnityJson.s_PrefabRoot = root;
            try
            {
                foreach (var (n, go, prefabRoot) in nodes)
                {
                    if (!(n["components"] is JArray comps)) continue;
                    UnityJson.s_PrefabRoot = prefabRoot;
                    int i = 1;
                    foreach (JObject c in comps)
                    {
                        var t = TypeFinder.Find((string)c["type"]);
                        if (t == null) continue;
                        Component comp = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : go.m_Components[i++];
                        UnityJson.Populate(comp, c["fields"] as JObject ?? new JObject(), UnityJson.Lenient);
                    }
                }
            }
            finally { UnityJson.s_PrefabRoot = old; }
            return root;
        }

        static GameObject BuildNode(JObject n, Transform parent, List<(JObject, GameObject, GameObject)> nodes, GameObject root)
        {
            if (n["prefab"] != null)
            {
                var file = FindFile(((string)n["prefab"]).Replace('\\', '/').Trim('/'), typeof(GameObject));
                var nested = (JObject)JToken.Parse(File.ReadAllText(file));
                foreach (var key in new[] { "name", "active", "tag", "layer" }) if (n[key] != null) nested[key] = n[key];
                return BuildNode(nested, parent, nodes, null);
            }
            var go = new GameObject((string)n["name"] ?? "GameObject", false);
            go.m_ActiveSelf = (bool?)n["active"] ?? true;
            if (n["tag"] != null) go.tag = (string)n["tag"];
            if (n["layer"] != null) go.layer = (int)n["layer"];
            if (n["components"] is JArray comps)
                foreach (JObject c in comps)
                {
                    var t = TypeFinder.Find((string)c["type"]);
                    if (t == null) { Debug.LogWarning($"Resources: unknown component type {(string)c["type"]}"); continue; }
                    if (t == typeof(RectTransform)) { go.ToRectTransform(); continue; }
                    if (t == typeof(Transform)) continue;
                    var comp = go.AddComponentInternal(t, false);
                    if (t.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().Any(r => r.m_Type0 == typeof(RectTransform) || r.m_Type1 == typeof(RectTransform))) go.ToRectTransform();
                    if (comp is Behaviour b && c["enabled"] != null) b.m_Enabled = (bool)c["enabled"];
                }
            if (parent != null) { go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
            root ??= go;
            nodes.Add((n, go, root));
            if (n["children"] is JArray ch) foreach (JObject c in ch) BuildNode(c, go.transform, nodes, root);
            return go;
        }

        static Object Placeholder(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (s_Cache.TryGetValue(key, out var o)) return o;
            var tex = new Texture2D(4, 4);
            o = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) : tex;
            o.name = Path.GetFileName(path);
            return s_Cache[key] = o;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            string dir = FindFolder(path);
            var result = new List<Object>();
            if (dir != null)
            {
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var rel = Path.GetRelativePath(RootFolder, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    var o = Load(rel, systemTypeInstance);
                    if (o != null && !result.Contains(o)) result.Add(o);
                }
            }
            else { var o = Load(path, systemTypeInstance); if (o != null) result.Add(o); }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => new ResourceRequest(Load(path));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load(path, typeof(T)));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in s_Cache.Where(p => p.Value == (object)assetToUnload).Select(p => p.Key).ToList()) s_Cache.Remove(k);
            foreach (var k in s_Texts.Where(p => p.Value == (object)assetToUnload).Select(p => p.Key).ToList()) s_Texts.Remove(k);
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(op => true);
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.AllLive(true).Concat(s_Cache.Values).Where(type.IsInstanceOfType).Distinct().ToArray();
    }
}
