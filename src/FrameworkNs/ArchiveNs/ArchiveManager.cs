/*
 * Keeps the list of saved archives gathered from every registered reader, tracks which archive is
 * current, and writes saves through one reader-writer. InitAsync must run first: it sets the
 * reader-writer, the format version and the preload types, then builds the list. Loading takes two
 * steps: SetArchiveInfoToBeLoaded picks an entry, then stepping LoadArchiveAsync reads it and
 * makes it current. Every save path copies or fills a DataBlockGroup and ends in Write. Write
 * stamps the ArchiveInfoData, hands the group to the reader-writer, and then adds or replaces the
 * listed entry of that unique name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Lists the saved archives of every registered reader, loads one as the current archive, and
    /// writes archives through the reader-writer given to InitAsync.
    /// </summary>
    public class ArchiveManager
    {
        /// <summary>
        /// AutoSaveArchive checks for this prefix before adding it, so auto-saving an archive named
        /// "A" writes "Auto_A", and auto-saving "Auto_A" writes to "Auto_A" again rather than
        /// "Auto_Auto_A".
        /// </summary>
        private const string AutoSavePrefix = "Auto_";

        /// <summary>
        /// Reader order matters in ReloadAllArchiveInfo: when two readers hold the same name with
        /// equal SaveTime, the earlier reader's entry stays.
        /// </summary>
        private readonly List<IArchiveDataReader> readers = new List<IArchiveDataReader>();
        private readonly List<ArchiveInfo> archiveInfos = new List<ArchiveInfo>();
        /// <summary>
        /// Rebuilt by each InitAsync with ArchiveInfoData first, so every listed archive has its
        /// info data read.
        /// </summary>
        private readonly List<Type> preloadTypes = new List<Type>();
        /// <summary>
        /// The only target of writes; it stays null until InitAsync, and until then Write logs an
        /// error and saves nothing.
        /// </summary>
        private IArchiveDataRW readerWriter;
        /// <summary>
        /// Consumed by LoadArchiveAsync and cleared by SetLoadedArchive.
        /// </summary>
        private ArchiveInfo archiveInfoToBeLoaded;

        /// <summary>
        /// The archive format version that saves are written with.
        /// </summary>
        public uint Version { get; private set; }

        /// <summary>
        /// A read-only view of the live list, so reloads, saves and deletes show through it.
        /// </summary>
        public IReadOnlyList<IArchiveInfo> ArchiveInfos => archiveInfos;

        public bool HasArchiveInfo => archiveInfos.Count > 0;

        public Archive CurArchive { get; private set; }

        public bool IsLoadedArchive { get; private set; }

        public void RegisterArchiveDataReader(IArchiveDataReader reader)
        {
            // Null and repeated readers are ignored, so InitAsync can register the reader-writer
            // even if it was already registered by hand.
            if (reader != null && !readers.Contains(reader))
            {
                readers.Add(reader);
            }
        }

        public IEnumerator InitAsync(uint version, IArchiveDataRW archiveDataRW, IList<Type> preloadArchiveDataTypes)
        {
            // InitAsync does all of its work on the first step; the yield break only lets it run
            // as a coroutine.
            Version = version;
            readerWriter = archiveDataRW;
            // The reader-writer is also registered as a reader so that archives it wrote are
            // listed.
            RegisterArchiveDataReader(archiveDataRW);
            // Cleared first so that a second InitAsync does not keep types from the first.
            preloadTypes.Clear();
            preloadTypes.Add(typeof(ArchiveInfoData));
            if (preloadArchiveDataTypes != null)
            {
                preloadTypes.AddRange(preloadArchiveDataTypes);
            }
            ReloadAllArchiveInfo();
            yield break;
        }

        /// <summary>
        /// Lists again what every reader holds. When two readers hold an archive of the same
        /// name, the one saved last is kept.
        /// </summary>
        public void ReloadAllArchiveInfo()
        {
            // The list is rebuilt from scratch, so entries added by earlier saves only remain if a
            // reader still holds them.
            archiveInfos.Clear();
            foreach (var reader in readers)
            {
                IEnumerable<DataBlockGroup> groups;
                try
                {
                    // ToList forces the enumeration inside the try, so a failure partway through
                    // is caught too; that reader is skipped and the others are still listed.
                    groups = reader.ReadAllDataBlockGroup(preloadTypes).ToList();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
                foreach (var group in groups)
                {
                    var info = new ArchiveInfo(group, reader);
                    // Entries are deduplicated by unique name. For example, reader A holds "X"
                    // saved at 100 and reader B holds "X" at 200, so B's entry replaces A's; an
                    // equal time keeps A's.
                    var index = archiveInfos.FindIndex(i => i.ArchiveUniqueName == info.ArchiveUniqueName);
                    if (index < 0)
                    {
                        archiveInfos.Add(info);
                    }
                    else if (archiveInfos[index].SaveTime < info.SaveTime)
                    {
                        archiveInfos[index] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is listed; on a tie, the entry that comes first in the list is
        /// returned.
        /// </summary>
        public IArchiveInfo GetLaststArchiveInfo()
        {
            ArchiveInfo latest = null;
            foreach (var info in archiveInfos)
            {
                if (latest == null || info.SaveTime > latest.SaveTime)
                {
                    latest = info;
                }
            }
            return latest;
        }

        /// <summary>
        /// A new, empty archive with the given display name; it is listed once it is saved.
        /// </summary>
        public Archive CreateNewArchive(string displayName)
        {
            // The new group gets a fresh unique name and the reader-writer as its reader; it is
            // not listed until Write succeeds.
            var info = new ArchiveInfo(new DataBlockGroup(NewUniqueName()), readerWriter);
            var infoData = info.InfoData;
            infoData.DisplayName = displayName;
            // Write only fills CreateTime when it is 0, so this value survives the first save.
            infoData.CreateTime = DateTime.Now.Ticks;
            // The archive is marked as new; Write clears that mark after a successful write.
            return new Archive(info, true);
        }

        public void SetLoadedArchive(Archive archive)
        {
            CurArchive = archive;
            IsLoadedArchive = archive != null;
            archiveInfoToBeLoaded = null;
        }

        /// <summary>
        /// The archive that the next LoadArchiveAsync reads; the current one counts as unloaded
        /// until then.
        /// </summary>
        public void SetArchiveInfoToBeLoaded(IArchiveInfo archiveInfo)
        {
            // Anything that is not an ArchiveInfo becomes null here, so the next LoadArchiveAsync
            // starts a new game instead.
            archiveInfoToBeLoaded = archiveInfo as ArchiveInfo;
            IsLoadedArchive = false;
        }

        /// <summary>
        /// Reads the archive set to be loaded and makes it current. With none set, a new archive
        /// becomes current at once and null is returned.
        /// </summary>
        public IEnumerator LoadArchiveAsync()
        {
            // The pending entry is cleared before loading, so a second call does not read the same
            // archive again.
            var info = archiveInfoToBeLoaded;
            archiveInfoToBeLoaded = null;
            if (info == null)
            {
                SetLoadedArchive(CreateNewArchive("New Game"));
                // Callers get null instead of an enumerator and must check for it before stepping
                // the result.
                return null;
            }
            return LoadArchive(info);
        }

        /// <summary>
        /// Being an iterator, this method does nothing until it is stepped. The first step reads
        /// the group and yields; the second step makes the archive current.
        /// </summary>
        private IEnumerator LoadArchive(ArchiveInfo info)
        {
            try
            {
                // A failed read is only logged; the archive still becomes current with whatever
                // blocks the group holds.
                info.Reader.Read(info.DataBlockGroup);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            info.ClearCache();
            yield return null;
            SetLoadedArchive(new Archive(info, false));
        }

        public void SaveArchive(Archive archive)
        {
            if (archive == null)
            {
                return;
            }
            Write(archive, archive.Info, archive.Info.DisplayName, false);
        }

        /// <summary>
        /// Saves the archive over another listed archive, which it becomes.
        /// </summary>
        public void SaveAsArchive(Archive archive, IArchiveInfo overrideArchiveInfo)
        {
            if (archive == null || overrideArchiveInfo == null)
            {
                return;
            }
            // The blocks are copied into a group under the target's unique name, and the archive
            // is switched to it, so later plain saves go there too.
            var info = CopyTo(archive, overrideArchiveInfo.ArchiveUniqueName);
            archive.Info = info;
            Write(archive, info, overrideArchiveInfo.DisplayName, false);
        }

        /// <summary>
        /// Saves the archive under a new name; a listed archive of that name is overwritten.
        /// </summary>
        public void SaveAsArchive(Archive archive, string archiveName)
        {
            if (archive == null)
            {
                return;
            }
            // Matches on FullName, which includes the auto-save mark, and reuses that entry's
            // unique name; with no match, a new unique name is made.
            var match = archiveInfos.FirstOrDefault(i => i.FullName == archiveName);
            var info = CopyTo(archive, match != null ? match.ArchiveUniqueName : NewUniqueName());
            archive.Info = info;
            Write(archive, info, archiveName, false);
        }

        /// <summary>
        /// Writes a copy of the archive to its automatic save; the current archive stays as it is.
        /// </summary>
        public void AutoSaveArchive(Archive archive)
        {
            if (archive == null)
            {
                return;
            }
            // The archive passes null to Write, so its Info and IsNewArchive stay untouched; only
            // the copy is listed.
            var uniqueName = archive.Info.ArchiveUniqueName;
            if (!uniqueName.StartsWith(AutoSavePrefix))
            {
                uniqueName = AutoSavePrefix + uniqueName;
            }
            var info = CopyTo(archive, uniqueName);
            // The live state is written into the copy, not into the archive's own group.
            archive.WriteDatas(info.DataBlockGroup);
            Write(null, info, archive.Info.DisplayName, true);
        }

        public void DeleteArchive(IArchiveInfo archiveInfo)
        {
            if (!(archiveInfo is ArchiveInfo info))
            {
                return;
            }
            try
            {
                // The group is removed from its own reader and also from the reader-writer when
                // that is a different object. A failure is logged, but the entry still leaves the
                // list.
                info.Reader?.Remove(info.DataBlockGroup);
                if (readerWriter != null && info.Reader != readerWriter)
                {
                    readerWriter.Remove(info.DataBlockGroup);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            archiveInfos.Remove(info);
        }

        /// <summary>
        /// A group of the given name holding every block of the archive, with the reader-writer as
        /// its reader.
        /// </summary>
        private ArchiveInfo CopyTo(Archive archive, string uniqueName)
        {
            // The new blocks get the same byte arrays as the source blocks, because SetDatas keeps
            // the reference it is given.
            var group = new DataBlockGroup(uniqueName);
            var blocks = new List<DataBlock>();
            archive.Info.DataBlockGroup.GetAllDataBlocks(blocks);
            foreach (var block in blocks)
            {
                group.NewDataBlock(block.ArchiveDataIdentity, block.ArchiveDataType).SetDatas(block.DataBytes);
            }
            return new ArchiveInfo(group, readerWriter);
        }

        private void Write(Archive archive, ArchiveInfo info, string displayName, bool isAutoSave)
        {
            // When there is no reader-writer, nothing is changed: not the group, not the info
            // data, not the list.
            if (readerWriter == null)
            {
                Debug.LogError("ArchiveManager has no reader-writer");
                return;
            }
            // One timestamp serves both fields, so a first save has CreateTime equal to SaveTime.
            var now = DateTime.Now.Ticks;
            // The modules' data goes into the group first; the ArchiveInfoData block written
            // afterwards overrides whatever the archive put there under that identity.
            archive?.WriteDatas(info.DataBlockGroup);
            var infoData = info.InfoData;
            infoData.DisplayName = displayName;
            if (infoData.CreateTime == 0)
            {
                infoData.CreateTime = now;
            }
            infoData.SaveTime = now;
            infoData.ArchiveVersion = Version;
            infoData.GameVersion = Application.version;
            infoData.IsAutoSave = isAutoSave;
            ArchiveUtility.Write(info.DataBlockGroup, infoData);
            try
            {
                readerWriter.Write(info.DataBlockGroup);
            }
            catch (Exception e)
            {
                // On a failed write, the info data fields have already been changed in memory, but
                // the cache, the new-archive mark and the list are left as they were.
                Debug.LogException(e);
                return;
            }
            info.ClearCache();
            if (archive != null)
            {
                archive.IsNewArchive = false;
            }
            // The listed entry with this unique name is added or replaced, so it now points at the
            // reader-writer.
            var index = archiveInfos.FindIndex(i => i.ArchiveUniqueName == info.ArchiveUniqueName);
            if (index < 0)
            {
                archiveInfos.Add(info);
            }
            else
            {
                archiveInfos[index] = info;
            }
        }

        private string NewUniqueName()
        {
            // The base name is a timestamp down to milliseconds; if it is taken, "_1", "_2" and so
            // on are appended until the name is free.
            var baseName = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            var name = baseName;
            // The current archive is checked as well because a new, unsaved archive is not in the
            // list yet.
            for (int i = 1; archiveInfos.Any(a => a.ArchiveUniqueName == name) || (CurArchive != null && CurArchive.Info.ArchiveUniqueName == name); i++)
            {
                name = baseName + "_" + i;
            }
            return name;
        }
    }
}
