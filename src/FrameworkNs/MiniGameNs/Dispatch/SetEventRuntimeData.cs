/*
 * Records whether the task's current dispatch event succeeded, in the module's runtime data keyed
 * by the event id.
 */
using Zennerix.DispatchSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.DispatchNs;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    public class SetEventRuntimeData : MissionActionNode
    {
        public bool succeed;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // Each lookup exits quietly when it finds nothing: no task, no current event, or no
            // runtime entry for the event's id leaves everything unchanged.
            DispatchTask task = (DispatchTask)CurrentMission.porperty.GetPorpertyValue("DispatchTask");
            if (task == null)
            {
                return;
            }
            DispatchEventV2 currentEvent = task.point.CurrentEvent;
            if (!currentEvent)
            {
                return;
            }
            EventRuntimeData runtimeData;
            if (!DispatchModule.Instance.runtimeData.TryGetValue(currentEvent.id, out runtimeData))
            {
                return;
            }
            runtimeData.succeeded = succeed;
        }
    }
}
