// Stand-in for the Unity engine: the serializer's rules on Newtonsoft.Json (serialized fields only, Object references), and UnityEngine.JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class UnityJson
    {
        /// <summary>JsonUtility's rules: field types the engine can't serialize (dictionaries, sets, delegates...) are skipped.</summary>
        internal static readonly JsonSerializer Strict = Make(true);
        /// <summary>The asset loader's rules: every serialized field, dictionaries included.</summary>
        internal static readonly JsonSerializer Lenient = Make(false);

        /// <summary>
        /// Because nulls are included, JsonUtility.ToJson in this stub writes a null string, array
        /// or class field as JSON null; Unity's serializer writes an empty string, an empty array
        /// or an object of default values instead.
        /// </summary>
        static JsonSerializer Make(bool strict) => JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Resolver(strict),
            // assets may give a [SerializeReference] (or other abstract) member's concrete class: {"$type": "Namespace.Type", ...}
            TypeNameHandling = strict ? TypeNameHandling.None : TypeNameHandling.Auto,
            SerializationBinder = new TypeBinder(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            // the engine runs no constructor with parameters: the creators below win over them
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            FloatParseHandling = FloatParseHandling.Double,
            Converters = { new ObjectReferenceConverter() },
        });

        internal static bool CanSerialize(Type t, bool strict)
        {
            if (!strict) return !typeof(Delegate).IsAssignableFrom(t);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && CanSerializeElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerializeElement(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable || t.Assembly == typeof(Object).Assembly && t.IsValueType;
        }
        static bool CanSerializeElement(Type e) => !(e.IsArray || e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && CanSerialize(e, true);

        sealed class TypeBinder : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName) => TypeFinder.Find(typeName) ?? throw new JsonSerializationException("Unknown type " + typeName);
            public void BindToName(Type t, out string assemblyName, out string typeName) { assemblyName = null; typeName = t.FullName; }
        }

        sealed class Resolver : DefaultContractResolver
        {
            readonly bool m_Strict;
            public Resolver(bool strict) { m_Strict = strict; }
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization ms)
            {
                var list = new List<JsonProperty>();
                foreach (var f in SerializedFields.Of(type))
                {
                    if (!CanSerialize(f.FieldType, m_Strict) && !f.IsDefined(typeof(SerializeReference), true)) continue;
                    var p = CreateProperty(f, ms);
                    p.Readable = true; p.Writable = true; p.Ignored = false;
                    if (f.Name.StartsWith("m_") && type.IsValueType && type.Assembly == typeof(Object).Assembly)
                        p.PropertyName = f.Name == "m_XMin" ? "x" : f.Name == "m_YMin" ? "y" : char.ToLowerInvariant(f.Name[2]) + f.Name.Substring(3);
                    list.Add(p);
                }
                return list;
            }
            // the game's own types are objects of their serialized fields, even when they are collections too; the asset loader reads
            // a dictionary or list of the game's that serializes no fields of its own as a dictionary or list (Odin keeps it so for a
            // Serialized* object)
            protected override JsonContract CreateContract(Type t)
            {
                if (!(!m_Strict && (typeof(IDictionary).IsAssignableFrom(t) || typeof(IList).IsAssignableFrom(t)) && SerializedFields.Of(t).Length == 0) && !t.IsPrimitive && !t.IsEnum && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !(Nullable.GetUnderlyingType(t) != null)
                    && t.Namespace != null && !t.Namespace.StartsWith("System") && !t.Namespace.StartsWith("Newtonsoft") && typeof(IEnumerable).IsAssignableFrom(t))
                    return CreateObjectContract(t);
                return base.CreateContract(t);
            }
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (!t.IsValueType && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(t);
                else if (!t.IsValueType && !t.IsAbstract) c.DefaultCreator = () => Activator.CreateInstance(t, true);
                c.DefaultCreatorNonPublic = true;
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        /// <summary>The prefab being built, for {"ref": "path"} references inside it.</summary>
        [ThreadStatic] internal static GameObject s_PrefabRoot;
        static readonly Dictionary<int, WeakReference<Object>> s_Written = new Dictionary<int, WeakReference<Object>>();

        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                if (o == null) { writer.WriteNull(); return; }
                lock (s_Written) s_Written[o.GetInstanceID()] = new WeakReference<Object>(o);
                writer.WriteStartObject(); writer.WritePropertyName("instanceID"); writer.WriteValue(o.GetInstanceID()); writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer) => Resolve(JToken.Load(reader), t);
        }

        internal static Object Resolve(JToken tok, Type t)
        {
            if (tok == null || tok.Type == JTokenType.Null) return null;
            if (tok.Type == JTokenType.String) return Resources.Load((string)tok, t);
            if (tok is JObject jo)
            {
                if (jo["asset"] != null) return Resources.Load((string)jo["asset"], t);
                if (jo["type"] != null) { var o = Resources.LoadObject(jo, null); return t.IsInstanceOfType(o) ? o : null; }
                if (jo["ref"] != null && s_PrefabRoot != null)
                {
                    string path = (string)jo["ref"];
                    var tr = string.IsNullOrEmpty(path) || path == "." ? s_PrefabRoot.transform : s_PrefabRoot.transform.Find(path);
                    if (tr == null) return null;
                    if (t.IsAssignableFrom(typeof(GameObject))) return tr.gameObject;
                    return tr.gameObject.GetComponent(t);
                }
                // In this stub an instanceID resolves only to an object that this converter wrote
                // earlier and that is still alive; Unity resolves the instance ID of any live
                // object.
                if (jo["instanceID"] != null)
                    lock (s_Written) return s_Written.TryGetValue((int)jo["instanceID"], out var w) && w.TryGetTarget(out var o) && o != null && t.IsInstanceOfType(o) ? o : null;
            }
            return null;
        }

        /// <summary>Sets the target's serialized fields (or, failing a field, a writable public property) from a JSON object.</summary>
        internal static void Populate(object target, JObject data, JsonSerializer s)
        {
            var fields = SerializedFields.Of(target.GetType());
            foreach (var p in data.Properties())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name) ?? fields.FirstOrDefault(x => x.GetCustomAttributes<Serialization.FormerlySerializedAsAttribute>().Any(a => a.oldName == p.Name));
                try
                {
                    if (f != null) { if (s != Strict || CanSerialize(f.FieldType, true)) f.SetValue(target, Read(p.Value, f.FieldType, s)); continue; }
                    // In this stub a writable public property is set when no field matches, and
                    // JsonUtility.FromJsonOverwrite takes this path too; Unity's JsonUtility sets
                    // serialized fields only.
                    var prop = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0) prop.SetValue(target, Read(p.Value, prop.PropertyType, s));
                }
                catch (Exception e) { Debug.LogWarning($"JSON: can't set {target.GetType().Name}.{p.Name}: {e.Message}"); }
            }
            if (s == Lenient && target.GetType().Assembly != typeof(Object).Assembly) FillDefaults(target, 0);
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }

        /// <summary>As the engine loads an asset, no serialized string, array, list or [Serializable] class is left null, in the
        /// asset or in the classes, structs and list elements it holds: what the data doesn't give is empty (to a depth of 10).</summary>
        static void FillDefaults(object target, int depth)
        {
            foreach (var f in SerializedFields.Of(target.GetType()))
            {
                var t = f.FieldType;
                if (depth > 10 || t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t) || f.IsDefined(typeof(SerializeReference), true) || !CanSerialize(t, true)) continue;
                var v = f.GetValue(target);
                if (v == null)
                {
                    v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                        : t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
                }
                if (v is IList list)
                {
                    foreach (var e in list) if (e != null && !(e is Object) && !(e is string) && !e.GetType().IsValueType) FillDefaults(e, depth + 1);
                }
                else if (!(v is string))
                {
                    FillDefaults(v, depth + 1);
                }
                f.SetValue(target, v);
            }
        }
        internal static object Read(JToken v, Type t, JsonSerializer s) => typeof(Object).IsAssignableFrom(t) ? Resolve(v, t) : v.ToObject(t, s);

        /// <summary>The serialized fields of a UnityEngine.Object as JSON (the object itself, not a reference to it).</summary>
        internal static JObject FieldsOf(object target, JsonSerializer s)
        {
            if (target is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            var jo = new JObject();
            foreach (var f in SerializedFields.Of(target.GetType()))
                if (CanSerialize(f.FieldType, s == Strict)) { var v = f.GetValue(target); jo[f.Name] = v == null ? JValue.CreateNull() : JToken.FromObject(v, s); }
            return jo;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var fmt = prettyPrint ? Formatting.Indented : Formatting.None;
            // In this stub a top-level array, list, string or number is written as a JSON array or
            // value; Unity's JsonUtility serializes only objects and gives {} for these.
            var tok = obj is Object ? UnityJson.FieldsOf(obj, UnityJson.Strict) : JToken.FromObject(obj, UnityJson.Strict);
            return tok.ToString(fmt);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // In this stub JSON that is an array or a plain value is read into the type as given;
            // Unity's JsonUtility.FromJson throws an ArgumentException because the JSON must
            // represent an object.
            return JToken.Parse(json).ToObject(type, UnityJson.Strict);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            if (objectToOverwrite is Object) UnityJson.Populate(objectToOverwrite, JObject.Parse(json), UnityJson.Strict);
            else using (var r = new JsonTextReader(new System.IO.StringReader(json))) UnityJson.Strict.Populate(r, objectToOverwrite);
        }
    }
}
