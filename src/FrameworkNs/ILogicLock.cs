namespace FrameworkNs
{
    /// <summary>
    /// A lock held by any number of lockers; it is locked while at least one holds it.
    /// </summary>
    public interface ILogicLock
    {
        bool IsLocked { get; }

        void Lock(object locker);

        void Unlock(object locker);
    }
}
