namespace FrameworkNs.ConfigNs
{
    /// <summary>
    /// A config that prepares itself once every config has been loaded.
    /// </summary>
    public interface ILoadableConfig
    {
        void OnLoad();
    }
}
