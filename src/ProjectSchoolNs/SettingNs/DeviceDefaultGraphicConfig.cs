/*
 * Config asset listing preset choices by exact graphics device name and by memory size;
 * GraphicPresetAutomatic reads both lists and sorts the memory list in place.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    [CreateAssetMenu(menuName = "DataTable/Settings/DeviceDefaultGraphicConfig", fileName = "DeviceDefaultGraphicConfig")]
    public class DeviceDefaultGraphicConfig : ScriptableObject, IConfig
    {
        public List<DeviceInfo> graphicsDeviceName = new List<DeviceInfo>();

        public List<MemorySize> graphicsMemorySize = new List<MemorySize>();
    }
}
