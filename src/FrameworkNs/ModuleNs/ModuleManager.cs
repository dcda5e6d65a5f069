using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FrameworkNs.ArchiveNs;
using UnityEngine;

namespace FrameworkNs.ModuleNs
{
    /// <summary>
    /// Builds the game's modules for each module scene, in the order their After/Before attributes
    /// give, and drives them: load, start, per-frame update, stop, unload, dispose, and the saving
    /// and loading of their archive data.
    /// </summary>
    public class ModuleManager
    {
        private static List<Type> allModuleTypes;

        // Loaded modules, in load order.
        private readonly List<ModuleBase> modules = new List<ModuleBase>();
        private readonly HashSet<ModuleBase> startedModules = new HashSet<ModuleBase>();
        private readonly List<ModuleBase> moduleBuffer = new List<ModuleBase>();
        // True while the modules read their archive (the map among it, over frames): they are not updated meanwhile.
        private bool loadingArchive;

        /// <summary>
        /// Every concrete Module&lt;T&gt; type of the loaded assemblies, in dependency order.
        /// </summary>
        private static List<Type> GetAllModuleTypes()
        {
            if (allModuleTypes != null)
            {
                return allModuleTypes;
            }
            var types = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] assemblyTypes;
                try
                {
                    assemblyTypes = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    assemblyTypes = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in assemblyTypes)
                {
                    if (!type.IsAbstract && !type.ContainsGenericParameters && typeof(ModuleBase).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        types.Add(type);
                    }
                }
            }
            types.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            allModuleTypes = SortByDependency(types);
            return allModuleTypes;
        }

        private static List<Type> SortByDependency(List<Type> types)
        {
            var typeSet = new HashSet<Type>(types);
            var afterDict = types.ToDictionary(t => t, t => new HashSet<Type>());
            var afterAll = new HashSet<Type>(types.Where(t => t.IsDefined(typeof(AfterAllAttribute), true)));
            foreach (var type in types)
            {
                if (afterAll.Contains(type))
                {
                    afterDict[type].UnionWith(types.Where(t => !afterAll.Contains(t)));
                }
                foreach (var after in type.GetCustomAttributes<AfterAttribute>(true))
                {
                    foreach (var t in after.Types)
                    {
                        if (t != null && typeSet.Contains(t)) afterDict[type].Add(t);
                    }
                }
                foreach (var before in type.GetCustomAttributes<BeforeAttribute>(true))
                {
                    foreach (var t in before.Types)
                    {
                        if (t != null && typeSet.Contains(t)) afterDict[t].Add(type);
                    }
                }
            }
            var result = new List<Type>(types.Count);
            var state = new Dictionary<Type, int>();
            void Visit(Type type)
            {
                state.TryGetValue(type, out var s);
                if (s == 2) return;
                if (s == 1)
                {
                    Debug.LogError("Module dependency cycle at " + type.FullName);
                    return;
                }
                state[type] = 1;
                foreach (var dependency in afterDict[type])
                {
                    Visit(dependency);
                }
                state[type] = 2;
                result.Add(type);
            }
            foreach (var type in types)
            {
                Visit(type);
            }
            return result;
        }

        private static bool IsInScene(Type type, int moduleScene)
        {
            var attribute = type.GetCustomAttribute<ModuleSceneAttribute>(true);
            if (attribute == null)
            {
                return moduleScene == ModuleSceneAttribute.DefaultScene;
            }
            return attribute.Contains(moduleScene);
        }

        public bool IsLoaded(Type moduleType)
        {
            return modules.Any(m => m.GetType() == moduleType);
        }

        /// <summary>
        /// Builds and loads the modules of the scene that are not loaded yet; progress goes from 0
        /// to 1 as they load.
        /// </summary>
        public IEnumerator LoadModulesAsync(int moduleScene, Action<float> progress)
        {
            var newModules = new List<ModuleBase>();
            foreach (var type in GetAllModuleTypes())
            {
                if (!IsInScene(type, moduleScene) || IsLoaded(type))
                {
                    continue;
                }
                ModuleBase module;
                try
                {
                    module = (ModuleBase)Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
                module.SetInstance(true);
                newModules.Add(module);
            }
            // Every instance exists before any OnCreate runs, so modules may reach each other.
            foreach (var module in newModules)
            {
                Try(module.Create);
            }
            for (int i = 0; i < newModules.Count; i++)
            {
                var module = newModules[i];
                Try(module.Load);
                modules.Add(module);
                progress?.Invoke((i + 1f) / newModules.Count);
                yield return null;
            }
            progress?.Invoke(1f);
        }

        public void StartModules()
        {
            foreach (var module in modules)
            {
                if (startedModules.Add(module))
                {
                    Try(module.Start);
                }
            }
        }

        public void StopModules()
        {
            for (int i = modules.Count - 1; i >= 0; i--)
            {
                var module = modules[i];
                if (startedModules.Remove(module))
                {
                    Try(module.Stop);
                }
            }
        }

        /// <summary>
        /// Adds to the set the loaded module types that the new scene does not keep.
        /// </summary>
        public void GetUnloadModuleByNewScene(int newModuleScene, HashSet<Type> unloadSet)
        {
            foreach (var module in modules)
            {
                var type = module.GetType();
                if (!IsInScene(type, newModuleScene))
                {
                    unloadSet.Add(type);
                }
            }
        }

        public void UnloadModules(HashSet<Type> moduleTypes)
        {
            for (int i = modules.Count - 1; i >= 0; i--)
            {
                var module = modules[i];
                if (moduleTypes.Contains(module.GetType()))
                {
                    if (startedModules.Remove(module))
                    {
                        Try(module.Stop);
                    }
                    Try(module.Unload);
                }
            }
        }

        public void DisposeModules(HashSet<Type> moduleTypes)
        {
            for (int i = modules.Count - 1; i >= 0; i--)
            {
                var module = modules[i];
                if (moduleTypes.Contains(module.GetType()))
                {
                    Try(module.Dispose);
                    module.SetInstance(false);
                    modules.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Calls the action on every loaded module and sub-module of type T.
        /// </summary>
        public void ExecuteInterface<T>(Action<T> action)
        {
            foreach (var module in modules.ToArray())
            {
                foreach (var item in module.SelfAndSubModules())
                {
                    if (item is T t)
                    {
                        action(t);
                    }
                }
            }
        }

        public void Update(float dt)
        {
            UpdateStarted<IUpdatable>(dt, (updatable, d) => updatable.OnUpdate(d));
        }

        public void LateUpdate(float dt)
        {
            UpdateStarted<ILateUpdatable>(dt, (updatable, d) => updatable.OnLateUpdate(d));
        }

        /// <summary>
        /// Calls each started module and sub-module of type T, unless their archive is loading; works on a copy, so modules may load or unload meanwhile.
        /// </summary>
        private void UpdateStarted<T>(float dt, Action<T, float> call)
        {
            if (loadingArchive) return;
            moduleBuffer.Clear();
            moduleBuffer.AddRange(modules);
            foreach (var module in moduleBuffer)
            {
                if (!startedModules.Contains(module)) continue;
                foreach (var item in module.SelfAndSubModules())
                {
                    if (item is T t)
                    {
                        try
                        {
                            call(t, dt);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The modules write their state into the archive: before-save hooks, then each
        /// IArchiveableModule, then after-save hooks. Nothing is written to disk here.
        /// </summary>
        public void SaveModuleArchive(Archive archive)
        {
            if (archive == null)
            {
                return;
            }
            var context = new ArchiveContext(archive);
            ExecuteArchive<IArchiveBeforeSaveProcessModule>(m => m.OnBeforeSaveArchive(context));
            ExecuteArchive<IArchiveableModule>(m => m.OnSaveArchive(context));
            ExecuteArchive<IArchiveAfterSaveProcessModule>(m => m.OnAfterSaveArchive(context));
        }

        /// <summary>
        /// The modules read their state from the archive; coroutines they start through the
        /// context finish before the after-load hooks run. After a saved game's load a frame
        /// passes, so the objects it rebuilt (the map and its outside) have started before the
        /// loaded game goes on.
        /// </summary>
        public IEnumerator LoadModuleArchiveAsync(Archive archive)
        {
            if (archive == null)
            {
                yield break;
            }
            var context = new ArchiveContext(archive);
            loadingArchive = true;
            ExecuteArchive<IArchiveBeforeLoadProcessModule>(m => m.OnBeforeLoadArchive(context));
            ExecuteArchive<IArchiveableModule>(m => m.OnLoadArchive(context));
            while (context.TryTakeCoroutine(out var coroutine))
            {
                yield return coroutine;
            }
            ExecuteArchive<IArchiveAfterLoadProcessModule>(m => m.OnAfterLoadArchive(context));
            while (context.TryTakeCoroutine(out var coroutine))
            {
                yield return coroutine;
            }
            if (!archive.IsNewArchive)
            {
                yield return null;
            }
            loadingArchive = false;
        }

        private void ExecuteArchive<T>(Action<T> action)
        {
            ExecuteInterface<T>(t => Try(() => action(t)));
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
