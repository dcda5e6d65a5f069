/*
 * Shows or hides UI objects by whether the focus manager's current input device falls inside a
 * configured device mask. While enabled, it listens to the focus-mode change event and applies the
 * state at once on enable. panel and visibles follow the match result, and unvisibles get the
 * opposite.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class DeviceDisplay : MonoBehaviour
    {
        [SerializeField]
        InputDeviceMask inputDeviceMask;

        [SerializeField]
        GameObject panel;

        [SerializeField]
        GameObject[] visibles;
        
        [SerializeField]
        GameObject[] unvisibles;
        

        public InputDeviceMask InputDeviceMask { get => inputDeviceMask; set => inputDeviceMask = value; }
        public GameObject Panel { get => panel; set => panel = value; }


        void OnEnable()
        {
            Singleton<FocusManager>.Instance.OnFocusModeChanged += OnFocusModeChanged;
            // Applies the current state now instead of waiting for the next change event.
            OnFocusModeChanged();
        }


        void OnDisable()
        {
            Singleton<FocusManager>.Instance.OnFocusModeChanged -= OnFocusModeChanged;
        }

        void OnFocusModeChanged()
        {
            // 只要激活目标在设备掩码内就会激活此ui
            var active = (Singleton<FocusManager>.Instance.InputDeviceType.ToMask() & inputDeviceMask) != 0;

            if (panel)
            {
                panel.SetActive(active);
            }
            
            // 设置visible
            if(visibles.IsNotNullOrEmpty())
            {
                foreach (var visible in visibles)
                {
                    // Unassigned or destroyed entries are skipped through Unity's bool conversion.
                    if(!visible)continue; 
                    visible.SetActive(active);
                }
            }
            
            // 设置unvisible
            if(unvisibles.IsNotNullOrEmpty())
            {
                foreach (var unvisible in unvisibles)
                {
                    if(!unvisible)continue; 
                    unvisible.SetActive(!active);
                }
            }
        }
    }
}
