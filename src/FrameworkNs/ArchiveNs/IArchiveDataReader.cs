using System;
using System.Collections.Generic;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// A source of archives. ReadAllDataBlockGroup lists them with only the preload data types
    /// read; Read fills a group with all of its blocks.
    /// </summary>
    public interface IArchiveDataReader
    {
        IEnumerable<DataBlockGroup> ReadAllDataBlockGroup(IList<Type> preloadArchiveDataTypes);

        void Read(DataBlockGroup dataBlockGroup);

        void Remove(DataBlockGroup dataBlockGroup);
    }
}
