/*
 * Picks a graphics preset for the current machine: an exact device-name match wins, then the
 * largest memory threshold not above the device's graphics memory, and VeryLow if there is no
 * config or no match.
 */
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    public static class GraphicPresetAutomatic
    {
        public static GraphicPresetType GetGraphicPresetAutomatic()
        {
            string name = SystemInfo.graphicsDeviceName;
            int size = SystemInfo.graphicsMemorySize;

            DeviceDefaultGraphicConfig deviceDefaultGraphicConfig = Framework.ConfigMgr.GetConfig<DeviceDefaultGraphicConfig>();

            if(deviceDefaultGraphicConfig == null)
            {
                return GraphicPresetType.VeryLow;
            }
            
            // Sorts the config's shared list in place, largest first, on every call; with
            // thresholds 2048, 4096 and 8192 and a device reporting 6000, the order becomes 8192,
            // 4096, 2048 and the first size not above 6000 is 4096.
            deviceDefaultGraphicConfig.graphicsMemorySize.Sort(
                delegate(MemorySize x, MemorySize y)
                {
                    return y.size.CompareTo(x.size);
                }
            );

            List<DeviceInfo> deviceInfos = deviceDefaultGraphicConfig.graphicsDeviceName;
            List<MemorySize> memorySizes = deviceDefaultGraphicConfig.graphicsMemorySize;

            foreach (DeviceInfo deviceInfo in deviceInfos)
            {
                // The name must match exactly, including case; the first matching entry wins.
                if (deviceInfo.key == name)
                    return deviceInfo.quility;
            }

            foreach (MemorySize memorySize in memorySizes)
            {
                if (size >= memorySize.size)
                    return memorySize.quility;
            }

            return GraphicPresetType.VeryLow;
        }
    }
}
