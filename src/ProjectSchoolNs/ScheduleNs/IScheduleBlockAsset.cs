
/*
 * Schedule block asset exposing a name and schedule type.
 */
namespace ProjectSchoolNs.ScheduleNs
{
    public interface IScheduleBlockAsset
    {
        string BlockName { get; }
        Zennerix.ScheduleSystem.ScheduleType ScheduleType { get; }
    }
}
