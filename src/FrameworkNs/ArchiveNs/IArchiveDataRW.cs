namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// An archive source that can also write archives.
    /// </summary>
    public interface IArchiveDataRW : IArchiveDataReader
    {
        void Write(DataBlockGroup dataBlockGroup);
    }
}
