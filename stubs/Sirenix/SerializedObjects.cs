// Stand-in for the Odin Inspector add-on: SerializedMonoBehaviour and SerializedScriptableObject (engine objects that keep through Odin what Unity can't serialize).
using System;
using Sirenix.Serialization;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// The two callbacks of an Odin-serialized object. Data written by OnBeforeSerialize and handed
    /// back untouched (the engine then set the fields itself) is not read back over them.
    /// </summary>
    internal static class OdinCallbacks
    {
        internal static void Before(UnityEngine.Object o, ref SerializationData data, ref byte[] written)
        {
            UnitySerializationUtility.SerializeUnityObject(o, ref data);
            written = data.SerializedBytes;
        }

        internal static void After(UnityEngine.Object o, ref SerializationData data, byte[] written)
        {
            if (data.SerializedBytes != null && !ReferenceEquals(data.SerializedBytes, written)) UnitySerializationUtility.DeserializeUnityObject(o, ref data);
        }
    }

    public abstract class SerializedMonoBehaviour : MonoBehaviour, ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector] private SerializationData serializationData;
        [NonSerialized] private byte[] written;

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            OdinCallbacks.After(this, ref serializationData, written);
            OnAfterDeserialize();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            OnBeforeSerialize();
            OdinCallbacks.Before(this, ref serializationData, ref written);
        }

        protected virtual void OnAfterDeserialize() { }

        protected virtual void OnBeforeSerialize() { }
    }

    public abstract class SerializedScriptableObject : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector] private SerializationData serializationData;
        [NonSerialized] private byte[] written;

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            OdinCallbacks.After(this, ref serializationData, written);
            OnAfterDeserialize();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            OnBeforeSerialize();
            OdinCallbacks.Before(this, ref serializationData, ref written);
        }

        protected virtual void OnAfterDeserialize() { }

        protected virtual void OnBeforeSerialize() { }
    }
}
