/*
 * Two result display modes, Score at 0 and Brand at 1.
 */
namespace ProjectSchoolNs.ClubNs
{
    public enum ClubMatchResultDisplayType
    {
        Score = 0,
        Brand = 1,
    }
}
