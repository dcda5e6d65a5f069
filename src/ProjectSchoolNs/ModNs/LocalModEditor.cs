/*
 * Manages mods stored as subfolders of a LocalMods directory under Unity's persistent data path,
 * and serves as the mod loader for channel 1. RefreshMods rebuilds the in-memory list from disk.
 * CreateMod, SaveMod and RemoveMod change a single mod, and CreateMod and RemoveMod keep the list
 * and the folders in step.
 */
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public class LocalModEditor : IChannelModLoader
    {
        public List<LocalMod> LocalMods => localMods;
        private readonly List<LocalMod> localMods = new List<LocalMod>();
        public readonly string LocalModsFodler = Path.Combine(Application.persistentDataPath, "LocalMods");

        IReadOnlyCollection<IMod> IModLoader.Mods => localMods;

        public void RefreshMods()
        {
            // The list is cleared before the directory check, so a missing LocalMods folder leaves
            // an empty list rather than stale entries.
            localMods.Clear();
            if (!Directory.Exists(LocalModsFodler))
                return;

            foreach (var path in Directory.EnumerateDirectories(LocalModsFodler))
            {
                var metadataPath = Path.Combine(path, "metadata.json");
                // Only subfolders containing metadata.json are tried. A mod that throws while
                // loading is logged and skipped so the rest still load, and one whose
                // GenericMetadata is null after loading is left out.
                if (File.Exists(metadataPath))
                {
                    try
                    {
                        var localMod = new LocalMod();
                        localMod.Load(path);
                        if (localMod.GenericMetadata is null)
                            continue;

                        localMods.Add(localMod);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        public void ReloadMod(IMod mod)
        {
            // Mods from other loaders are ignored.
            if (mod is not LocalMod localMod)
                return;

            localMod.Reload();
        }

        public LocalMod CreateMod(ulong uid, string modName)
        {
            // A uid of 0 means a new one is generated. The folder name is the mod name joined
            // directly to the uid, so "MyMod" with uid 42 gives "MyMod42".
            if (uid == 0)
                uid = ModLocation.CreateUID();

            var modFloder = Path.Combine(LocalModsFodler, modName + uid);
            // An existing folder causes a throw instead of being reused or overwritten.
            if (Directory.Exists(modFloder))
                throw new Exception("文件夹已存在");

            Directory.CreateDirectory(modFloder);

            var localMod = new LocalMod();
            localMod.NewMod(uid, modFloder);
            // The mod is saved to disk before it joins the list.
            SaveMod(localMod);

            localMods.Add(localMod);

            return localMod;
        }

        public void SaveMod(LocalMod mod)
        {
            mod.Save();
        }

        public void RemoveMod(LocalMod mod)
        {
            // The mod leaves the list even if its folder is already gone; an existing folder is
            // deleted recursively with all its contents.
            localMods.Remove(mod);
            if (!Directory.Exists(mod.Folder))
                return;

            Directory.Delete(mod.Folder, true);
        }

        public byte ChannelId => 1;
    }
}
