namespace FrameworkNs.EventNs
{
    /// <summary>
    /// Marks a class that is passed as the argument of a dispatched event.
    /// </summary>
    public interface IEventArgs
    {
    }

    /// <summary>
    /// Marks event arguments that belong to one category of events.
    /// </summary>
    public interface IEventCatego
    {
    }
}
