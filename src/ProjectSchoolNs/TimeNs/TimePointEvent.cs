/*
 * Wraps a multicast TimeEvent delegate that is called with the previous and current values. Null
 * listeners are ignored when adding or removing, and Invoke does nothing when no listener is
 * registered.
 */
namespace ProjectSchoolNs.TimeNs
{
    public class TimePointEvent
    {
        protected TimeEvent onChanged;

        public void AddListener(TimeEvent timeEvent)
        {
            if (timeEvent == null)
            {
                return;
            }

            onChanged += timeEvent;
        }

        public void RemoveListener(TimeEvent timeEvent)
        {
            if (timeEvent == null)
            {
                return;
            }

            onChanged -= timeEvent;
        }

        public void Invoke(int pre, int cur)
        {
            onChanged?.Invoke(pre, cur);
        }
    }
}
