/*
 * Re-lists Unity's ISerializationCallbackReceiver with empty explicit bodies, so calls through
 * that interface on CommonUIElement subclasses do nothing at this level.
 */
using Zennerix;
using Zennerix.CommonUI;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public abstract class CommonUIElementNoOdin : CommonUIElement, ISerializationCallbackReceiver
    {
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            
        }
    }
}
