namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Called before any module loads its archive data.
    /// </summary>
    public interface IArchiveBeforeLoadProcessModule
    {
        void OnBeforeLoadArchive(ArchiveContext archiveContext);
    }
}
