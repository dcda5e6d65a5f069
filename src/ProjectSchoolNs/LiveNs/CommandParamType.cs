/*
 * Command parameter kinds; Unknown is 0 and the default.
 */
namespace ProjectSchoolNs.LiveNs
{
    public enum CommandParamType
    {
        Unknown,
        Character,
        Furniture,
        Organization,
        Buff,
        Suit,
        Tag,
    }
}
