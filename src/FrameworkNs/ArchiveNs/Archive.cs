using System;
using System.Collections.Generic;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// A loaded archive: its datas, decoded on first request and kept, so modules read back the
    /// same objects they wrote until the archive is written out.
    /// </summary>
    public class Archive
    {
        private readonly Dictionary<Type, IArchiveData> datas = new Dictionary<Type, IArchiveData>();

        public ArchiveInfo Info { get; internal set; }

        /// <summary>
        /// True until the archive is first written out or when it was not read from a save.
        /// </summary>
        public bool IsNewArchive { get; internal set; }

        public Archive(ArchiveInfo info, bool isNewArchive)
        {
            Info = info;
            IsNewArchive = isNewArchive;
        }

        public T GetData<T>() where T : IArchiveData, new()
        {
            if (!datas.TryGetValue(typeof(T), out var data))
            {
                data = new T();
                if (!IsNewArchive && ArchiveUtility.TryRead(Info.DataBlockGroup, data) && data is ArchiveData archiveData)
                {
                    archiveData.IsEmpty = false;
                }
                datas[typeof(T)] = data;
            }
            return (T)data;
        }

        /// <summary>
        /// Writes every requested data into the group, keeping the blocks no one asked for.
        /// </summary>
        internal void WriteDatas(DataBlockGroup dataBlockGroup)
        {
            foreach (var data in datas.Values)
            {
                ArchiveUtility.Write(dataBlockGroup, data);
            }
        }
    }
}
