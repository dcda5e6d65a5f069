// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes as lists of root objects; loading gives an empty scene on a later frame).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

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
        /// <summary>
        /// In this stub the path is always made from the name under Assets/Scenes, whatever the
        /// scene is; Unity gives the scene's own asset path.
        /// </summary>
        public string path => m_Data == null ? "" : "Assets/Scenes/" + m_Data.name + ".unity";
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        public bool isDirty => false;
        public bool isSubScene => false;
        public int rootCount => m_Data?.roots.Count ?? 0;
        public bool IsValid() => m_Data != null;
        /// <summary>
        /// In this stub an invalid scene gives an empty array and an unloaded scene still gives its
        /// list; Unity throws an ArgumentException for a scene that is not loaded.
        /// </summary>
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
            MoveGameObjectToScene(root, new Scene(s_DontDestroy));
        }

        public static int sceneCount => ActiveSceneData != null ? s_Loaded.Count : 0;
        public static Scene GetActiveScene() => new Scene(ActiveSceneData);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.m_Data == null || !scene.m_Data.isLoaded) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) { var a = ActiveSceneData; return new Scene(s_Loaded.FirstOrDefault(s => s.name == name || s.name == System.IO.Path.GetFileNameWithoutExtension(name ?? ""))); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { var a = ActiveSceneData; return new Scene(s_Loaded.FirstOrDefault(s => s.buildIndex == buildIndex)); }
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
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Load(NameOf(sceneBuildIndex), sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Load(System.IO.Path.GetFileNameWithoutExtension(sceneName ?? ""), IndexOf(sceneName), mode);

        /// <summary>
        /// In this stub any name or index loads, even one outside the build list (build index -1,
        /// or a made-up "Scene" name for an unknown index), and the new scene always starts empty;
        /// Unity logs an error and returns null for a scene that is not in the build settings.
        /// </summary>
        static AsyncOperation Load(string name, int index, LoadSceneMode mode)
        {
            return new AsyncOperation(op =>
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation) return false;
                var d = new SceneData { name = name, buildIndex = index, isLoaded = true };
                if (mode == LoadSceneMode.Single)
                {
                    var previous = s_Active;
                    foreach (var old in s_Loaded.ToArray()) Unload(old);
                    s_Loaded.Add(d);
                    s_Active = d;
                    Time.LevelLoaded();
                    activeSceneChanged?.Invoke(new Scene(previous), new Scene(d));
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
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.m_Data;
            if (d == null || !d.isLoaded || s_Loaded.Count <= 1) return null;
            return new AsyncOperation(op => { if (d.isLoaded) Unload(d); return true; });
        }
    }
}
