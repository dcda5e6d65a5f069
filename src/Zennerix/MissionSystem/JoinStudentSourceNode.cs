/*
 * Makes the player join student source id with inititialStake, default 0.2. An unknown id logs the
 * id as an error and returns.
 */
using FrameworkNs;
using XNode;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
	public class JoinStudentSourceNode : MissionActionNode
	{
		public long id;
		public float inititialStake = 0.2f;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			if (!Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.TryGetValue(id, out StudentSourceInstance ss))
			{
				UnityEngine.Debug.LogError(id);
				return;
			}
			ss.PlayerJoin(false, inititialStake);
		}
	}
}
