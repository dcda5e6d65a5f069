/*
 * Labelled choice of which sex something suits: male, female, or both.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 是否适应性别
    /// </summary>
    public enum AdaptiveSex
    {
        [EnumLabel("男性")]
        Male,
        [EnumLabel("女性")]
        Female,
        [EnumLabel("双方")]
        Both,
    }
}
