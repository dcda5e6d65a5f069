/*
 * Pairs a mod's ModLocation with a version string as a serializable value; the constructor sets
 * both public fields.
 */
using System;
using ModFrameworkNs.Publish;

namespace ModFrameworkNs
{
    /// <summary>
    /// 存档时记录的一个启用中的模组和它的版本
    /// </summary>
    [Serializable]
    public struct ModVersion
    {
        public ModLocation Location;
        public string Version;

        public ModVersion(ModLocation location, string version)
        {
            Location = location;
            Version = version;
        }
    }
}
