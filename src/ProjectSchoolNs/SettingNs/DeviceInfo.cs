using System;
using UI.Prefrence;

namespace ProjectSchoolNs.SettingNs
{
    /// <summary>
    /// Graphics preset for a device key.
    /// </summary>
    [Serializable]
    public struct DeviceInfo
    {
        public string key;
        public GraphicPresetType quility;
    }
}
