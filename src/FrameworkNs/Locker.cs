namespace FrameworkNs
{
    /// <summary>
    /// A token to hold a LogicLock with, for code that has no object of its own to lock with.
    /// </summary>
    public class Locker
    {
    }
}
