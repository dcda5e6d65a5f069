namespace FrameworkNs
{
    /// <summary>
    /// A game object that is not an engine object, kept by the ObjectManager while it lives.
    /// </summary>
    public interface IObject
    {
    }
}
