using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace FrameworkNs.SettingNs
{
    /// <summary>
    /// Loads and saves ISetting objects, each as a JSON file of its serialized fields under
    /// persistentDataPath/Settings, named by its SettingAttribute. A loaded setting is kept, so
    /// every caller gets the same object.
    /// </summary>
    public class SettingManager
    {
        private readonly Dictionary<Type, ISetting> settings = new Dictionary<Type, ISetting>();

        private static string GetPath(Type type)
        {
            var attribute = type.GetCustomAttribute<SettingAttribute>();
            string name = string.IsNullOrEmpty(attribute?.Name) ? type.Name : attribute.Name;
            return Path.Combine(Application.persistentDataPath, "Settings", name + ".json");
        }

        /// <summary>
        /// The setting, read from its file the first time; isNew is true when there was no file
        /// (the object then holds its defaults).
        /// </summary>
        public T GetOrLoadSetting<T>(out bool isNew) where T : class, ISetting, new()
        {
            isNew = false;
            if (settings.TryGetValue(typeof(T), out var cached))
            {
                return (T)cached;
            }
            var setting = new T();
            string path = GetPath(typeof(T));
            if (File.Exists(path))
            {
                try
                {
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(path), setting);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    setting = new T();
                    isNew = true;
                }
            }
            else
            {
                isNew = true;
            }
            settings[typeof(T)] = setting;
            return setting;
        }

        public void SaveSetting(ISetting setting)
        {
            string path = GetPath(setting.GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonUtility.ToJson(setting, true));
        }
    }
}
