// Stand-in for the Unity engine: UnityEngine.PlayerPrefs (kept in PlayerPrefs.json in Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{

    /// <summary>
    /// Keeps every key in one JSON-backed store, loaded lazily and reloaded when the file path
    /// changes. Unlike Unity, which saves on quit or on Save, every Set and DeleteKey here writes
    /// the whole file at once.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static Store s_Store;
        static string s_LoadedFrom;
        // read once per call: it reads an environment variable and creates the folder
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store Data => Open(FilePath);
        static Store Open(string path)
        {
            if (s_Store != null && s_LoadedFrom == path) return s_Store;
            s_Store = null;
            s_LoadedFrom = path;
            try { s_Store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable file, starting empty: " + e.Message); }
            return s_Store ??= new Store();
        }
        static Store Remove(string path, string key) { var d = Open(path); d.ints.Remove(key); d.floats.Remove(key); d.strings.Remove(key); return d; }

        public static void SetInt(string key, int value) { var p = FilePath; Remove(p, key).ints[key] = value; Save(p); }
        public static void SetFloat(string key, float value) { var p = FilePath; Remove(p, key).floats[key] = value; Save(p); }
        public static void SetString(string key, string value) { var p = FilePath; Remove(p, key).strings[key] = value ?? ""; Save(p); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) { var d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key); }
        public static void DeleteKey(string key) { var p = FilePath; Remove(p, key); Save(p); }
        public static void DeleteAll() { s_Store = new Store(); s_LoadedFrom = FilePath; Save(s_LoadedFrom); }
        public static void Save() => Save(null);
        static void Save(string path)
        {
            try { path ??= FilePath; File.WriteAllText(path, JsonConvert.SerializeObject(Open(path), Formatting.Indented)); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: can't save: " + e.Message); }
        }
    }
}
