namespace FrameworkNs.ConfigNs
{
    /// <summary>
    /// Marks a config that the build tools prepare before a build.
    /// </summary>
    public interface IBeforeBuildConfig : IConfig
    {
    }
}
