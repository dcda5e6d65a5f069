/*
 * Same as CommonUIElementNoOdin but for CommoUI: Unity's serialization callbacks through the
 * re-listed interface run these empty bodies.
 */
using Zennerix.CommonUI;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class CommonUINoOdin : CommoUI, ISerializationCallbackReceiver
    {
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            
        }
    }
}
