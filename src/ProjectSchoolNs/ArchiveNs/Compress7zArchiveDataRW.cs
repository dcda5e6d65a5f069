/*
 * Stores each archive as one zip file named after the group's unique name plus the save extension.
 * Every data block is an entry whose path is its identity with dots turned into backslashes,
 * followed by its type's extension. ReadAllDataBlockGroup lists save files and builds a group per
 * file holding only the requested preload types, and yields only groups that got at least one
 * block. Read later empties a group and loads every entry into it. Write rebuilds the whole zip in
 * memory from the group's blocks and replaces the file, restoring the previous bytes if writing
 * fails. Most errors are logged rather than thrown, so callers see empty or partial groups instead
 * of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FrameworkNs.ArchiveNs;
using FrameworkNs.FileSystemNs;
using UnityEngine;

namespace ProjectSchoolNs.ArchiveNs
{
    public class Compress7zArchiveDataRW : IArchiveDataRW
    {
        const string archiveFileEx = ".save1";
        const string archiveFileSearchPattern = "*.save1";

        /// <summary>
        /// Every path passed to it is a bare file name relative to its root; Read(group, bytes)
        /// never uses it.
        /// </summary>
        IFileAccessorForPath archiveFileAccessor;

        public Compress7zArchiveDataRW(IFileAccessorForPath archiveFileAccessor)
        {
            this.archiveFileAccessor = archiveFileAccessor;
        }

        /// <summary>
        /// An iterator, so nothing runs until it is enumerated; the file listing happens on the
        /// first MoveNext.
        /// </summary>
        public IEnumerable<DataBlockGroup> ReadAllDataBlockGroup(IList<Type> preloadArchiveDataTypes)
        {
            string[] archiveFilePaths;
            try
            {
                // A listing error is logged and ends the sequence empty.
                archiveFilePaths = archiveFileAccessor.EnumeratorFiles("", archiveFileSearchPattern).ToArray();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                yield break;
            }
            if (archiveFilePaths.Length == 0)
            {
                yield break;
            }

            for (int i = 0; i < archiveFilePaths.Length; i++)
            {
                string archiveFilePath = archiveFilePaths[i];
                // The group name is the file name without its extension, e.g. "slot1.save1"
                // becomes "slot1", and Read and Write append the extension again.
                DataBlockGroup dataBlockGroup = new DataBlockGroup(System.IO.Path.GetFileNameWithoutExtension(archiveFilePath));
                PreloadArchiveDatas(dataBlockGroup, preloadArchiveDataTypes);
                // Files holding none of the preload types, or unreadable files, yield no group.
                if (dataBlockGroup.HasDataBlock())
                {
                    yield return dataBlockGroup;
                }
            }
        }

        /// <summary>
        /// A load failure leaves fileBytes null, which the overload turns into an emptied group.
        /// </summary>
        public void Read(DataBlockGroup dataBlockGroup)
        {
            byte[] fileBytes = null;
            try
            {
                fileBytes = archiveFileAccessor.LoadFileBytes(dataBlockGroup.ArchiveUniqueName + archiveFileEx);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            this.Read(dataBlockGroup, fileBytes);
        }

        /// <summary>
        /// The group is cleared first, so null or corrupt bytes leave it empty rather than holding
        /// old blocks.
        /// </summary>
        public void Read(DataBlockGroup dataBlockGroup, byte[] fileBytes)
        {
            //清空
            dataBlockGroup.Clean();

            if (fileBytes == null)
            {
                return;
            }
            try
            {
                using (MemoryStream ms = new MemoryStream(fileBytes))
                {
                    using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in zipArchive.Entries)
                        {
                            // 获取条目的完整路径
                            string entryFullName = entry.FullName;

                            // 如果是文件夹则跳过
                            if (string.IsNullOrEmpty(entryFullName))
                            {
                                continue;
                            }
                            // A name ending in a slash or backslash is a directory entry.
                            if (entryFullName[^1] == '/' || entryFullName[^1] == '\\')
                            {
                                continue;
                            }

                            // 获取扩展名
                            var extension = Path.GetExtension(entryFullName);
                            var archiveDataType = ArchiveUtility.GetArchiveDataTypeByExtension(extension);
                            // Drops the last extension and maps both separators to dots, so
                            // "a\b\c.x" gives "a.b.c", the inverse of the key built in Write; a
                            // name with no dot makes the range throw, which the outer catch logs,
                            // and no further entries are read.
                            var archiveDataIdentity = entryFullName[0..entryFullName.LastIndexOf('.')].Replace('\\', '.').Replace('/', '.');

                            byte[] bytes;
                            try
                            {
                                // 提取条目到流中
                                using (BinaryReader reader = new BinaryReader(entry.Open()))
                                {
                                    // Reads the whole entry in one call, using its uncompressed
                                    // length.
                                    bytes = reader.ReadBytes((int)entry.Length);
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                continue;
                            }
                            // Empty entries make no block, matching Write, which never stores
                            // empty blocks.
                            if (bytes.Length == 0)
                            {
                                continue;
                            }
                            dataBlockGroup.NewDataBlock(archiveDataIdentity, archiveDataType).SetDatas(bytes);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Deletes only the save file; the group object keeps its blocks.
        /// </summary>
        public void Remove(DataBlockGroup dataBlockGroup)
        {
            string filePath = Path.Combine(dataBlockGroup.ArchiveUniqueName + archiveFileEx);
            archiveFileAccessor.DeleteFile(filePath);
        }

        /// <summary>
        /// Opens the file once and, for each requested type that implements IArchiveData, loads the
        /// first of its identities present in the zip; an absent file or bad zip is logged and
        /// leaves the group empty.
        /// </summary>
        void PreloadArchiveDatas(DataBlockGroup dataBlockGroup, IList<Type> preloadArchiveDataTypes)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(archiveFileAccessor.LoadFileBytes(dataBlockGroup.ArchiveUniqueName + archiveFileEx)))
                {
                    using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Read))
                    {
                        for (int i = 0; i < preloadArchiveDataTypes.Count; i++)
                        {
                            Type type = preloadArchiveDataTypes[i];
                            if (type == null)
                            {
                                continue;
                            }
                            if (!typeof(IArchiveData).IsAssignableFrom(type))
                            {
                                continue;
                            }

                            ArchiveDataType archiveDataType = ArchiveUtility.GetArchiveDataTypeByType(type);
                            var identities = ArchiveUtility.GetArchiveDataIdentity(type);
                            for (int j = 0; j < identities.Count; j++)
                            {
                                var archiveDataIdentity = identities[j];
                                bool ok = TryLoadDataBlock(zipArchive, dataBlockGroup, archiveDataIdentity, archiveDataType);
                                if (ok)
                                {
                                    // Stops at the first identity that loaded, so later identities
                                    // of a type act only as fallbacks.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        bool TryLoadDataBlock(ZipArchive zipArchive, DataBlockGroup dataBlockGroup, string archiveDataIdentity, ArchiveDataType archiveDataType)
        {
            // An identity already in the group returns false, so the caller moves on to the next
            // identity.
            if (dataBlockGroup.HasDataBlock(archiveDataIdentity))
            {
                return false;
            }

            byte[] bytes;
            string ex = ArchiveUtility.GetExtensionByArchiveDataType(archiveDataType);
            // Must match the key Write builds: identity "a.b" becomes "a\b" followed by the type's
            // extension.
            string key = archiveDataIdentity.Replace('.', '\\') + ex;
            try
            {
                ZipArchiveEntry entry = zipArchive.GetEntry(key);
                if (entry == null)
                {
                    return false;
                }

                using (BinaryReader reader = new BinaryReader(entry.Open()))
                {
                    bytes = reader.ReadBytes((int)entry.Length);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            // An empty entry counts as not found, letting the next identity be tried.
            if (bytes.Length == 0)
            {
                return false;
            }
            dataBlockGroup.NewDataBlock(archiveDataIdentity, archiveDataType).SetDatas(bytes);
            return true;
        }

        /// <summary>
        /// The old bytes are kept in memory before the file is deleted so that a failed write can
        /// put them back; if there is no old file they stay null.
        /// </summary>
        public void Write(DataBlockGroup dataBlockGroup)
        {
            List<DataBlock> dataBlocks = new List<DataBlock>();
            dataBlockGroup.GetAllDataBlocks(dataBlocks);
            byte[] previousFileBytes = null;
            try
            {
                previousFileBytes = archiveFileAccessor.LoadFileBytes(dataBlockGroup.ArchiveUniqueName + archiveFileEx);
            }
            catch (Exception)
            {
            }
            // The file is deleted before the new bytes exist, so until WriteFile succeeds there is
            // no archive on disk.
            archiveFileAccessor.DeleteFile(dataBlockGroup.ArchiveUniqueName + archiveFileEx);

            byte[] fileBytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Create))
                {
                    for (int i = 0; i < dataBlocks.Count; i++)
                    {
                        var dataBlock = dataBlocks[i];
                        var bytes = dataBlock.DataBytes;
                        // Blocks without bytes are left out of the zip.
                        if (bytes == null || bytes.Length <= 0)
                        {
                            continue;
                        }
                        string ex = ArchiveUtility.GetExtensionByArchiveDataType(dataBlock.ArchiveDataType);
                        string key = dataBlock.ArchiveDataIdentity.Replace('.', '\\') + ex;
                        try
                        {
                            using (BinaryWriter writer = new BinaryWriter(zipArchive.CreateEntry(key).Open()))
                            {
                                writer.Write(bytes);
                            }
                        }
                        catch (Exception e)
                        {
                            // An entry that fails is logged and skipped, and the remaining blocks
                            // are still written.
                            Debug.LogException(e);
                        }
                    }
                }
                // Taken after the ZipArchive is disposed, because disposing writes the zip's
                // central directory; bytes taken earlier would not form a complete zip.
                fileBytes = ms.ToArray();
            }
            try
            {
                archiveFileAccessor.WriteFile(dataBlockGroup.ArchiveUniqueName + archiveFileEx, fileBytes);
            }
            catch (Exception)
            {
                // Puts the old file back and rethrows the original exception; with no old bytes
                // nothing is restored, but the caller still gets the exception.
                if (previousFileBytes != null)
                {
                    archiveFileAccessor.DeleteFile(dataBlockGroup.ArchiveUniqueName + archiveFileEx);
                    archiveFileAccessor.WriteFile(dataBlockGroup.ArchiveUniqueName + archiveFileEx, previousFileBytes);
                }
                throw;
            }
        }
    }
} 
