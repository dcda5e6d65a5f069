/*
 * Serializable character unlock entry holding an unlock type (Start, Recruit or Replace), an
 * unlock code, and the template name of an already unlocked character to replace.
 */
using System;

using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct CharacterUnlockConfig
    {
        [EnumLabel("解锁类型")]
        public UnlockType Type;

        [EnumLabel("解锁码")]
        public string Code;

        [EnumLabel("需要替换的已解锁角色模板名")]
        public string Replace;

        public enum UnlockType
        {
            Start,
            Recruit,
            Replace,
        }
    }
}
