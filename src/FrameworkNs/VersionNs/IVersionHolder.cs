namespace FrameworkNs.VersionNs
{
    /// <summary>
    /// A data format's versions: the oldest one still readable and the one written now.
    /// </summary>
    public interface IVersionHolder
    {
        ulong CompatibleVersion { get; }

        ulong LatestVersion { get; }
    }
}
