// Stand-in for the Unity engine: Instantiate as a deep copy (objects, children, components and their serialized fields, references inside the copy pointing into the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Which fields the engine serializes: public or [SerializeField]/[SerializeReference], not static, readonly or [NonSerialized].</summary>
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_Copied = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true) || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute"));

        /// <summary>The serialized fields of a type and its bases (the bases' first).</summary>
        internal static FieldInfo[] Of(Type t)
        {
            lock (s_Serialized)
            {
                if (s_Serialized.TryGetValue(t, out var r)) return r;
                var list = new List<FieldInfo>();
                for (var c = t; c != null && c != typeof(object) && c != typeof(ValueType) && !IsCore(c); c = c.BaseType)
                    list.InsertRange(0, c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
                return s_Serialized[t] = list.ToArray();
            }
        }

        /// <summary>The fields Instantiate copies: the serialized ones, and for the engine stand-in's own classes all their state.</summary>
        internal static FieldInfo[] ForCopy(Type t)
        {
            lock (s_Copied)
            {
                if (s_Copied.TryGetValue(t, out var r)) return r;
                var list = new List<FieldInfo>();
                for (var c = t; c != null && c != typeof(object) && !IsCore(c); c = c.BaseType)
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (c.Assembly == s_Engine ? !f.IsNotSerialized && !f.IsInitOnly : IsSerialized(f)) list.Add(f);
                return s_Copied[t] = list.ToArray();
            }
        }
    }

    /// <summary>Finds a type by its full name (or short name) in the loaded assemblies.</summary>
    internal static class TypeFinder
    {
        static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();
        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(name, out var t)) return t;
                t = Type.GetType(name, false);
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                if (t == null) foreach (var a in asms) { t = a.GetType(name, false); if (t != null) break; }
                if (t == null)
                    foreach (var a in asms)
                    {
                        Type[] types;
                        try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                        t = types.FirstOrDefault(x => x.Name == name);
                        if (t != null) break;
                    }
                return s_Cache[name] = t;
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneTree(go, parent, worldStays, position, rotation, out _);
            if (original is Component c)
            {
                CloneTree(c.gameObject, parent, worldStays, position, rotation, out var map);
                return (Object)map[c];
            }
            var memo = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                memo[original] = copy;
                CopyFields(original, copy, memo);
                copy.name = original.name + "(Clone)";
                ScriptableObject.Created((ScriptableObject)copy);
                return copy;
            }
            copy = (Object)RawClone.Invoke(original, null);
            copy.m_InstanceID = new Object().m_InstanceID;
            // the engine's own objects (materials, meshes...): their collections are the copy's own
            for (var t = original.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.GetValue(original) is ICollection) && TryCopy(f.GetValue(original), memo, false, out var v)) f.SetValue(copy, v);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        static readonly MethodInfo RawClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static GameObject CloneTree(GameObject src, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CopyStructure(src, map, pairs);
            foreach (var (a, b) in pairs) CopyFields(a, b, map);

            var t = root.transform;
            var scene = parent != null ? parent.gameObject.m_Scene : SceneManagement.SceneManager.ActiveSceneData;
            t.m_Parent = parent;
            if (parent != null) parent.m_Children.Add(t); else scene.roots.Add(t);
            t.SetSceneRecursive(scene);
            if (position.HasValue) { t.rotation = rotation ?? Quaternion.identity; t.position = position.Value; }
            else if (parent != null ? worldStays : src.transform.m_Parent != null) { t.rotation = src.transform.rotation; t.position = src.transform.position; }
            root.name = src.name + "(Clone)";
            EngineLoop.ActiveChanged(root, false);
            return root;
        }

        static GameObject CopyStructure(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, false) { m_ActiveSelf = src.m_ActiveSelf, layer = src.layer, tag = src.tag };
            map[src] = dst;
            var st = src.transform;
            var dt = st is RectTransform ? dst.ToRectTransform() : dst.transform;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            map[st] = dt;
            pairs.Add((st, dt));
            foreach (var c in src.m_Components.Skip(1).ToArray())
            {
                if (c.m_Destroyed) continue;
                var cc = dst.AddComponentInternal(c.GetType(), false);
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var ch in st.m_Children.ToArray())
            {
                var d = CopyStructure(ch.gameObject, map, pairs);
                d.transform.m_Parent = dt;
                dt.m_Children.Add(d.transform);
            }
            return dst;
        }

        // as the engine serializes the original and deserializes the copy: OnBeforeSerialize, copy, OnAfterDeserialize
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            if (src is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            foreach (var f in SerializedFields.ForCopy(src.GetType()))
                if (TryCopy(f.GetValue(src), map, f.IsDefined(typeof(SerializeReference), true), out var v)) f.SetValue(dst, v);
            if (dst is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
        }

        // a copy of one serialized value; false where the engine would not copy it (the copy keeps its own initial value)
        static bool TryCopy(object v, Dictionary<object, object> map, bool byReference, out object result)
        {
            result = null;
            // A null value stays null in the copy. Unity's serializer has no null for a field of a
            // plain [Serializable] class or a List without [SerializeReference], so after
            // Instantiate in Unity such a field holds a new default instance or an empty list.
            if (v == null) return true;
            if (v is Delegate) return false;
            if (v is Object uo) { result = map.TryGetValue(uo, out var m) ? m : uo; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) { result = v; return true; }
            if (t.IsValueType)
            {
                if (t.IsGenericType || SerializedFields.ForCopy(t).All(f => f.FieldType.IsValueType || f.FieldType == typeof(string))) { result = v; return true; }
                var boxed = RawClone.Invoke(v, null);
                CopyFields(v, boxed, map);
                result = boxed; return true;
            }
            // This memo lookup lets two serialized fields that point at one plain object still
            // point at one shared copy, and it also lets cycles end. Unity shares such objects
            // only under [SerializeReference]; every other field gets its own separate copy.
            if (map.TryGetValue(v, out var done)) { result = done; return true; }
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), map, byReference, out var e)) na.SetValue(e, i);
                result = na; return true;
            }
            // Generic dictionaries are copied here along with lists. Unity's serializer skips
            // Dictionary fields, so in Unity the clone would keep whatever value its own field
            // initializer set.
            if (t.IsGenericType && (v is IList || v is IDictionary))
            {
                var args = t.GetGenericArguments();
                if (args.Any(a => typeof(Delegate).IsAssignableFrom(a))) return false;
                object n;
                try { n = Activator.CreateInstance(t); } catch (Exception) { return false; }
                map[v] = n;
                if (v is IList list) foreach (var e in list) { TryCopy(e, map, byReference, out var ce); ((IList)n).Add(ce); }
                else foreach (DictionaryEntry e in (IDictionary)v) { TryCopy(e.Key, map, byReference, out var k); TryCopy(e.Value, map, byReference, out var ev); if (k != null) ((IDictionary)n)[k] = ev; }
                result = n; return true;
            }
            if (!t.IsSerializable && !byReference && t.Assembly != typeof(Object).Assembly) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            object copy;
            try { copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t); }
            catch (Exception) { return false; }
            map[v] = copy;
            CopyFields(v, copy, map);
            result = copy; return true;
        }
    }
}
