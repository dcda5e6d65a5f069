/*
 * Ends the event circle stored under "EventCircle" in the mission property, reported as completed
 * unless IsNotCompleted is set. If no instance of that type is stored, it does nothing.
 */
using FrameworkNs;
using ProjectSchoolNs.EventCircleNs;

namespace Zennerix.MissionSystem
{
	public class EndEventCircleNode : MissionActionNode
	{
		public bool IsNotCompleted;
		protected override void OnAction(string portName, ref NodeStateType state)
		{
			var instance = CurrentMission.porperty.GetPorpertyValue("EventCircle") as EventCircle.EventCircleInstanceV2;
			if (instance != null)
			{
				Module<EventCircleModule>.Instance.NotifyEndEventCircle(!IsNotCompleted, instance);
			}
		}
	}
}
