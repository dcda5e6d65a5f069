// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes as lists of root objects; loading gives an empty scene on a later frame).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }
    [Flags] public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }
    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }

    internal sealed class SceneData
    {
        static int s_NextHandle;
        public readonly int handle = ++s_NextHandle;
        public string name;
        public int buildIndex;
        public bool isLoaded;
        public readonly List<Transform> roots = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public int handle => m_Data?.handle ?? 0;
        public string name { get => m_Data?.name; set { if (m_Data != null) m_Data.name = value; } }
        public string path => m_Data == null ? "" : "Assets/Scenes/" + m_Data.name + ".unity";
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        public bool isDirty => false;
        public bool isSubScene => false;
        public int rootCount => m_Data?.roots.Count ?? 0;
        public bool IsValid() => m_Data != null;
        public GameObject[] GetRootGameObjects() => m_Data == null ? new GameObject[0] : m_Data.roots.Select(t => t.gameObject).ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public bool Equals(Scene other) => m_Data == other.m_Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
        internal static SceneData ActiveSceneData
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = new SceneData { name = EngineLoop.BuildScenes.Count > 0 ? EngineLoop.BuildScenes[0] : "Main", buildIndex = 0, isLoaded = true };
                    s_Loaded.Add(s_Active);
                }
                return s_Active;
            }
        }
        internal static IEnumerable<SceneData> LoadedScenes()
        {
            var a = ActiveSceneData;
            foreach (var s in s_Loaded.ToArray()) yield return s;
            if (s_DontDestroy != null) yield return s_DontDestroy;
        }
        internal static void MoveToDontDestroy(GameObject root)
        {
            if (root.m_Scene == null) return;
            s_DontDestroy ??= new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            if (root.m_Scene == s_DontDestroy) return;
            root.m_Scene.roots.Remove(root.transform);
            root.transform.SetSceneRecursive(s_DontDestroy);
            s_DontDestroy.roots.Add(root.transform);
        }

        public static int sceneCount => ActiveSceneData != null ? s_Loaded.Count : 0;
        public static int loadedSceneCount => s_Loaded.Count(s => s.isLoaded);
        public static int sceneCountInBuildSettings => EngineLoop.BuildScenes.Count;
        public static Scene GetActiveScene() => new Scene(ActiveSceneData);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !scene.m_Data.isLoaded) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { var a = ActiveSceneData; return new Scene(s_Loaded[index]); }
        public static Scene GetSceneByName(string name) { var a = ActiveSceneData; return new Scene(s_Loaded.FirstOrDefault(s => s.name == name || s.name == System.IO.Path.GetFileNameWithoutExtension(name ?? ""))); }
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(System.IO.Path.GetFileNameWithoutExtension(scenePath ?? ""));
        public static Scene GetSceneByBuildIndex(int buildIndex) { var a = ActiveSceneData; return new Scene(s_Loaded.FirstOrDefault(s => s.buildIndex == buildIndex)); }
        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, new CreateSceneParameters());
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            var a = ActiveSceneData;
            var d = new SceneData { name = sceneName, buildIndex = -1, isLoaded = true };
            s_Loaded.Add(d);
            return new Scene(d);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || scene.m_Data == null || go.transform.m_Parent != null || go.m_Scene == scene.m_Data) return;
            go.m_Scene?.roots.Remove(go.transform);
            go.transform.SetSceneRecursive(scene.m_Data);
            scene.m_Data.roots.Add(go.transform);
        }

        static string NameOf(int index) => index >= 0 && index < EngineLoop.BuildScenes.Count ? EngineLoop.BuildScenes[index] : "Scene" + index;
        static int IndexOf(string name) { name = System.IO.Path.GetFileNameWithoutExtension(name ?? ""); return EngineLoop.BuildScenes.IndexOf(name); }

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadSceneAsync(sceneName, parameters.loadSceneMode); return default; }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Load(NameOf(sceneBuildIndex), sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(System.IO.Path.GetFileNameWithoutExtension(sceneName ?? ""), IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => LoadSceneAsync(sceneBuildIndex, parameters.loadSceneMode);

        static AsyncOperation Load(string name, int index, LoadSceneMode mode)
        {
            return new AsyncOperation(op =>
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation) return false;
                var d = new SceneData { name = name, buildIndex = index, isLoaded = true };
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var old in s_Loaded.ToArray()) Unload(old);
                    s_Loaded.Add(d);
                    s_Active = d;
                    Time.LevelLoaded();
                }
                else s_Loaded.Add(d);
                sceneLoaded?.Invoke(new Scene(d), mode);
                return true;
            });
        }

        static void Unload(SceneData d)
        {
            foreach (var r in d.roots.ToArray()) r.gameObject.DestroyNow();
            d.isLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d) s_Active = s_Loaded.FirstOrDefault() ?? s_Active;
            sceneUnloaded?.Invoke(new Scene(d));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var d = scene.m_Data;
            if (d == null || !d.isLoaded || s_Loaded.Count <= 1) return null;
            return new AsyncOperation(op => { if (d.isLoaded) Unload(d); return true; });
        }
        [Obsolete] public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.IsValid()) return false; Unload(s.m_Data); return true; }
        [Obsolete] public static bool UnloadScene(int index) { var s = GetSceneByBuildIndex(index); if (!s.IsValid()) return false; Unload(s.m_Data); return true; }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => buildIndex >= 0 && buildIndex < EngineLoop.BuildScenes.Count ? "Assets/Scenes/" + EngineLoop.BuildScenes[buildIndex] + ".unity" : "";
        public static int GetBuildIndexByScenePath(string scenePath) => EngineLoop.BuildScenes.IndexOf(System.IO.Path.GetFileNameWithoutExtension(scenePath ?? ""));
    }
}
