using System;
using System.Collections.Generic;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// An archive as listed by a reader: its data block group (preloaded, or complete once read)
    /// and the reader it came from.
    /// </summary>
    public class ArchiveInfo : IArchiveInfo
    {
        private readonly Dictionary<Type, IArchiveData> infoDatas = new Dictionary<Type, IArchiveData>();

        public DataBlockGroup DataBlockGroup { get; }
        public IArchiveDataReader Reader { get; }

        public ArchiveInfo(DataBlockGroup dataBlockGroup, IArchiveDataReader reader)
        {
            DataBlockGroup = dataBlockGroup;
            Reader = reader;
        }

        public ArchiveInfoData InfoData => GetInfoData<ArchiveInfoData>();

        public string ArchiveUniqueName => DataBlockGroup.ArchiveUniqueName;
        public string DisplayName => string.IsNullOrEmpty(InfoData.DisplayName) ? ArchiveUniqueName : InfoData.DisplayName;
        public string FullName => IsAutoSave ? DisplayName + "(Auto)" : DisplayName;
        public long CreateTime => InfoData.CreateTime;
        public long SaveTime => InfoData.SaveTime;
        public uint Version => InfoData.ArchiveVersion;
        public string GameVersion => InfoData.GameVersion;
        public bool IsAutoSave => InfoData.IsAutoSave;

        public T GetInfoData<T>() where T : IArchiveData, new()
        {
            if (!infoDatas.TryGetValue(typeof(T), out var data))
            {
                data = new T();
                ArchiveUtility.TryRead(DataBlockGroup, data);
                infoDatas[typeof(T)] = data;
            }
            return (T)data;
        }

        /// <summary>
        /// Drops the decoded info datas after the group's blocks changed.
        /// </summary>
        public void ClearCache()
        {
            infoDatas.Clear();
        }
    }
}
