/*
 * Event lifecycle phases Start, Running and End.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum EventLifeCycleType
    {
        Start,
        Running,
        End,
    }
}
