namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Called after every module has loaded its archive data and the loading coroutines are done.
    /// </summary>
    public interface IArchiveAfterLoadProcessModule
    {
        void OnAfterLoadArchive(ArchiveContext archiveContext);
    }
}
