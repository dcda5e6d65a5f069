namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// A module or sub-module whose state is saved into and loaded from the archive.
    /// </summary>
    public interface IArchiveableModule
    {
        void OnSaveArchive(ArchiveContext archiveContext);

        void OnLoadArchive(ArchiveContext archiveContext);
    }
}
