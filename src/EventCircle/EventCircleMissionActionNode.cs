/*
 * Gives event-circle mission nodes an EventCircle property, read lazily from the mission's
 * "EventCircle" property and cached; a null result is not cached, so the next access retries the
 * lookup.
 */
using Zennerix.Common;
using Zennerix.MissionSystem;
using FrameworkNs;

namespace EventCircle
{
    public abstract class EventCircleMissionActionNode : MissionActionNode
    {
        EventCircleInstanceV2 eventCircle;

        public EventCircleInstanceV2 EventCircle
        {
            get
            {
                if (eventCircle == null)
                {
                    eventCircle = CurrentMission.porperty?.GetPorpertyValue<EventCircleInstanceV2>("EventCircle", null);
                }
                return eventCircle;
            }
        }
    }
}
