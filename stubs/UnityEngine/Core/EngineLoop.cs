// Stand-in for the Unity engine: the frame loop that the host drives (EngineLoop.Step), and the messages it sends (Awake, OnEnable, Start, Update...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine: one call of Step runs one frame, in the engine's order: the objects given to Destroy
    /// between two frames go; Time advances; the input update (devices' presses and releases); Start for behaviours
    /// not started yet; FixedUpdate (and WaitForFixedUpdate) as many fixed steps as fit; Update; Invoke timers; coroutines
    /// (null, WaitForSeconds, WaitUntil...); scene loads and other AsyncOperations; LateUpdate; WaitForEndOfFrame; then the
    /// objects given to Destroy. Awake/OnEnable/OnDisable/OnDestroy are sent when they happen (AddComponent, SetActive...).
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<Behaviour> s_Live = new List<Behaviour>();
        static bool s_Sorted = true;
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static float s_FixedAccumulator;

        /// <summary>True once Application.Quit was called: the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>The scene names of the "build settings", by build index (the host may fill it).</summary>
        public static readonly List<string> BuildScenes = new List<string>();

        /// <summary>Runs one frame of deltaTime seconds (unscaled; not capped, so Step(5) advances Time.time by 5 x timeScale).</summary>
        public static void Step(float deltaTime)
        {
            // what a caller gave to Destroy between two frames is gone before this frame's scripts run, as the engine ends
            // the frame in which it was destroyed: it gets no further Update
            ProcessDestroys();
            Time.BeginFrame(deltaTime);
            // What a caller changed between two frames is laid out before this frame's scripts run, as the engine
            // lays out what a frame's input changed at that frame's end.
            UI.CanvasUpdateRegistry.PerformUpdate();
            InputSystem.InputSystem.Update();
            RunStarts();
            float fdt = Time.fixedDeltaTime;
            if (fdt > 0f)
            {
                s_FixedAccumulator += Time.deltaTime;
                int steps = 0, max = Math.Max(1, (int)(Time.maximumDeltaTime / fdt));
                while (s_FixedAccumulator >= fdt && steps++ < max)
                {
                    s_FixedAccumulator -= fdt;
                    Time.inFixedTimeStep = true;
                    Time.fixedTime += fdt;
                    RunPhase(m => m.FixedUpdate);
                    Time.inFixedTimeStep = false;
                    Coroutines.Resume(Coroutines.Phase.Fixed);
                }
                if (s_FixedAccumulator > fdt) s_FixedAccumulator = 0f;
            }
            RunStarts();
            RunPhase(m => m.Update);
            Invokes.Run();
            Coroutines.Resume(Coroutines.Phase.Frame);
            foreach (var op in s_Operations.ToArray()) if (op.Tick()) s_Operations.Remove(op);
            RunPhase(m => m.LateUpdate);
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
        }

        // Start, once, before a live behaviour's first FixedUpdate/Update
        static void RunStarts()
        {
            foreach (var b in Snapshot())
            {
                if (!b.m_Live || b.m_Started || b.m_Destroyed) continue;
                b.m_Started = true;
                var mi = Messages.Of(b.GetType()).Start;
                if (mi != null) Messages.Call(b, mi);
            }
        }

        /// <summary>Raises SceneManager.sceneLoaded for the active scene once the host has built it (as the engine does for the first scene).</summary>
        public static void RaiseSceneLoaded() => SceneManager.RaiseLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);

        /// <summary>Sends OnApplicationQuit to the live behaviours (the host calls it once at the end).</summary>
        public static void Shutdown()
        {
            foreach (var b in Snapshot())
            {
                var mi = Messages.Of(b.GetType()).OnApplicationQuit;
                if (mi != null && !b.m_Destroyed) Messages.Call(b, mi);
            }
        }

        static Behaviour[] Snapshot()
        {
            if (!s_Sorted)
            {
                var sorted = s_Live.OrderBy(b => Messages.Of(b.GetType()).Order).ThenBy(b => b.m_InstanceID).ToList();
                s_Live.Clear(); s_Live.AddRange(sorted); s_Sorted = true;
            }
            return s_Live.ToArray();
        }
        static void RunPhase(Func<MessageSet, MethodInfo> pick)
        {
            foreach (var b in Snapshot())
            {
                if (!b.m_Live || !b.m_Started || b.m_Destroyed) continue;
                var mi = pick(Messages.Of(b.GetType()));
                if (mi != null) Messages.Call(b, mi);
            }
        }

        internal static void AddOperation(AsyncOperation op) { s_Operations.Add(op); }

        // ---- destruction at the end of the frame ----
        internal static void QueueDestroy(Object obj, float t)
        {
            if (t <= 0f && (obj is ScriptableObject || !(obj is GameObject || obj is Component))) { obj.DestroyNow(); return; }
            s_PendingDestroy.Add((obj, Time.time + t));
        }
        static void ProcessDestroys()
        {
            var due = s_PendingDestroy.Where(p => p.time <= Time.time).ToList();
            s_PendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var p in due) if (!p.obj.m_Destroyed) p.obj.DestroyNow();
        }

        // ---- activation ----
        internal static void ComponentAdded(Component c)
        {
            if (c.m_GameObject.activeInHierarchy) WakeUp(c);
        }
        // go's activeInHierarchy may have changed (SetActive, SetParent, Instantiate): send Awake/OnEnable or OnDisable down the tree
        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            if (now)
            {
                foreach (var g in go.Descendants(false).ToArray())
                    foreach (var c in g.m_Components.ToArray())
                        if (g.activeInHierarchy) WakeUp(c);
            }
            else DisableTree(go);
        }
        // the active part of a hierarchy that is turned off or destroyed: OnDisable on each behaviour, its coroutines stopped
        internal static void DisableTree(GameObject go)
        {
            var tree = new List<GameObject>();
            go.Collect(tree, false);
            foreach (var g in tree)
                foreach (var c in g.m_Components.ToArray())
                {
                    Deactivate(c);
                    if (c is MonoBehaviour mb) Coroutines.Stop(mb, co => true);
                }
        }
        static void WakeUp(Component c)
        {
            if (!(c is Behaviour b) || b.m_Destroyed) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Live.Add(b); s_Sorted = false;
                var aw = Messages.Of(b.GetType()).Awake;
                if (aw != null) Messages.Call(b, aw);
            }
            if (b.m_Enabled) Activate(b);
        }
        internal static void Activate(Behaviour b)
        {
            if (!b.m_Awoken) { WakeUp(b); return; }
            if (b.m_Live || b.m_Destroyed || !b.m_Enabled || !b.m_GameObject.activeInHierarchy) return;
            b.m_Live = true;
            var mi = Messages.Of(b.GetType()).OnEnable;
            if (mi != null) Messages.Call(b, mi);
        }
        internal static void Deactivate(Component c)
        {
            if (!(c is Behaviour b) || !b.m_Live) return;
            b.m_Live = false;
            var mi = Messages.Of(b.GetType()).OnDisable;
            if (mi != null) Messages.Call(b, mi);
        }
        internal static void Destroyed(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (b is MonoBehaviour mb) { Coroutines.Stop(mb, co => true); Invokes.Cancel(mb); }
            if (!b.m_Awoken) return;
            var mi = Messages.Of(b.GetType()).OnDestroy;
            if (mi != null) Messages.Call(b, mi);
            s_Live.RemoveAt(s_Live.FindIndex(x => ReferenceEquals(x, b))); // by identity: a game class may override Equals
        }

        // ---- the objects of the loaded scenes ----
        internal static IEnumerable<Transform> AllRoots() => SceneManager.LoadedScenes().SelectMany(s => s.roots.ToArray());
        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (var r in AllRoots().ToArray())
                foreach (var g in r.gameObject.Descendants(true)) yield return g;
        }
    }

    internal sealed class MessageSet
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        public int Order;
    }

    /// <summary>Message methods (public or private, in the class or its bases), found once per type.</summary>
    internal static class Messages
    {
        static readonly Dictionary<Type, MessageSet> s_Cache = new Dictionary<Type, MessageSet>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Named = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MessageSet Of(Type t)
        {
            if (s_Cache.TryGetValue(t, out var m)) return m;
            m = new MessageSet
            {
                Awake = Find(t, "Awake", false), OnEnable = Find(t, "OnEnable", false), Start = Find(t, "Start", false),
                Update = Find(t, "Update", false), LateUpdate = Find(t, "LateUpdate", false), FixedUpdate = Find(t, "FixedUpdate", false),
                OnDisable = Find(t, "OnDisable", false), OnDestroy = Find(t, "OnDestroy", false), OnApplicationQuit = Find(t, "OnApplicationQuit", false),
                Order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
            };
            s_Cache[t] = m;
            return m;
        }

        internal static MethodInfo Find(Type t, string name, bool oneArg)
        {
            var key = (t, name, oneArg ? 1 : 0);
            if (s_Named.TryGetValue(key, out var found)) return found;
            for (var c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(Behaviour) && c != typeof(Component) && c != typeof(ScriptableObject) && c != typeof(Object); c = c.BaseType)
            {
                foreach (var mi in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == (oneArg ? 1 : 0)) { found = mi; break; }
                if (found != null) break;
            }
            s_Named[key] = found;
            return found;
        }

        internal static void Call(Object target, MethodInfo mi, object[] args = null)
        {
            try
            {
                var r = mi.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // SendMessage: a method of that name with no argument or one
        internal static bool Send(MonoBehaviour mb, string name, object value)
        {
            var mi = Find(mb.GetType(), name, true) ?? Find(mb.GetType(), name, false);
            if (mi == null) return false;
            Call(mb, mi, mi.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }

        internal static void SendToObject(GameObject g, string name)
        {
            foreach (var c in g.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Live) { var mi = Find(mb.GetType(), name, false); if (mi != null) Call(mb, mi); }
        }
    }

    /// <summary>Invoke timers, run after Update.</summary>
    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour mb; public string name; public float time; public bool dead; }
        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string name, float delay)
        {
            s_Entries.Add(new Entry { mb = mb, name = name, time = Time.time + delay });
        }
        internal static void Cancel(MonoBehaviour mb)
        {
            foreach (var e in s_Entries) if (e.mb == (object)mb) e.dead = true;
            s_Entries.RemoveAll(e => e.dead);
        }
        internal static void Run()
        {
            foreach (var e in s_Entries.ToArray())
            {
                if (e.dead || e.time > Time.time) continue;
                if (e.mb.m_Destroyed) { e.dead = true; continue; }
                e.dead = true;
                var mi = Messages.Find(e.mb.GetType(), e.name, false);
                if (mi != null) Messages.Call(e.mb, mi);
                else Debug.LogError($"Trying to Invoke method: {e.mb.GetType().Name}.{e.name} couldn't be called.");
            }
            s_Entries.RemoveAll(e => e.dead);
        }
    }
}
