namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// The encoded bytes of one archive data, with its identity and encoding.
    /// </summary>
    public class DataBlock
    {
        public string ArchiveDataIdentity { get; }
        public ArchiveDataType ArchiveDataType { get; }
        public byte[] DataBytes { get; private set; }

        public DataBlock(string archiveDataIdentity, ArchiveDataType archiveDataType)
        {
            ArchiveDataIdentity = archiveDataIdentity;
            ArchiveDataType = archiveDataType;
        }

        public void SetDatas(byte[] bytes)
        {
            DataBytes = bytes;
        }
    }
}
