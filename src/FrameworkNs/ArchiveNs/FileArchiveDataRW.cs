/*
 * Stores each archive as a folder under the file accessor's root, and each data block as a file
 * named by its identity plus its encoding's extension. Loading all archives scans every folder but
 * reads only the preload types, trying each identity in turn. Read loads every file of one
 * archive, and Write replaces that folder's contents completely.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FrameworkNs.FileSystemNs;
using UnityEngine;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Archives as plain files: one folder per archive, one file per data block named by its
    /// identity and encoding's extension.
    /// </summary>
    public class FileArchiveDataRW : IArchiveDataRW
    {
        private readonly IFileAccessorForPath fileAccessor;

        public FileArchiveDataRW(IFileAccessorForPath fileAccessor)
        {
            this.fileAccessor = fileAccessor;
        }

        public IEnumerable<DataBlockGroup> ReadAllDataBlockGroup(IList<Type> preloadArchiveDataTypes)
        {
            var result = new List<DataBlockGroup>();
            // The folder name becomes the archive's unique name.
            foreach (var directory in fileAccessor.EnumeratorDirectories(""))
            {
                var dataBlockGroup = new DataBlockGroup(Path.GetFileName(directory));
                foreach (var type in preloadArchiveDataTypes)
                {
                    // Types that are null or not IArchiveData are skipped rather than failing the
                    // whole scan.
                    if (type == null || !typeof(IArchiveData).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    var archiveDataType = ArchiveUtility.GetArchiveDataTypeByType(type);
                    // Identities are tried in the order ArchiveUtility gives them, and the first
                    // that yields a non-empty file ends the search, so at most one block per type
                    // is read.
                    foreach (var identity in ArchiveUtility.GetArchiveDataIdentity(type))
                    {
                        if (TryReadBlock(dataBlockGroup, identity, archiveDataType))
                        {
                            break;
                        }
                    }
                }
                // Folders holding none of the preload blocks are left out of the result.
                if (dataBlockGroup.HasDataBlock())
                {
                    result.Add(dataBlockGroup);
                }
            }
            return result;
        }

        private bool TryReadBlock(DataBlockGroup dataBlockGroup, string identity, ArchiveDataType archiveDataType)
        {
            byte[] bytes;
            try
            {
                bytes = fileAccessor.LoadFileBytes(GetBlockPath(dataBlockGroup.ArchiveUniqueName, identity, archiveDataType));
            }
            catch (Exception e)
            {
                // A failing load is logged and treated as a missing file, so one unreadable block
                // does not stop the scan.
                Debug.LogException(e);
                return false;
            }
            if (bytes == null || bytes.Length == 0)
            {
                return false;
            }
            dataBlockGroup.NewDataBlock(identity, archiveDataType).SetDatas(bytes);
            return true;
        }

        private static string GetBlockPath(string archiveUniqueName, string identity, ArchiveDataType archiveDataType)
        {
            return Path.Combine(archiveUniqueName, identity + ArchiveUtility.GetExtensionByArchiveDataType(archiveDataType));
        }

        public void Read(DataBlockGroup dataBlockGroup)
        {
            // Clearing first means the group holds only what is on disk now; empty files are
            // skipped.
            dataBlockGroup.Clean();
            foreach (var file in fileAccessor.EnumeratorFiles(dataBlockGroup.ArchiveUniqueName, "*"))
            {
                var extension = Path.GetExtension(file);
                var bytes = fileAccessor.LoadFileBytes(file);
                if (bytes == null || bytes.Length == 0)
                {
                    continue;
                }
                // The file name without its extension becomes the identity, and the extension
                // picks the encoding.
                dataBlockGroup.NewDataBlock(Path.GetFileNameWithoutExtension(file), ArchiveUtility.GetArchiveDataTypeByExtension(extension))
                    .SetDatas(bytes);
            }
        }

        public void Remove(DataBlockGroup dataBlockGroup)
        {
            fileAccessor.DeleteDirectory(dataBlockGroup.ArchiveUniqueName);
        }

        public void Write(DataBlockGroup dataBlockGroup)
        {
            // Deleting the folder first removes files of blocks no longer in the group. Empty
            // blocks are not written, just as the readers skip empty files.
            fileAccessor.DeleteDirectory(dataBlockGroup.ArchiveUniqueName);
            var dataBlocks = new List<DataBlock>();
            dataBlockGroup.GetAllDataBlocks(dataBlocks);
            foreach (var dataBlock in dataBlocks)
            {
                if (dataBlock.DataBytes == null || dataBlock.DataBytes.Length == 0)
                {
                    continue;
                }
                fileAccessor.WriteFile(GetBlockPath(dataBlockGroup.ArchiveUniqueName, dataBlock.ArchiveDataIdentity, dataBlock.ArchiveDataType),
                    dataBlock.DataBytes);
            }
        }
    }
}
