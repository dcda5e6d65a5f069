/*
 * Labelled sex values with explicit numbers 0, 1 and 2.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    public enum Sex
    {
        [EnumLabel("男")]
        male =0,
        [EnumLabel("女")]
        female =1,
        [EnumLabel("其他")]
        other=2,
    }
}
