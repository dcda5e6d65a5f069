/*
 * Read-only view of a mission instance id and state.
 */
namespace ProjectSchoolNs.MissionNs
{
    public interface IMissionStateData
    {
        public long InstanceId { get; }
        public MissionState State { get; }
    }
}
