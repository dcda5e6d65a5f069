/*
 * Reasons passed when deactivating a mission.
 */
namespace ProjectSchoolNs.MissionNs
{
    public enum MissionDeactiveType
    {
        Normal,
        Succeed,
        Failed,
        Hided
    }
}
