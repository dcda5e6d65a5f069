/*
 * Hides a fixed set of scene objects on every refresh and adds them back to the inherited
 * privateKeyDisplayElements list only when the current device passes the device mask and the
 * display type is not Hide.
 */
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;


namespace ProjectSchoolNs.FocusNs
{
    public class CustomKeyDisplay : KeyDisplayFromActionBinds
    {
        [SerializeField]
        GameObject[] predefindKeyDisplay;
        
        protected override void OnEnable()
        {
            // This runs only while isEnabled is false, before the base OnEnable runs, so the
            // predefined objects start out hidden.
            if(isEnabled == false)
            {
                if(predefindKeyDisplay is {Length: > 0})
                {
                    foreach (var display in predefindKeyDisplay)
                    {
                        display.SetActive(false);
                    }
                }
            }
            
            base.OnEnable();
        }

        protected override void OnRefreshDisplay()
        {
            // Every refresh hides all predefined objects first, so any early return below leaves
            // them hidden.
            if(predefindKeyDisplay is {Length: > 0})
            {
                foreach (var display in predefindKeyDisplay)
                {
                    display.SetActive(false);
                }
            }
            
            // Example: if the mask from the current device and showInDeviceMask share no bit, the
            // AND is 0 and nothing is added.
            var inputDeviceMask = Singleton<FocusManager>.Instance.InputDeviceType.ToMask();
            
            // 如果使用自定义设备掩码，并且当前输入设备不在掩码中，则不显示按键
            if (useCustomDeviceMask && (inputDeviceMask & showInDeviceMask) == 0)
            {
                return;
            }
            
            // 如果使用自定义显示类型，并且显示类型为隐藏，则不显示按键
            if (useCustomActionDisplayType && actionDisplayType == DisplayType.Hide)
            {
                return;
            }
            
            if (predefindKeyDisplay is {Length: > 0})
            {
                // These objects are only handed to the inherited list here; they are not activated
                // in this method.
                privateKeyDisplayElements.AddRange(predefindKeyDisplay);
            }
        }
    }
}
