namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Called after every module has saved its archive data.
    /// </summary>
    public interface IArchiveAfterSaveProcessModule
    {
        void OnAfterSaveArchive(ArchiveContext archiveContext);
    }
}
