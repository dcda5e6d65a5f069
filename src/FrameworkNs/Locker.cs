namespace FrameworkNs
{
    /// <summary>
    /// A token to hold a LogicLock with, for code that has no object of its own to lock with.
    /// The name tells who holds the lock.
    /// </summary>
    public class Locker
    {
        public string Name { get; }

        public Locker()
            : this(null)
        {
        }

        public Locker(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
