/*
 * Serializable pairing of a memory size with a graphics preset.
 */
using System;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public struct MemorySize
    {
        public int size;
        public GraphicPresetType quility;
    }
}
