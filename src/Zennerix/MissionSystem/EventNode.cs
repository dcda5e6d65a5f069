/*
 * Invokes the configured EventGroup each time the node runs.
 */
using XNode;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(300)]
	public class EventNode : MissionActionNode
	{
		public EventGroup Event;

		protected override void OnAction(string port, ref NodeStateType state)
		{
			Event.Invoke();
		}
	}
}
