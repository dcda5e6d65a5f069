/*
 * Keeps one actuator per mod location, plus a set of disabled locations that is stored as a JSON
 * list under the app's persistent data path. The constructor loads that set. Init builds actuators
 * without starting them, and Setup() then starts every mod that is not disabled. The per-location
 * Setup and Shutdown overloads change the disabled set as well as the running state, while
 * Shutdown() for all mods leaves the set alone. Dispose writes the set back and drops the
 * actuators. The actuators reach the GameContext by type through TryGetContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using Newtonsoft.Json;
using ProjectSchoolModNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    /// <summary>
    /// 运行已读取的模组：每个模组一个执行器，启用的模组 Setup 后其功能生效；
    /// 停用的模组记在 ModSettings.json 里，没记的默认启用
    /// </summary>
    internal class ModRunner : IModRunnerContext, IDisposable
    {
        /// <summary>
        /// Joined to Application.persistentDataPath by SettingsPath, so the file sits outside the
        /// install folder.
        /// </summary>
        private const string SettingsFileName = "ModSettings.json";

        /// <summary>
        /// Keyed by location, so a second mod at the same location replaces the first entry.
        /// </summary>
        private readonly Dictionary<ModLocation, MModActuator> actuators = new Dictionary<ModLocation, MModActuator>();
        /// <summary>
        /// Stores disabled rather than enabled mods, so any location not listed, including a mod
        /// never seen before, counts as enabled. Init never clears this set.
        /// </summary>
        private readonly HashSet<ModLocation> disabledMods = new HashSet<ModLocation>();

        public GameContext GameContext { get; } = new GameContext();

        private static string SettingsPath => Path.Combine(Application.persistentDataPath, SettingsFileName);

        public ModRunner()
        {
            // Loaded at construction so that IsEnable and Setup see the saved choices before Init
            // runs.
            LoadSettings();
        }

        /// <summary>
        /// Only the GameContext is offered: any T that it is or derives from, or an interface it
        /// implements, succeeds; every other T gives false and default.
        /// </summary>
        bool IModRunnerContext.TryGetContext<T>(out T context)
        {
            if (GameContext is T gameContext)
            {
                context = gameContext;
                return true;
            }

            context = default;
            return false;
        }

        /// <summary>
        /// 为每个模组建立执行器（不启动）
        /// </summary>
        public void Init(IEnumerable<IMod> mods)
        {
            // Drops the old actuators without calling Shutdown on them. Null mods are skipped, and
            // for duplicate locations the last mod wins.
            actuators.Clear();
            foreach (var mod in mods)
            {
                if (mod != null)
                {
                    actuators[mod.Location] = new MModActuator(mod, this);
                }
            }
        }

        /// <summary>
        /// 启动所有启用的模组
        /// </summary>
        public void Setup()
        {
            foreach (var (location, actuator) in actuators)
            {
                // Disabled mods keep an actuator but are not started, so Setup(location) can start
                // them later.
                if (!disabledMods.Contains(location))
                {
                    actuator.Setup();
                }
            }
        }

        /// <summary>
        /// 启用并启动一个模组
        /// </summary>
        public void Setup(ModLocation location)
        {
            // The location is enabled even when no actuator exists for it, so a mod added later is
            // not held back by an old disabled entry.
            disabledMods.Remove(location);
            if (actuators.TryGetValue(location, out var actuator))
            {
                actuator.Setup();
            }
        }

        /// <summary>
        /// 停止所有模组（不改变启用状态）
        /// </summary>
        public void Shutdown()
        {
            foreach (var actuator in actuators.Values)
            {
                actuator.Shutdown();
            }
        }

        /// <summary>
        /// 停用并停止一个模组
        /// </summary>
        public void Shutdown(ModLocation location)
        {
            // Recorded even without an actuator, so Setup() will skip that location until it is
            // enabled again.
            disabledMods.Add(location);
            if (actuators.TryGetValue(location, out var actuator))
            {
                actuator.Shutdown();
            }
        }

        public bool IsEnable(ModLocation location)
        {
            return !disabledMods.Contains(location);
        }

        public void AddMod(IMod mod, bool enable)
        {
            // Replaces any actuator already at this location. The enable flag overrides whatever
            // the settings file held for it.
            var actuator = new MModActuator(mod, this);
            actuators[mod.Location] = actuator;
            if (enable)
            {
                disabledMods.Remove(mod.Location);
                actuator.Setup();
            }
            else
            {
                disabledMods.Add(mod.Location);
            }
        }

        public void RemoveMod(ModLocation location)
        {
            // Leaves the disabled set untouched, so the choice survives in the saved settings.
            if (actuators.Remove(location, out var actuator))
            {
                actuator.Shutdown();
            }
        }

        /// <summary>
        /// 已启动的模组重新启动一次（资产改动后）
        /// </summary>
        public void RestartIfSetup(ModLocation location)
        {
            // Only running actuators are restarted; stopped or disabled mods stay stopped.
            if (actuators.TryGetValue(location, out var actuator) && actuator.IsSetup)
            {
                actuator.Shutdown();
                actuator.Setup();
            }
        }

        public void RestartAll()
        {
            // RestartIfSetup never adds or removes keys, so iterating Keys here is allowed.
            foreach (var location in actuators.Keys)
            {
                RestartIfSetup(location);
            }
        }

        public bool TryGetModActuator(ModLocation location, out MModActuator actuator)
        {
            return actuators.TryGetValue(location, out actuator);
        }

        /// <summary>
        /// 正在运行的模组和版本，存档时记录
        /// </summary>
        public ModVersion[] GetActiveModVersions()
        {
            var result = new List<ModVersion>();
            foreach (var (location, actuator) in actuators)
            {
                if (actuator.IsSetup)
                {
                    // A mod without Metadata is recorded with a null version.
                    result.Add(new ModVersion(location, actuator.Mod.Metadata?.Version));
                }
            }

            return result.ToArray();
        }

        public void SaveSettings()
        {
            try
            {
                // Creates the folder if it is missing. Failures are logged rather than thrown, so
                // a failed save cannot break Dispose.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(new List<ModLocation>(disabledMods)));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void LoadSettings()
        {
            // Cleared first, so a missing, unreadable or malformed file leaves every mod enabled.
            disabledMods.Clear();
            try
            {
                if (File.Exists(SettingsPath))
                {
                    var list = JsonConvert.DeserializeObject<List<ModLocation>>(File.ReadAllText(SettingsPath));
                    // A file holding JSON null deserializes to null and is ignored.
                    if (list != null)
                    {
                        disabledMods.UnionWith(list);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The caller shuts the mods down first (ModManager does).
        /// </summary>
        public void Dispose()
        {
            SaveSettings();
            actuators.Clear();
        }
    }
}
