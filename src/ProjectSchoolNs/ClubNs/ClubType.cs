/*
 * Club kinds with explicit values; Custom is 99, leaving 3 to 98 unnamed.
 */
namespace ProjectSchoolNs.ClubNs
{
    public enum ClubType
    {
        Basketball = 1,
        Music = 2,

        Custom = 99,
    }
}
