/*
 * Declares how parameterless TaskEvent listeners are added and removed.
 */
namespace ProjectSchoolNs.TimeNs
{
    public interface ITimeTaskEvent
    {
        void AddListener(TaskEvent taskEvent);

        void RemoveListener(TaskEvent taskEvent);
    }
}
