/*
 * Enables a dispatch event, taken from the "Event" input or the Event field, when the event
 * reports that it can be enabled; a null event or one that cannot be enabled is left alone.
 */
using Zennerix.DispatchSystem;
using ProjectSchoolNs.MissionNs;
using Sirenix.OdinInspector;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(400)]
    public class SetDispatchEvent : MissionActionNode
    {
        public DispatchEventV2 Event;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var dispatchEvent = GetInputValue("Event", Event);
            if (dispatchEvent is null) return;
            if (dispatchEvent.CanEnable)
            {
                dispatchEvent.Enable();
            }
        }
    }
}
