/*
 * Shares one Newtonsoft.Json setting for all mod files, used to read, write and deep-copy objects
 * through JSON text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组文件的 JSON 读写：保留多态字段的类型名；引擎的值类型（Vector3、Color…）只写字段
    /// </summary>
    internal static class ModJson
    {
        private class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Engine value types write only their public instance fields, e.g. a Vector3 gives
                // x, y and z, and no computed properties such as magnitude.
                if (objectType.Namespace != null && objectType.Namespace.StartsWith("UnityEngine") && objectType.IsValueType)
                {
                    return new List<MemberInfo>(objectType.GetFields(BindingFlags.Public | BindingFlags.Instance));
                }

                return base.GetSerializableMembers(objectType);
            }
        }

        /// <summary>
        /// Auto writes a $type entry only where the runtime type differs from the declared one, so
        /// subclass objects in base-typed fields read back as the subclass.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new Resolver(),
            Formatting = Formatting.Indented,
        };

        public static T Read<T>(string path)
        {
            // A missing file returns default, which is null for classes.
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings) : default;
        }

        public static void Write(string path, object value)
        {
            // Creates the parent folder first, so writing into a new asset folder does not fail.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Settings));
        }

        public static T Clone<T>(T value)
        {
            // The round trip copies only what these settings serialize and shares no object with
            // the source.
            return value == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Settings), Settings);
        }
    }
}
