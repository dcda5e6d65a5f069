/*
 * Jumps time forward while this node locks BGM state changes, then plays the season music and
 * continues OnTimeJumped.
 */
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.TimeNs;

namespace Zennerix.MissionSystem
{
	public class DayJumpNode : MissionActionNode
	{
		public MissionActionLink OnTimeJumped;

		public int day;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			Singleton<BGMManager>.Instance.AddStateChangeLocker(this);
			// One day is added: day = 0 jumps one day and day = 2 jumps three.
			Module<TimeModule>.Instance.JumpTimeByDay(day + 1);
			Singleton<BGMManager>.Instance.RemoveStateChangeLocker(this);
			Singleton<BGMManager>.Instance.PlaySeason();
			TryActionConnectNode(nameof(OnTimeJumped));
		}
	}
}
