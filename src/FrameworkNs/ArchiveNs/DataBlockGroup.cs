/*
 * Holds the encoded blocks of one archive in a dictionary keyed by identity, so a group never has
 * two blocks with the same identity. Writers fill a group through NewDataBlock, and readers look
 * blocks up by identity.
 */
using System.Collections.Generic;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// The data blocks of one archive, keyed by identity. ArchiveUniqueName names the archive's
    /// file or folder.
    /// </summary>
    public class DataBlockGroup
    {
        /// <summary>
        /// Keys use the dictionary's default string comparison, which is ordinal and
        /// case-sensitive.
        /// </summary>
        private readonly Dictionary<string, DataBlock> dataBlocks = new Dictionary<string, DataBlock>();

        public string ArchiveUniqueName { get; }

        public DataBlockGroup(string archiveUniqueName)
        {
            ArchiveUniqueName = archiveUniqueName;
        }

        public bool HasDataBlock()
        {
            return dataBlocks.Count > 0;
        }

        public bool HasDataBlock(string archiveDataIdentity)
        {
            return dataBlocks.ContainsKey(archiveDataIdentity);
        }

        public bool TryGetDataBlock(string archiveDataIdentity, out DataBlock dataBlock)
        {
            return dataBlocks.TryGetValue(archiveDataIdentity, out dataBlock);
        }

        /// <summary>
        /// Adds an empty block, replacing any block with the same identity.
        /// </summary>
        public DataBlock NewDataBlock(string archiveDataIdentity, ArchiveDataType archiveDataType)
        {
            var dataBlock = new DataBlock(archiveDataIdentity, archiveDataType);
            dataBlocks[archiveDataIdentity] = dataBlock;
            return dataBlock;
        }

        public void RemoveDataBlock(string archiveDataIdentity)
        {
            dataBlocks.Remove(archiveDataIdentity);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it; the order follows the dictionary's
        /// enumeration.
        /// </summary>
        public void GetAllDataBlocks(List<DataBlock> result)
        {
            result.AddRange(dataBlocks.Values);
        }

        /// <summary>
        /// Removes every block but keeps ArchiveUniqueName.
        /// </summary>
        public void Clean()
        {
            dataBlocks.Clear();
        }
    }
}
