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
			// Closes the mission that owns this node as a normal end.
			FrameworkNs.Module<MissionModule>.Instance.DeactiveMission(CurrentMission, MissionDeactiveType.Normal);
		}
	}
}
