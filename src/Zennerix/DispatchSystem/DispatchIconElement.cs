/*
 * Holds the scene references for one dispatch icon and has no behaviour of its own.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs;

namespace Zennerix.DispatchSystem
{
    public class DispatchIconElement : MonoBehaviour
    {
        public GameObject IsLocked;
        public Color normalColor;
        public Color SentOutColor;
        public TipsBlock Tips;
        public Image icon;
    }
}
