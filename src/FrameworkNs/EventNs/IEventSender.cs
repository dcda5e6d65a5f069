namespace FrameworkNs.EventNs
{
    /// <summary>
    /// Something that dispatches events through EventHelper.Dispatch.
    /// </summary>
    public interface IEventSender
    {
    }
}
