/*
 * Base for main-menu widgets; StartMainPanel calls Init on each in Awake.
 */
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public abstract class StartPanelUIWidget : MonoBehaviour
    {
        public abstract void Init();
        public abstract void Release();
    }
}
