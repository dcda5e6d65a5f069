// Stand-in for the Odin Serializer add-on: Sirenix.Serialization (values to bytes and back, deep copies), done with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Sirenix.Serialization
{
    public enum DataFormat { Binary = 0, JSON = 1, Nodes = 2 }

    /// <summary>
    /// Empty in this stub, unlike Odin's context, which carries settings such as its config and
    /// type binder; every context argument taken below is ignored.
    /// </summary>
    public class SerializationContext { }

    public class DeserializationContext { }

    /// <summary>What a Unity object keeps of the members that Odin serializes for it.</summary>
    [Serializable]
    public struct SerializationData
    {
        /// <summary>
        /// Only three of the members Odin keeps: this stub has no serialization nodes and no prefab
        /// or prefab-modification data, so prefab modifications are not stored.
        /// </summary>
        [SerializeField] public DataFormat SerializedFormat;
        [SerializeField] public byte[] SerializedBytes;
        [SerializeField] public List<UnityEngine.Object> ReferencedUnityObjects;
    }

    public static class SerializationUtility
    {
        /// <summary>
        /// The format argument is ignored: the bytes are always UTF-8 JSON written with
        /// Newtonsoft.Json, unlike Odin, whose Binary format writes its own binary encoding.
        /// </summary>
        public static byte[] SerializeValue<T>(T value, DataFormat format, SerializationContext context = null)
            => OdinJson.Write(value, typeof(T), new List<UnityEngine.Object>());

        public static void SerializeValueWeak(object value, Stream stream, DataFormat format, out List<UnityEngine.Object> unityObjects, SerializationContext context = null)
        {
            unityObjects = new List<UnityEngine.Object>();
            var bytes = OdinJson.Write(value, typeof(object), unityObjects);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format, DeserializationContext context = null)
            => (T)OdinJson.Read(bytes, typeof(T), null);

        public static object DeserializeValueWeak(Stream stream, DataFormat format, List<UnityEngine.Object> referencedUnityObjects, DeserializationContext context = null)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return OdinJson.Read(ms.ToArray(), typeof(object), referencedUnityObjects);
        }

        /// <summary>A deep copy of source made by a serialization round trip; Unity objects and strings are kept as they are.</summary>
        public static object CreateCopy(object source)
        {
            if (source == null || source is string || source is UnityEngine.Object || source.GetType().IsPrimitive || source.GetType().IsEnum) return source;
            var objects = new List<UnityEngine.Object>();
            return OdinJson.Read(OdinJson.Write(source, typeof(object), objects), typeof(object), objects);
        }
    }

    public static class UnitySerializationUtility
    {
        /// <summary>Stores in data the members of unityObject that Unity does not serialize itself.</summary>
        public static void SerializeUnityObject(UnityEngine.Object unityObject, ref SerializationData data, SerializationContext context = null)
        {
            var objects = new List<UnityEngine.Object>();
            var root = new JObject();
            var serializer = OdinJson.Serializer(objects);
            foreach (var f in OdinJson.OdinOnlyFields(unityObject.GetType(), false))
            {
                var w = new JTokenWriter();
                try { serializer.Serialize(w, f.GetValue(unityObject), typeof(object)); }
                catch (Exception e) { Debug.LogWarning($"Odin: can't serialize {f.DeclaringType.Name}.{f.Name}: {e.Message}"); continue; }
                root[f.Name] = w.Token ?? JValue.CreateNull();
            }
            // JSON is recorded whatever format the object would want, unlike Odin, which can write
            // Binary or Nodes data here.
            data.SerializedFormat = DataFormat.JSON;
            data.SerializedBytes = Encoding.UTF8.GetBytes(root.ToString(Formatting.None));
            data.ReferencedUnityObjects = objects;
        }

        public static void DeserializeUnityObject(UnityEngine.Object unityObject, ref SerializationData data, DeserializationContext context = null)
        {
            if (data.SerializedBytes == null || data.SerializedBytes.Length == 0) return;
            // SerializedFormat is not read: the bytes are always parsed as UTF-8 JSON, so data
            // that Odin wrote in its Binary format would fail to parse here.
            var root = JObject.Parse(Encoding.UTF8.GetString(data.SerializedBytes));
            var serializer = OdinJson.Serializer(data.ReferencedUnityObjects ?? new List<UnityEngine.Object>());
            foreach (var f in OdinJson.OdinOnlyFields(unityObject.GetType(), true))
            {
                if (!root.TryGetValue(f.Name, out var token)) continue;
                try { f.SetValue(unityObject, token.ToObject(f.FieldType, serializer)); }
                catch (Exception e) { Debug.LogWarning($"Odin: can't deserialize {f.DeclaringType.Name}.{f.Name}: {e.Message}"); }
            }
        }
    }

    /// <summary>The rules Odin follows, in Newtonsoft.Json terms: fields, not properties; Unity objects by reference.</summary>
    static class OdinJson
    {
        public static byte[] Write(object value, Type declared, List<UnityEngine.Object> objects)
        {
            var s = Serializer(objects);
            var sb = new StringBuilder();
            using (var w = new StringWriter(sb)) s.Serialize(w, value, declared);
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public static object Read(byte[] bytes, Type type, List<UnityEngine.Object> objects)
        {
            var s = Serializer(objects ?? new List<UnityEngine.Object>());
            using var r = new JsonTextReader(new StringReader(Encoding.UTF8.GetString(bytes)));
            return s.Deserialize(r, type);
        }

        public static JsonSerializer Serializer(List<UnityEngine.Object> objects)
        {
            var s = new JsonSerializer
            {
                ContractResolver = Resolver.Instance,
                TypeNameHandling = TypeNameHandling.Auto,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
                SerializationBinder = new DefaultSerializationBinder(),
                FloatParseHandling = FloatParseHandling.Double,
            };
            s.Converters.Add(new UnityObjectConverter(objects));
            s.Converters.Add(new KeyValueDictionaryConverter());
            return s;
        }

        public static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.IsDefined(typeof(OdinSerializer.OdinSerializeAttribute), true)) return true;
            if (f.IsNotSerialized) return false;
            bool engine = f.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly && f.DeclaringType.Namespace != null && f.DeclaringType.Namespace.StartsWith("UnityEngine");
            return engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        public static IEnumerable<FieldInfo> AllFields(Type type)
        {
            var stack = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(UnityEngine.Object); t = t.BaseType) stack.Insert(0, t);
            return stack.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).Where(Serialized);
        }

        /// <summary>The serialized fields of a Unity object that Unity itself can't keep (dictionaries, interfaces, abstract types...), or all with unityFields.</summary>
        public static FieldInfo[] OdinOnlyFields(Type type, bool unityFields)
            => s_OdinOnly.GetOrAdd((type, unityFields), k => AllFields(k.Item1).Where(f => k.Item2 || f.IsDefined(typeof(OdinSerializer.OdinSerializeAttribute), true) || !UnityCanSerialize(f.FieldType, true)).ToArray());

        static readonly ConcurrentDictionary<(Type, bool), FieldInfo[]> s_OdinOnly = new ConcurrentDictionary<(Type, bool), FieldInfo[]>();

        static bool UnityCanSerialize(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
            if (allowList && t.IsArray && t.GetArrayRank() == 1) return UnityCanSerialize(t.GetElementType(), false);
            if (allowList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return UnityCanSerialize(t.GetGenericArguments()[0], false);
            if (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            return !t.IsAbstract && !t.IsInterface && t.IsSerializable && !typeof(IDictionary).IsAssignableFrom(t) && !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        class Resolver : DefaultContractResolver
        {
            public static readonly Resolver Instance = new Resolver();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => AllFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.Ignored = false;
                p.PropertyName = member.DeclaringType.Name + "." + member.Name;
                return p;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) => base.CreateProperties(type, MemberSerialization.Fields);

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                c.MemberSerialization = MemberSerialization.Fields;
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                c.OverrideCreator = null;
                c.CreatorParameters.Clear();
                return c;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var c = base.CreateContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        /// <summary>Unity objects are written as their index in the list of referenced objects.</summary>
        class UnityObjectConverter : JsonConverter
        {
            readonly List<UnityEngine.Object> objects;
            public UnityObjectConverter(List<UnityEngine.Object> objects) { this.objects = objects; }
            public override bool CanConvert(Type objectType) => typeof(UnityEngine.Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = (UnityEngine.Object)value;
                if (o == null) { writer.WriteNull(); return; }
                int i = objects.IndexOf(o);
                if (i < 0) { i = objects.Count; objects.Add(o); }
                writer.WriteStartObject();
                writer.WritePropertyName("$unity");
                writer.WriteValue(i);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var token = JToken.Load(reader);
                int i = (int)token["$unity"];
                return i >= 0 && i < objects.Count ? objects[i] : null;
            }
        }

        /// <summary>A dictionary is written as a list of key/value pairs, so that any key type survives.</summary>
        class KeyValueDictionaryConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => t.IsGenericType && t.GetInterfaces().Concat(new[] { t }).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)) && !typeof(UnityEngine.Object).IsAssignableFrom(t);

            static Type[] KeyValue(Type t) => t.GetInterfaces().Concat(new[] { t }).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)).GetGenericArguments();

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var kv = KeyValue(value.GetType());
                writer.WriteStartArray();
                foreach (DictionaryEntry e in (IDictionary)value)
                {
                    writer.WriteStartArray();
                    serializer.Serialize(writer, e.Key, kv[0]);
                    serializer.Serialize(writer, e.Value, kv[1]);
                    writer.WriteEndArray();
                }
                writer.WriteEndArray();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                var type = objectType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(KeyValue(objectType)) : objectType;
                var kv = KeyValue(type);
                var dict = (IDictionary)Activator.CreateInstance(type, true);
                var pairs = JArray.Load(reader);
                foreach (JArray pair in pairs)
                {
                    object k = pair[0].ToObject(kv[0], serializer);
                    if (k != null) dict[k] = pair[1].ToObject(kv[1], serializer);
                }
                return dict;
            }
        }
    }
}
