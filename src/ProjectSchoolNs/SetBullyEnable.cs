/*
 * A game event that sets whether bullying can happen to its enable value.
 */
using FrameworkNs;
using ProjectSchoolNs.EventCircleNs;

namespace ProjectSchoolNs
{
	public class SetBullyEnable:GameEvent
	{
		public bool enable;

		public override void Invoke()
		{
			Module<EventCircleModule>.Instance.BullyCanHappen = enable;
		}
	}
}
