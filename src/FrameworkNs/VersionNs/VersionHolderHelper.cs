namespace FrameworkNs.VersionNs
{
    public static class VersionHolderHelper
    {
        /// <summary>
        /// The version can be read: it lies between the compatible and the latest version.
        /// </summary>
        public static bool IsCompatible(this IVersionHolder versionHolder, ulong version)
        {
            return version >= versionHolder.CompatibleVersion && version <= versionHolder.LatestVersion;
        }

        /// <summary>
        /// Data of this version is older than the latest and has to be upgraded.
        /// </summary>
        public static bool UpgradeRequired(this IVersionHolder versionHolder, ulong version)
        {
            return version < versionHolder.LatestVersion;
        }

        /// <summary>
        /// Data of this version still needs the upgrade step to targetVersion.
        /// </summary>
        public static bool UpgradeRequired(this IVersionHolder versionHolder, ulong version, ulong targetVersion)
        {
            return version < targetVersion && targetVersion <= versionHolder.LatestVersion;
        }
    }
}
