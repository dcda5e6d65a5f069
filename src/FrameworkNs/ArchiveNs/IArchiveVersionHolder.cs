using FrameworkNs.VersionNs;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// The format versions of a module's archive data.
    /// </summary>
    public interface IArchiveVersionHolder : IVersionHolder
    {
    }
}
