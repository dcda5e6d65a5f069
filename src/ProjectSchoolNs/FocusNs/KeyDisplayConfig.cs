/*
 * Serializable data for key hints: each item holds content text, a DisplayType, an input action
 * path picked through InputActionReferences, and a device mask that defaults to Gamepad.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    [System.Serializable]
    public class KeyDisplayConfig
    {
        public KeyDisplayConfigItem[] KeyDisplayConfigItems;
    }
    
    [System.Serializable]
    public class KeyDisplayConfigItem
    {
        public I18nText Content;
        public DisplayType DisplayType;
        [InputActionReferences] public string InputActionPath;
        public InputDeviceMask InputDeviceMask = InputDeviceMask.Gamepad;
    }
}
