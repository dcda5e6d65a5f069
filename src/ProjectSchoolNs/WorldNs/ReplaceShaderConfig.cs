/*
 * Maps shaders to replacement shaders, kept at runtime in a dictionary that Unity cannot
 * serialize. Before serialization the dictionary is copied into the hidden replaceItems list, and
 * after deserialization the list is read back into the dictionary. TryReplaceShader then looks
 * shaders up in that dictionary.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    public class ReplaceShaderConfig : ISerializationCallbackReceiver
    {
        [HideInInspector]
        [SerializeField]
        List<ReplaceItem> replaceItems = new List<ReplaceItem>();

        Dictionary<Shader, Shader> map = new Dictionary<Shader, Shader>();

        public bool TryReplaceShader(Shader shader, out Shader replaceShader)
        {
            // A null or destroyed shader returns false, because a null dictionary key would throw.
            if (shader == null)
            {
                replaceShader = null;
                return false;
            }

            return map.TryGetValue(shader, out replaceShader);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            replaceItems.Clear();
            foreach (var (key, value) in map)
            {
                replaceItems.Add(new ReplaceItem()
                {
                    Key = key,
                    Value = value
                });
            }
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            for (int i = 0; i < replaceItems.Count; i++)
            {
                // Entries whose key is null or destroyed are skipped, and for a repeated key the
                // later value wins.
                if (replaceItems[i].Key)
                {
                    map[replaceItems[i].Key] = replaceItems[i].Value;
                }
            }
        }

        [Serializable]
        class ReplaceItem
        {
            public Shader Key;

            public Shader Value;
        }
    }
}
