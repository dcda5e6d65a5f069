/*
 * Serializable pairing of a device key with a graphics preset.
 */
using System;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public struct DeviceInfo
    {
        public string key;
        public GraphicPresetType quility;
    }
}
