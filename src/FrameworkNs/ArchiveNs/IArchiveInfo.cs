namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// What is known of a saved archive without loading it: its name, times, versions, and the
    /// preloaded info data.
    /// </summary>
    public interface IArchiveInfo
    {
        string ArchiveUniqueName { get; }

        string DisplayName { get; }

        /// <summary>
        /// The display name, with a mark for an automatic save.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// DateTime ticks of the first save.
        /// </summary>
        long CreateTime { get; }

        /// <summary>
        /// DateTime ticks of the last save.
        /// </summary>
        long SaveTime { get; }

        /// <summary>
        /// The archive format version it was written with.
        /// </summary>
        uint Version { get; }

        /// <summary>
        /// The game version it was written with.
        /// </summary>
        string GameVersion { get; }

        bool IsAutoSave { get; }

        /// <summary>
        /// A preloaded data of the archive; a fresh instance when the archive has none.
        /// </summary>
        T GetInfoData<T>() where T : IArchiveData, new();
    }
}
