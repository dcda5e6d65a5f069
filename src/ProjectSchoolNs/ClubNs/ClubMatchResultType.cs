/*
 * Club match outcome codes: Failed 0, Succeed 1, Promotion 2.
 */
namespace ProjectSchoolNs.ClubNs
{
    public enum ClubMatchResultType
    {
        Failed = 0,
        Succeed = 1,
        Promotion = 2,
    }
}
