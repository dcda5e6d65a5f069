/*
 * Game-scene module that hosts game modules declared by mods. It creates one instance of each
 * module type listed in the mod module context, then passes its own create, load, start, stop,
 * unload and dispose steps, and the archive save and load hooks, on to each instance. The
 * forwarding loops wrap each call, so a failing module only logs an exception and the others still
 * run. Modules registered or unregistered while it is alive are handled through ModuleContext
 * events, which are subscribed in OnCreate and removed in OnDispose. A module registered late
 * receives OnCreate, OnLoad and OnStart at once.
 */
using System;
using System.Collections.Generic;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolModNs;
using ProjectSchoolModNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    /// <summary>
    /// The attributes bind this module to the Game scene and list the modules it is declared to
    /// come after.
    /// </summary>
    [After(typeof(Zennerix.CharacterSystem.CharacterEntity))]
    [After(typeof(ProjectSchoolNs.WorldNs.MapModule))]
    [After(typeof(ProjectSchoolNs.MissionNs.MissionModule))]
    [After(typeof(ProjectSchoolNs.TimeNs.TimeModule))]
    [ModuleScene((int)Scene.Game)]
    public class ModModule : Module<ModModule>, IArchiveableModule,
        IArchiveBeforeLoadProcessModule, IArchiveAfterLoadProcessModule, IArchiveBeforeSaveProcessModule, IArchiveAfterSaveProcessModule
    {
        /// <summary>
        /// Clears any earlier items so a re-creation starts empty. It subscribes to register and
        /// unregister before building the modules, then calls OnCreate on each module with the
        /// context of the mod that declared it.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            gameModuleItems.Clear();
            Singleton<ModManager>.Instance.GameContext.ModuleContext.OnRegisterModule += OnRegisterModule;
            Singleton<ModManager>.Instance.GameContext.ModuleContext.OnUnregisterModule += OnUnregisterModule;

            InitGameModules();
            foreach ((var gameModuleType, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    gameModuleItem.GameModule.OnCreate(gameModuleItem.ModContext);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// ModContext is the context of the mod whose type list produced this entry; it is passed
        /// to the module's OnCreate.
        /// </summary>
        private struct GameModuleItem
        {
            public Type ModuelType;
            public M_IGameModule GameModule;
            public IModContext ModContext;
        }

        /// <summary>
        /// Keyed by module type, so each type has one instance even if two mods list it, and the
        /// later listing wins.
        /// </summary>
        private Dictionary<Type, GameModuleItem> gameModuleItems = new();

        /// <summary>
        /// Clears the shared GameModules map, then creates each type listed by each mod context
        /// using Activator.CreateInstance, which needs a public parameterless constructor. A failed
        /// construction or a failed cast to M_IGameModule is logged and the type is skipped. Each
        /// successful instance is stored both here and in the shared map.
        /// </summary>
        private void InitGameModules()
        {
            Singleton<ModManager>.Instance.GameContext.ModuleContext.GameModules.Clear();
            foreach ((IModContext modContext, List<Type> moduleTypes) in Singleton<ModManager>.Instance.GameContext.ModuleContext.ModuleTypes)
            {
                foreach (Type moduleType in moduleTypes)
                {
                    M_IGameModule gameModule = null;
                    try
                    {
                        gameModule = (M_IGameModule)System.Activator.CreateInstance(moduleType);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    if (gameModule != null)
                    {
                        GameModuleItem item = new()
                        {
                            ModuelType = moduleType,
                            ModContext = modContext,
                            GameModule = gameModule,
                        };
                        gameModuleItems[moduleType] = item;
                        Singleton<ModManager>.Instance.GameContext.ModuleContext.GameModules[moduleType] = gameModule;
                    }
                }
            }
        }

        /// <summary>
        /// A type that is already known is ignored, so a repeated registration does not create a
        /// second instance. OnCreate, OnLoad and OnStart each run in their own try, so a failure in
        /// one step still lets the later steps run.
        /// </summary>
        private void OnRegisterModule(IModContext modContext, Type moduleType)
        {
            if (gameModuleItems.TryGetValue(moduleType, out GameModuleItem gameModuleItem))
            {
                return;
            }
            M_IGameModule gameModule = null;
            try
            {
                gameModule = (M_IGameModule)System.Activator.CreateInstance(moduleType);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (gameModule == null)
            {
                return;
            }
            // gameModuleItem holds the default value from the failed TryGetValue. Its fields are
            // filled here, and the struct copy is stored below.
            gameModuleItem.ModuelType = moduleType;
            gameModuleItem.ModContext = modContext;
            gameModuleItem.GameModule = gameModule;
            gameModuleItems[moduleType] = gameModuleItem;
            Singleton<ModManager>.Instance.GameContext.ModuleContext.GameModules[moduleType] = gameModule;
            try
            {
                gameModule.OnCreate(modContext);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            try
            {
                gameModule.OnLoad();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            try
            {
                gameModule.OnStart();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Ignores types that are not tracked. For a known type it removes the entry, then calls
        /// OnStop, OnUnload and OnDispose in that order.
        /// </summary>
        private void OnUnregisterModule(IModContext modContext, Type moduleType)
        {
            if (!gameModuleItems.Remove(moduleType, out GameModuleItem gameModuleItem))
            {
                return;
            }
            if (gameModuleItem.GameModule == null)
            {
                return;
            }
            gameModuleItem.GameModule.OnStop();
            gameModuleItem.GameModule.OnUnload();
            gameModuleItem.GameModule.OnDispose();
        }

        /// <summary>
        /// The base load runs first, then each mod module's OnLoad.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            foreach ((var gameModuleType, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    gameModuleItem.GameModule.OnLoad();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// The base start runs first, then each mod module's OnStart.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            foreach ((var gameModuleType, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    gameModuleItem.GameModule.OnStart();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

        }

        /// <summary>
        /// The base stop runs first, then each mod module's OnStop.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            foreach ((var gameModuleType, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    gameModuleItem.GameModule.OnStop();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// The base unload runs first, then each mod module's OnUnload.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();
            foreach ((var gameModuleType, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    gameModuleItem.GameModule.OnUnload();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Unlike the other overrides, base runs last here. The modules are disposed and cleared,
        /// and the event handlers are removed. The runner then restarts all mods and model loading
        /// is released before the base dispose.
        /// </summary>
        protected override void OnDispose()
        {
            foreach ((var gameModuleType, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    gameModuleItem.GameModule.OnDispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            gameModuleItems.Clear();

            Singleton<ModManager>.Instance.GameContext.ModuleContext.OnRegisterModule -= OnRegisterModule;
            Singleton<ModManager>.Instance.GameContext.ModuleContext.OnUnregisterModule -= OnUnregisterModule;
            Singleton<ModManager>.Instance.ModRunner.RestartAll();
            ModelNs.ModelLoadManager.Instance.Release();
            base.OnDispose();
        }
        /// <summary>
        /// This and the five archive hooks below reach only the modules that implement the matching
        /// interface. The type test sits inside the try together with the call.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            foreach ((var module, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    if (gameModuleItem.GameModule is IArchiveableModule archiveableModule)
                    {
                        archiveableModule.OnLoadArchive(archiveContext);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            foreach ((var module, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    if (gameModuleItem.GameModule is IArchiveableModule archiveableModule)
                    {
                        archiveableModule.OnSaveArchive(archiveContext);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void IArchiveBeforeLoadProcessModule.OnBeforeLoadArchive(ArchiveContext archiveContext)
        {
            foreach ((var module, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    if (gameModuleItem.GameModule is IArchiveBeforeLoadProcessModule processModule)
                    {
                        processModule.OnBeforeLoadArchive(archiveContext);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            foreach ((var module, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    if (gameModuleItem.GameModule is IArchiveAfterLoadProcessModule processModule)
                    {
                        processModule.OnAfterLoadArchive(archiveContext);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void IArchiveBeforeSaveProcessModule.OnBeforeSaveArchive(ArchiveContext archiveContext)
        {
            foreach ((var module, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    if (gameModuleItem.GameModule is IArchiveBeforeSaveProcessModule processModule)
                    {
                        processModule.OnBeforeSaveArchive(archiveContext);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void IArchiveAfterSaveProcessModule.OnAfterSaveArchive(ArchiveContext archiveContext)
        {
            foreach ((var module, GameModuleItem gameModuleItem) in gameModuleItems)
            {
                try
                {
                    if (gameModuleItem.GameModule is IArchiveAfterSaveProcessModule processModule)
                    {
                        processModule.OnAfterSaveArchive(archiveContext);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// An entry in ModManagerConfig.ChannelConfigs; ModManager indexes these entries by ChannelId.
    /// </summary>
    [Serializable]
    [I18nText]
    public class ChannelConfig
    {
        public byte ChannelId;
        public I18nText Name;
        public Sprite Icon;
    }

    /// <summary>
    /// ModManager keys these entries by ModAssetType.ToString(). EditPanelName is the panel pushed
    /// through UIManager. NeedModEditMode selects the edit root as the parent and makes closing the
    /// panel leave edit mode.
    /// </summary>
    [Serializable]
    public class ModAssetEditPanelConfig
    {
        public bool Hide;
        public ModAssetType ModAssetType;

        public string EditPanelName;

        public bool NeedModEditMode;
    }
}
