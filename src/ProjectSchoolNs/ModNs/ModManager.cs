/*
 * Gathers mods from a local editor and from the channels built by the channel factory, passes the
 * combined list to a ModRunner, and opens edit panels for mod assets. Startup goes through
 * IManager.InitAsync, which calls Init. Init registers this assembly with the asset-creator and
 * function factories, reads the config and builds the channels. It then lists the loaders, with
 * the local editor first and the channels after, collects their mods and starts the runner. The
 * loaded-mod list, the runner and the channel-loader map are shared state that RemoveMod,
 * EditedModAsset and TryRemoveModAsset keep in step. Edit mode swaps the start menu canvas for an
 * instantiated edit UI root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ModNs;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs.ModNs
{
    internal class ModManager : Singleton<ModManager>, IManager
    {
        /// <summary>
        /// 运行渠道，值为渠道 ID
        /// </summary>
        public enum RunChannel : byte
        {
            /// <summary>
            /// The value equals the channel's id constant, so casting RunChannel.Steam to byte
            /// gives the key used in channelDict and channelConfigs.
            /// </summary>
            Steam = ChannelNs.SteamNs.ModNs.SteamWorkshopChannel.SteamChannelId,
        }

        private ModManagerConfig modManagerConfig;
        /// <summary>
        /// Filled from the config by InitChannels and keyed by ChannelId, so a later entry with the
        /// same id replaces an earlier one. It is separate from channelDict: a config can exist
        /// without a created channel, and a channel without a config.
        /// </summary>
        private Dictionary<byte, ChannelConfig> channelConfigs = new Dictionary<byte, ChannelConfig>();
        private Dictionary<byte, IChannel> channelDict = new Dictionary<byte, IChannel>();
        /// <summary>
        /// Keyed by ModAssetType.ToString(), so the assetType string given to TryOpenModAssetEdit
        /// must be the enum member's name.
        /// </summary>
        private Dictionary<string, ModAssetEditPanelConfig> modAssetEditPanelDict = new Dictionary<string, ModAssetEditPanelConfig>();
        /// <summary>
        /// Order matters: the local editor comes first and the channels follow, and RefreshMods
        /// appends mods in this same order.
        /// </summary>
        private List<IModLoader> modLoaders = new List<IModLoader>();
        /// <summary>
        /// Holds only the loaders that implement IChannelModLoader. EditedModAsset uses it to find
        /// the loader for a mod's location channel id.
        /// </summary>
        private Dictionary<byte, IChannelModLoader> channelModLoaderDict = new Dictionary<byte, IChannelModLoader>();
        /// <summary>
        /// Holds the mods of all loaders from the last refresh, duplicates included. The same list
        /// instance is handed to ModRunner.Init.
        /// </summary>
        private List<IMod> loadedMods = new List<IMod>();
        public Dictionary<byte, IChannel> ChannelDict => channelDict;
        public Dictionary<string, ModAssetEditPanelConfig> ModAssetEditPanelDict => modAssetEditPanelDict;
        /// <summary>
        /// Set part-way through Init, after channels and edit-panel configs are ready but before
        /// loaders, mods and the runner are built.
        /// </summary>
        private bool isInit = false;
        public bool IsInit => isInit;
        /// <summary>
        /// Comes from the runner, so it can only be read after Init has created modRunner.
        /// </summary>
        public GameContext GameContext => modRunner.GameContext;
        public ModManagerConfig Config => modManagerConfig;
        private LocalModEditor localModEditor;
        public LocalModEditor LocalModEditor => localModEditor;
        private ModRunner modRunner;
        public ModRunner ModRunner => modRunner;
        private bool isInModEditMode = false;
        public bool IsInModEditMode => isInModEditMode;
        private ModEditUIRoot modEditUIRoot;
        public ModEditUIRoot ModEditUIRoot => modEditUIRoot;
        /// <summary>
        /// Shuts the runner down before disposing it. Because the field is cleared and the calls
        /// are null-conditional, a call made before Init, or a second call, does nothing.
        /// </summary>
        void IManager.Dispose()
        {
            modRunner?.Shutdown();
            modRunner?.Dispose();
            modRunner = null;
        }
        /// <summary>
        /// All the work is synchronous, so the enumerator finishes in its first step.
        /// </summary>
        System.Collections.IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        private void Init()
        {
            // Registering this assembly lets the factories find the asset creators and mod
            // functions declared in it.
            ModAssetCreatorFactory.RegisterAssembly(typeof(ModManager).Assembly);
            ModFunctionFactory.RegisterAssembly(typeof(ModManager).Assembly);
            modManagerConfig = Framework.ConfigMgr.GetConfig<ModManagerConfig>();
            // Channels must exist before the loader list is built below, because each channel in
            // channelDict becomes a loader.
            InitChannels();
            foreach (ModAssetEditPanelConfig item in modManagerConfig.ModAssetEditPanelConfigs)
            {
                // If two configs share an asset type, the later one wins.
                modAssetEditPanelDict[item.ModAssetType.ToString()] = item;
            }
            isInit = true;

            // An editor that already exists is kept, so its state survives if Init runs again.
            if (localModEditor == null)
            {
                localModEditor = new LocalModEditor();
            }

            // Cleared so that a repeated Init does not add the loaders twice.
            modLoaders.Clear();
            modLoaders.Add(localModEditor);
            foreach ((byte channelId, IChannel channel) in channelDict)
            {
                modLoaders.Add(channel);
            }
            foreach (IModLoader modLoader in modLoaders)
            {
                if (modLoader is IChannelModLoader channelModLoader)
                {
                    // If two loaders report the same ChannelId, the later one in modLoaders wins.
                    channelModLoaderDict[channelModLoader.ChannelId] = channelModLoader;
                }
            }

            // On the first run modRunner is still null, so RefreshMods skips its restart branch
            // and the runner is created and set up here instead.
            RefreshMods();
            modRunner = new ModRunner();
            modRunner.Init(loadedMods);
            modRunner.Setup();
        }

        private void InitChannels()
        {
            channelConfigs.Clear();
            if (modManagerConfig.ChannelConfigs.IsNotNullOrEmpty())
            {
                foreach (ChannelConfig channelConfig in modManagerConfig.ChannelConfigs)
                {
                    channelConfigs[channelConfig.ChannelId] = channelConfig;
                }
            }

            List<IChannel> channels = new List<IChannel>();
            new ModChannelFactory().CreateProducts(channels);
            channelDict.Clear();
            foreach (IChannel channel in channels)
            {
                channelDict[channel.ChannelId] = channel;
                channel.Init();
            }
        }

        /// <summary>
        /// Asks each loader to rescan, then rebuilds loadedMods from their Mods in loader order. If
        /// the runner already exists, it is restarted on the new list in the order Shutdown, Init,
        /// Setup.
        /// </summary>
        private void RefreshMods()
        {
            loadedMods.Clear();
            foreach (IModLoader modLoader in modLoaders)
            {
                modLoader.RefreshMods();
                foreach (IMod mod in modLoader.Mods)
                {
                    loadedMods.Add(mod);
                }
            }

            if (modRunner != null)
            {
                modRunner.Shutdown();
                modRunner.Init(loadedMods);
                modRunner.Setup();
            }
        }

        /// <summary>
        /// Removes the mod from all three places that track it: the manager's list, the local
        /// editor and the runner, which it addresses by the mod's location.
        /// </summary>
        public void RemoveMod(LocalMod mod)
        {
            loadedMods.Remove(mod);
            localModEditor.RemoveMod(mod);
            modRunner.RemoveMod(mod.Location);
        }

        /// <summary>
        /// Re-registers an edited mod. It adds the mod to the list if it is missing, takes it out
        /// of the runner, reloads it through the loader for its channel id, and adds it back with
        /// its earlier enabled state. A null mod is ignored.
        /// </summary>
        public void EditedModAsset(IMod mod)
        {
            if (mod == null)
            {
                return;
            }
            ModLocation location = mod.Location;
            if (!loadedMods.Contains(mod))
            {
                loadedMods.Add(mod);
            }
            // Read before RemoveMod, because after removal the runner no longer holds the mod's
            // enabled state.
            bool enable = modRunner.IsEnable(location);
            modRunner.RemoveMod(location);
            if (channelModLoaderDict.TryGetValue(location.ChannelId, out IChannelModLoader channelModLoader))
            {
                channelModLoader.ReloadMod(mod);
            }
            else
            {
                // With no matching loader, the mod has already been removed from the runner and is
                // not added back.
                return;
            }
            modRunner.AddMod(mod, enable);
        }

        /// <summary>
        /// Returns false, without creating a second root, when edit mode is already on. Otherwise
        /// it instantiates the edit root prefab with no parent and hides the start menu by
        /// disabling the Canvas on the root of the StartMainPanel's hierarchy.
        /// </summary>
        public bool EnterModEditMode()
        {
            if (isInModEditMode)
            {
                return false;
            }
            isInModEditMode = true;
            modEditUIRoot = GameObject.Instantiate(modManagerConfig.ModEditRootPrefab, null, false);
            StartMainPanel startMainPanel = GameObject.FindObjectOfType<StartMainPanel>();
            if (startMainPanel != null)
            {
                startMainPanel.transform.root.GetComponent<Canvas>().enabled = false;
            }
            return true;
        }

        /// <summary>
        /// Undoes EnterModEditMode: it destroys the edit root and re-enables the start menu canvas.
        /// It returns false if edit mode was not on.
        /// </summary>
        public bool ExitModEditMode()
        {
            if (!isInModEditMode)
            {
                return false;
            }
            isInModEditMode = false;
            GameObject.Destroy(modEditUIRoot.gameObject);
            modEditUIRoot = null;
            StartMainPanel startMainPanel = GameObject.FindObjectOfType<StartMainPanel>();
            if (startMainPanel != null)
            {
                startMainPanel.transform.root.GetComponent<Canvas>().enabled = true;
            }
            return true;
        }

        /// <summary>
        /// Looks up the panel config by assetType; an unknown type returns false with a null panel.
        /// The panel is pushed under the edit root when NeedModEditMode is set, and otherwise
        /// beside the StartMainPanel (under its parent), or with no parent if none exists. A panel
        /// that does not implement IModAssetEditPanel is destroyed, and the method returns false.
        /// </summary>
        public bool TryOpenModAssetEdit(IMod mod, IModAsset modAsset, string assetType, bool isClone, out IModAssetEditPanel modAssetEditPanel)
        {
            // 确保3D模型切换时不会卡死
            ModelNs.ModelLoadManager.Instance.Release();
            if (!modAssetEditPanelDict.TryGetValue(assetType, out ModAssetEditPanelConfig modAssetEditPanelConfig))
            {
                modAssetEditPanel = null;
                return false;
            }
            UINs.DataEditNs.DataEditPanelBase dataEditPanel = null;
            if (modAssetEditPanelConfig.NeedModEditMode)
            {
                // The return value is ignored. If edit mode is already on, the existing
                // modEditUIRoot is reused as the parent.
                EnterModEditMode();
                dataEditPanel = Singleton<UIManager>.Instance.PushPanel(new UINs.UIPanelContext<UINs.DataEditNs.DataEditPanelBase>(modAssetEditPanelConfig.EditPanelName, modEditUIRoot.UIRoot));
            }
            else
            {
                StartMainPanel startMainPanel = GameObject.FindObjectOfType<StartMainPanel>();
                Transform parentTransform = startMainPanel != null && startMainPanel ? startMainPanel.transform.parent : null;
                dataEditPanel = Singleton<UIManager>.Instance.
                    PushPanel(new UINs.UIPanelContext<UINs.DataEditNs.DataEditPanelBase>(modAssetEditPanelConfig.EditPanelName, parentTransform));
            }
            if (modAssetEditPanelConfig.NeedModEditMode)
            {
                // Closing the panel leaves edit mode, which destroys the edit root and brings the
                // start menu canvas back.
                dataEditPanel.OnClose.AddListener(() =>
                {
                    ExitModEditMode();
                });
            }
            if (dataEditPanel is IModAssetEditPanel modAssetEditPanel2)
            {
                modAssetEditPanel = modAssetEditPanel2;
                modAssetEditPanel.SetData(mod, modAsset, isClone);
                return true;
            }
            else
            {
                // This uses Unity's bool test, so a panel that was never created or is already
                // destroyed is skipped.
                if (dataEditPanel)
                {
                    dataEditPanel.DestoryPanel();
                }
                modAssetEditPanel = null;
                return false;
            }
        }

        /// <summary>
        /// Returns false when the asset holder does not remove the asset. On success it restarts
        /// the mod in the runner if the mod was set up. An exception from the restart is only
        /// logged, so the call still returns true once the asset is gone.
        /// </summary>
        public bool TryRemoveModAsset(IMod mod, IModAsset modAsset)
        {
            if (mod.AssetHolder.RemoveAsset(modAsset))
            {
                try
                {
                    modRunner.RestartIfSetup(mod.Location);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return true;
            }
            return false;
        }

        public bool TryGetChannel(byte channelId, out IChannel channel)
        {
            return channelDict.TryGetValue(channelId, out channel);
        }

        public bool TryGetChannel(ModLocation mod, out IChannel channel)
        {
            return channelDict.TryGetValue(mod.ChannelId, out channel);
        }

        /// <summary>
        /// Reads from the config entries and does not depend on whether a channel with that id was
        /// created.
        /// </summary>
        public bool TryGetChannelConfig(byte channelId, out ChannelConfig channelConfig)
        {
            return channelConfigs.TryGetValue(channelId, out channelConfig);
        }

        /// <summary>
        /// Appends to the caller's collection without clearing it, so items already in it stay.
        /// </summary>
        public void GetMods(ICollection<IMod> mods)
        {
            foreach (IMod mod in loadedMods)
            {
                mods.Add(mod);
            }
        }
    }
}
