/*
 * Archive slot that carries the saved other-staff list as a single OtherStaff_PO.
 */
using System;
using FrameworkNs.ArchiveNs;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 其他职员数据
    /// </summary>
    [Serializable]
    [ArchiveDataIdentity("Character.OtherTeacher")]
    public class OtherStaffSubModuleArchiveData : ArchiveData
    {
        public OtherStaff_PO PO;
    }
}
