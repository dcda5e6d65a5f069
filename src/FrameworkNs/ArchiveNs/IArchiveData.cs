namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// A piece of data kept in an archive under the identities its ArchiveDataIdentity attributes
    /// give (or its type's full name when it has none).
    /// </summary>
    public interface IArchiveData
    {
    }
}
