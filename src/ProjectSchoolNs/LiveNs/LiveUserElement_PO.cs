using System;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 一位观众的存档（LiveUsers.json）：角色 id、外观、属性和年级，观众再次加入时沿用。
    /// UID 为旧版存档的数字键，读档时迁移到 Guid 和 CharacterId
    /// </summary>
    [Serializable]
    public class LiveUserElement_PO
    {
        public long UID;
        public string Guid;
        public long CharacterId;
        public Appearance Appearance;
        public LiveUserProperty Property;
        public int GradeLevel;
    }
}
