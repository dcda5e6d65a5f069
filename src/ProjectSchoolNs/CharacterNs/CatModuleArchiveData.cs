/*
 * Holds the serializable save data for cats. An archive entry registered as "Character.Cat" wraps
 * one Cat_PO. That Cat_PO holds the per-cat records plus a list of long ids.
 */
using System;
using FrameworkNs.ArchiveNs;


namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    [ArchiveDataIdentity("Character.Cat")]
    public class CatModuleArchiveData : ArchiveData
    {
        public Cat_PO cat;
    }

    /// <summary>
    /// Cat_PO数据
    /// </summary>
    [Serializable]
    public class Cat_PO
    {
        public System.Collections.Generic.List<CatItem_PO> CatItem = new System.Collections.Generic.List<CatItem_PO>();
        public System.Collections.Generic.List<long> RecruitcatList = new System.Collections.Generic.List<long>();
    }
    [Serializable]
    public class CatItem_PO : ProfessionItem_PO
    {
        /// <summary>
        /// Each per-cat record adds friendliness, an attendance flag and a type id to the shared
        /// profession record.
        /// </summary>
        public float friendliness; // 猫咪的好感度
        public bool IsAttendance;
        public long typeID;
    }
}
