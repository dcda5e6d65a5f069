using System;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// The archive's own record, written with every save and always preloaded.
    /// </summary>
    [Serializable, ArchiveDataIdentity("Framework.ArchiveInfo")]
    public class ArchiveInfoData : ArchiveData, IArchiveInfoData
    {
        public string DisplayName;
        public long CreateTime;
        public long SaveTime;
        public uint ArchiveVersion;
        public string GameVersion;
        public bool IsAutoSave;
    }
}
