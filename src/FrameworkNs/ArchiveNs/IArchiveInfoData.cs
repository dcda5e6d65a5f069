namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Marks data that describes its archive, to be shown from the archive list through
    /// IArchiveInfo.GetInfoData without loading the archive.
    /// </summary>
    public interface IArchiveInfoData : IArchiveData
    {
    }
}
