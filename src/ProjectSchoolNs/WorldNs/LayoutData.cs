/*
 * Serialized layout components. LayoutData holds two RectTransform handles and an arbitrary data
 * object, and LayoutDataGroup keeps a list of them together with an initial size.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.WorldNs;
using Zennerix;
using Unity.Mathematics;
using FrameworkNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.WorldNs
{
    public class LayoutData:SerializedMonoBehaviour
    {
        public RectTransform XZAgent;
        public RectTransform YAgent;
        public object Data = null;
        /// <summary>
        /// Points XZAgent at this object's own RectTransform, or at null if it has none.
        /// </summary>
        private void GetAgent()
        {
            XZAgent = transform.GetComponent<RectTransform>();
        }
    }
    public class LayoutDataGroup:SerializedMonoBehaviour
    {
        public Vector3 initialSize;
        public List<LayoutData> DataGroup;
    }

}
