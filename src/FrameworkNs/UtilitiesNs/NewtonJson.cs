using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Json.NET settings that write what the engine would serialize: the public and
    /// [SerializeField] fields of the game's own types, never properties nor the fields of the
    /// engine's base classes, so a behaviour can be written and read back in place.
    /// </summary>
    public static class NewtonJson
    {
        public static readonly JsonSerializerSettings defaultSettings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        private class SerializedFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    if (type.Namespace != null && type.Namespace.StartsWith("UnityEngine"))
                    {
                        break;
                    }
                    members.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
