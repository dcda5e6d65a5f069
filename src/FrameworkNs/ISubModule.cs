namespace FrameworkNs
{
    /// <summary>
    /// A part of a module that follows its owner's life cycle. The module manager also updates it
    /// and saves it when it implements IUpdatable, ILateUpdatable or IArchiveableModule.
    /// </summary>
    public interface ISubModule
    {
        void Create();

        void Load();

        void Start();

        void Stop();

        void Unload();

        void Dispose();
    }
}
