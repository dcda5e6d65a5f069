/*
 * Serializable recruitment entry giving how many characters of one level to recruit.
 */
using System;

using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct RecruitMemberLevelCount
    {
        [EnumLabel("角色等级")]
        public int Level;
        [EnumLabel("招募数量")]
        public int Count;
    }
}
