/*
 * Navigate event data: direction, trigger count and the axis value.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public class NavigateEventArgs : InputActionEventArgs
    {
        public int TriggerCount;
        public bool IsPositive;
        public float Value;
    }
}
