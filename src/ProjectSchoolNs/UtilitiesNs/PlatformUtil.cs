/*
 * Platform checks based on Unity's Application.platform.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using UnityEngine;

    public static class PlatformUtil
    {
        public static bool IsPlatform(this RuntimePlatform runtimePlatform)
        {
            return Application.platform == runtimePlatform;
        }

        /// <summary>
        /// Returns true unconditionally, on every platform.
        /// </summary>
        public static bool IsStandalone()
        {
            return true;
        }
    }
}
