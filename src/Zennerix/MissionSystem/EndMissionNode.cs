using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 结束当前mission
	/// </summary>
	public class EndMissionNode : MissionActionNode
	{
		protected override void OnAction(string port, ref NodeStateType state)
		{
			// Ends the mission that owns this node without closing it: it leaves the opened ones
			// with no close events and no close rewards.
			FrameworkNs.Module<MissionModule>.Instance.EndMission(CurrentMission);
		}
	}
}
