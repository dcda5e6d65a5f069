using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrameworkNs.ConfigNs
{
    /// <summary>
    /// Holds every config that the registered IConfigLoader finds, one per type.
    /// </summary>
    public class ConfigManager
    {
        private readonly Dictionary<Type, IConfig> configDict = new Dictionary<Type, IConfig>();
        private readonly List<IConfig> configs = new List<IConfig>();

        /// <summary>
        /// Loads every config, waiting for the loader to finish, then calls OnLoad on the loadable
        /// ones.
        /// </summary>
        public IEnumerator InitAsync()
        {
            configDict.Clear();
            configs.Clear();
            var loader = Framework.ServiceContainer.Resolve<IConfigLoader>();
            var completed = false;
            loader.LoadAllConfig(AddConfig, () => completed = true);
            while (!completed)
            {
                yield return null;
            }
            foreach (var config in configs)
            {
                if (config is ILoadableConfig loadableConfig)
                {
                    try
                    {
                        loadableConfig.OnLoad();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private void AddConfig(IConfig config)
        {
            if (config == null)
            {
                return;
            }
            var type = config.GetType();
            if (configDict.ContainsKey(type))
            {
                Debug.LogWarning("Config loaded twice: " + type.FullName);
            }
            else
            {
                configs.Add(config);
            }
            configDict[type] = config;
        }

        /// <summary>
        /// The config of type T, or of a type derived from it; default when none was loaded.
        /// </summary>
        public T GetConfig<T>()
        {
            if (configDict.TryGetValue(typeof(T), out var config))
            {
                return (T)config;
            }
            foreach (var item in configs)
            {
                if (item is T t)
                {
                    configDict[typeof(T)] = item;
                    return t;
                }
            }
            return default;
        }
    }
}
