using System;

namespace FrameworkNs.ConfigNs
{
    /// <summary>
    /// Finds the game's configs: each one is passed to onLoadConfigCallback, then
    /// onLoadCompleted is called once.
    /// </summary>
    public interface IConfigLoader
    {
        void LoadAllConfig(Action<IConfig> onLoadConfigCallback, Action onLoadCompleted);
    }
}
