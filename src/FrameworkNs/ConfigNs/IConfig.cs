namespace FrameworkNs.ConfigNs
{
    /// <summary>
    /// Marks an asset as a config that the config manager loads at start-up and hands out by type.
    /// </summary>
    public interface IConfig
    {
    }
}
