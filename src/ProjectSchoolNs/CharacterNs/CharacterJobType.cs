/*
 * Bit flags for character job kinds. all is implicitly 0, and bit 0 is unused because student
 * starts at 1 << 1. human combines every single-bit member except cat, giving 382, and animal
 * equals cat at 128.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    [Flags]
    public enum CharacterJobType
    {
        [EnumLabel("全部")]
        all,
        [EnumLabel("学生")]
        student = 1 << 1,
        [EnumLabel("教师")]
        teacher = 1 << 2,
        [EnumLabel("校务人员")]
        otherStaff = 1 << 3,
        [EnumLabel("家长")]
        parent = 1 << 4,
        [EnumLabel("校长")]
        president = 1 << 5,
        [EnumLabel("NPC")]
        npc = 1 << 6,
        [EnumLabel("猫猫")]
        cat = 1 << 7,
        [EnumLabel("路人")] 
        masses = 1 << 8,
        [EnumLabel("人类总称")]
        human = student | teacher | otherStaff | president|parent | npc|masses,
        [EnumLabel("动物总称")]
        animal = cat,
    }
}
