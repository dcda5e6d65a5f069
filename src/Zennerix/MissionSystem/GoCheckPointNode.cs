/*
 * Invokes the named checkpoint on the current mission; a null name does nothing.
 */
using ProjectSchoolNs;
using XNode;

namespace Zennerix.MissionSystem
{
	public class GoCheckPointNode : MissionActionNode
	{
		public string CheckPoint;
		protected override void OnAction(string port, ref NodeStateType state)
		{
			if(CheckPoint==null)return;
			CurrentMission.InvokCheckPoint(CheckPoint);
		}
	}
}
