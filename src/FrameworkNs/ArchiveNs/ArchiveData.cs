using System;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Archive data stored as JSON of its serialized fields. Version is the data format version
    /// that the owning module writes and checks on load.
    /// </summary>
    [Serializable]
    public abstract class ArchiveData : IArchiveData
    {
        public ulong Version;

        /// <summary>
        /// True until the data is read from a save: a new archive, or a save that holds none of it.
        /// </summary>
        public bool IsEmpty { get; internal set; } = true;
    }
}
