/*
 * Reads the "EventCircle" property of the mission graph that owns this node and returns it, or its
 * world position when the EventCirclePosition port is asked for; a missing property gives null.
 */
using Zennerix.MissionSystem;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class EventCircleData : MissionMathNodeBase
    {
        [SerializeField] public Vector3 EventCirclePosition;
        public EventCircle.EventCircleInstanceV2 instance;
        
        private MissionGrph missionGrph;

        protected MissionGrph CurrentMission
        {
            get
            {
                if (missionGrph == null)
                {
                    // Cast once on first access and then cached; a graph that is not a MissionGrph
                    // throws InvalidCastException here.
                    missionGrph = (MissionGrph)graph;
                }

                return missionGrph;
            }
        }

        protected override object OnGetValue(NodePort port)
        {
            var eventCircle = (EventCircle.EventCircleInstanceV2)CurrentMission.porperty.GetPorpertyValue("EventCircle");
            if (eventCircle == null)
                return null;

            if (port.fieldName == nameof(EventCirclePosition))
            {
                // The position is also stored in the serialized field before it is returned.
                EventCirclePosition = eventCircle.transform.position;
                return eventCircle.transform.position;
            }

            return eventCircle;
        }
    }
}
