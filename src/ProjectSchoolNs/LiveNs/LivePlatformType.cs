/*
 * Live-stream platform kinds, four members numbered 0 to 3.
 */
namespace ProjectSchoolNs.LiveNs
{
    public enum LivePlatformType
    {
        Douyu,
        Bili,
        Twitch,
        AcFun,
    }
}
