// Stand-in for the Unity engine: UnityEngine.GameObject (components, active state, tags, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        // inScene false: an asset (a prefab's object) that gets no messages and is not found in the scene
        internal GameObject(string name, bool inScene)
        {
            base.SetName(name);
            var t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            if (inScene)
            {
                m_Scene = SceneManager.ActiveSceneData;
                m_Scene.roots.Add(t);
            }
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)m_Components[0];
        /// <summary>
        /// Any int is stored in this stub, unlike Unity, which accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any tag is accepted and compared in this stub, with null or empty stored as "Untagged",
        /// whereas Unity rejects tags that are not defined in the tag manager.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public Scene scene => new Scene(m_Scene);

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && m_Scene != null && !m_Destroyed && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);
        // active along its own chain of parents, scene or asset alike (used by the *InChildren/*InParent queries)
        internal bool ActiveChain => m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.ActiveChanged(this, was);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponentInternal(type, true);
        /// <summary>
        /// No check for DisallowMultipleComponent is made here, so a second copy of such a
        /// component is added, where Unity refuses to add it.
        /// </summary>
        internal Component AddComponentInternal(Type type, bool messages)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return ToRectTransform();
            // AddComponent from code adds what the type requires; a copy or a loaded prefab lists all its components itself
            if (messages)
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (req != null && req != type && GetComponent(req) == null && !req.IsAbstract) AddComponentInternal(req, true);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (messages) EngineLoop.ComponentAdded(c);
            return c;
        }
        internal RectTransform ToRectTransform()
        {
            if (transform is RectTransform rt) return rt;
            var old = transform;
            rt = new RectTransform { m_GameObject = this };
            rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent; rt.m_Children.AddRange(old.m_Children);
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            var list = old.Siblings;
            if (list != null) { int i = list.IndexOf(old); if (i >= 0) list[i] = rt; }
            old.m_Destroyed = true;
            m_Components[0] = rt;
            rt.SetLocalPosition(old.m_LocalPosition);
            return rt;
        }

        public T GetComponent<T>() { foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents(Type type, List<Component> results) { results.Clear(); results.AddRange(GetComponents(type)); }

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            var list = new List<GameObject>();
            if (includeInactive || ActiveChain) Collect(list, includeInactive);
            return list;
        }
        internal void Collect(List<GameObject> list, bool includeInactive)
        {
            list.Add(this);
            foreach (var ch in transform.m_Children)
                if (includeInactive || ch.gameObject.m_ActiveSelf) ch.gameObject.Collect(list, includeInactive);
        }
        internal IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.gameObject.ActiveChain) yield return t.gameObject;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var g in Descendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Descendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        // as in the engine, the object the plural search starts on is always searched, active or not
        IEnumerable<GameObject> SearchedInChildren(bool includeInactive) => includeInactive || ActiveChain ? Descendants(includeInactive) : new[] { this };
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SearchedInChildren(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SearchedInChildren(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { foreach (var g in Ancestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => Ancestors(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => Ancestors(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) any |= Messages.Send(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            foreach (var g in Descendants(false).ToArray()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        // ---- destruction ----
        // as the engine does, every component of a destroyed hierarchy gets OnDisable before any of them gets OnDestroy
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) EngineLoop.DisableTree(this);
            DestroyTree();
        }
        void DestroyTree()
        {
            if (m_Destroyed) return;
            foreach (var ch in transform.m_Children.ToArray()) ch.gameObject.DestroyTree();
            foreach (var c in m_Components.ToArray()) EngineLoop.Destroyed(c);
            var t = transform;
            t.Siblings?.Remove(t); t.m_Parent = null;
            foreach (var c in m_Components) c.m_Destroyed = true;
            m_Destroyed = true;
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                bool abs = name.StartsWith("/");
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in EngineLoop.AllRoots())
                {
                    if (root.name != parts[0] || !root.gameObject.activeInHierarchy) continue;
                    var t = parts.Length == 1 ? root : root.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (abs) return null;
            }
            return EngineLoop.AllSceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
        /// a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.AllSceneObjects().Where(g => g.m_Tag == tag && g.activeInHierarchy).ToArray();
    }
}
