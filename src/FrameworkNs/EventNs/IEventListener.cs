namespace FrameworkNs.EventNs
{
    /// <summary>
    /// Something that registers handlers through EventHelper.Register; its handlers are removed
    /// with EventHelper.Unregister.
    /// </summary>
    public interface IEventListener
    {
    }
}
