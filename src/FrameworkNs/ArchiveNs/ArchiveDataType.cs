namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// How a data block is encoded; each type has its own file extension.
    /// </summary>
    public enum ArchiveDataType
    {
        Json,
        Texture,
    }
}
