namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Called before any module saves its archive data.
    /// </summary>
    public interface IArchiveBeforeSaveProcessModule
    {
        void OnBeforeSaveArchive(ArchiveContext archiveContext);
    }
}
