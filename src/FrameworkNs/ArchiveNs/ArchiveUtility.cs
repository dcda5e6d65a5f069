using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace FrameworkNs.ArchiveNs
{
    public static class ArchiveUtility
    {
        private static readonly Dictionary<Type, IList<string>> identityDict = new Dictionary<Type, IList<string>>();

        /// <summary>
        /// The identities of a data type, highest Priority first; a type without the attribute is
        /// known by its full name.
        /// </summary>
        public static IList<string> GetArchiveDataIdentity(Type type)
        {
            if (!identityDict.TryGetValue(type, out var identities))
            {
                identities = type.GetCustomAttributes<ArchiveDataIdentityAttribute>(false)
                    .OrderByDescending(a => a.Priority)
                    .Select(a => a.Identity)
                    .ToArray();
                if (identities.Count == 0)
                {
                    identities = new[] { type.FullName };
                }
                identityDict[type] = identities;
            }
            return identities;
        }

        public static ArchiveDataType GetArchiveDataTypeByType(Type type)
        {
            return typeof(TextureArchiveData).IsAssignableFrom(type) ? ArchiveDataType.Texture : ArchiveDataType.Json;
        }

        public static string GetExtensionByArchiveDataType(ArchiveDataType archiveDataType)
        {
            return archiveDataType == ArchiveDataType.Texture ? ".png" : ".json";
        }

        public static ArchiveDataType GetArchiveDataTypeByExtension(string extension)
        {
            return string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase) ? ArchiveDataType.Texture : ArchiveDataType.Json;
        }

        public static byte[] Serialize(IArchiveData archiveData)
        {
            if (archiveData is TextureArchiveData textureArchiveData)
            {
                return textureArchiveData.Texture2D != null ? textureArchiveData.Texture2D.EncodeToPNG() : null;
            }
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(archiveData));
        }

        /// <summary>
        /// Fills the data from the bytes; empty bytes leave it as it is.
        /// </summary>
        public static void Deserialize(IArchiveData archiveData, byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            if (archiveData is TextureArchiveData textureArchiveData)
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                textureArchiveData.Texture2D = texture;
                return;
            }
            JsonUtility.FromJsonOverwrite(Encoding.UTF8.GetString(bytes), archiveData);
        }

        /// <summary>
        /// Reads the data from the first block found under its identities.
        /// </summary>
        public static bool TryRead(DataBlockGroup dataBlockGroup, IArchiveData archiveData)
        {
            foreach (var identity in GetArchiveDataIdentity(archiveData.GetType()))
            {
                if (dataBlockGroup.TryGetDataBlock(identity, out var dataBlock) && dataBlock.DataBytes != null)
                {
                    Deserialize(archiveData, dataBlock.DataBytes);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the data under its main identity and drops the blocks of its older identities.
        /// </summary>
        public static void Write(DataBlockGroup dataBlockGroup, IArchiveData archiveData)
        {
            var type = archiveData.GetType();
            var identities = GetArchiveDataIdentity(type);
            for (int i = 1; i < identities.Count; i++)
            {
                dataBlockGroup.RemoveDataBlock(identities[i]);
            }
            var bytes = Serialize(archiveData);
            if (bytes == null)
            {
                dataBlockGroup.RemoveDataBlock(identities[0]);
                return;
            }
            dataBlockGroup.NewDataBlock(identities[0], GetArchiveDataTypeByType(type)).SetDatas(bytes);
        }

        /// <summary>
        /// Puts the data through its stored form, so it holds only what a save would keep (a
        /// texture becomes a copy decoded from its image).
        /// </summary>
        public static void SaveAndRead(IArchiveData archiveData)
        {
            Deserialize(archiveData, Serialize(archiveData));
        }
    }
}
