/*
 * Handle to a scheduled task exposing id, trigger count, settable progress and Close.
 */
namespace ProjectSchoolNs.DelayTaskNs
{
    public interface ITaskHandle
    {
        TaskId Id { get; }
        int TriggerCount { get; }
        float Progress { get; set; }
        void Close();

    }
}
