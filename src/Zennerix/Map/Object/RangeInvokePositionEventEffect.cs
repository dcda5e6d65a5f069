/*
 * Forwards the triggering target's position and the configured range to a position event effect.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs;

namespace Zennerix.Map.Object
{
	public class RangeInvokePositionEventEffect : PlaceableEventBase
	{
		public override void Excuate(I_FollowableTarget Target)
		{
			this.effect.Invoke(Target.GetPosition(), this.range);
		}

		public PositionEventEffect effect;

		public float range;
	}
}
