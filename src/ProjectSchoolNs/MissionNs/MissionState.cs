/*
 * Mission lifecycle states; Unknown is 0, the default for an unset value.
 */
namespace ProjectSchoolNs.MissionNs
{
    public enum MissionState
    {
        Unknown,
        Opened,
        Actived,
        Deactived,
        Closed,
    }
}
