/*
 * Dispatch task states in four steps, WaitingStart at 0 to End at 3.
 */
namespace ProjectSchoolNs.DispatchNs
{
    public enum DispatchTaskState
    {
        WaitingStart,
        Dispatching,
        WaitForDispose,
        End,
    }
}
