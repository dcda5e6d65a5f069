/*
 * Live service connection states; Unknown is 0 and the default.
 */
namespace ProjectSchoolNs.LiveNs
{
    public enum LiveServiceState
    {
        Unknown,
        Connecting,
        Connected,
    }
}
