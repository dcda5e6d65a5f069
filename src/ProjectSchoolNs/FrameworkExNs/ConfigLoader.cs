/*
 * Loads every ScriptableObject in three Resources folders, in the order ModuleDatas, Configs, then
 * DataTable. Each one that implements IConfig goes to the per-config callback, and the completion
 * callback runs once, synchronously, after all three folders.
 */
using System;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.FrameworkExNs
{
    public class ConfigLoader : IConfigLoader
    {
        public void LoadAllConfig(Action<IConfig> onLoadConfigCallback, Action onLoadCompleted)
        {
            void LoadObject(string path)
            {
                foreach (var asset in Resources.LoadAll<ScriptableObject>(path)) {
                    if (asset is IConfig config) {
                        onLoadConfigCallback?.Invoke(config);
                    }
                }
            }

            LoadObject("ModuleDatas/");
            LoadObject("Configs/");
            LoadObject("DataTable/");

            onLoadCompleted?.Invoke();
        }
    }
}
