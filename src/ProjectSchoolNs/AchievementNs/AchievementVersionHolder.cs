/*
 * Declares the achievement data version, with the latest and compatible versions both set to 1.
 */
using UnityEngine;
using FrameworkNs.VersionNs;

namespace ProjectSchoolNs.AchievementNs
{
    public interface IAchievementVersionHolder : IVersionHolder
    {
    }
    
    public class AchievementVersionHolder : IAchievementVersionHolder
    {
        public const ulong Version1 = 1;
        public ulong CompatibleVersion => Version1;
        public ulong LatestVersion => Version1;
    }
}
