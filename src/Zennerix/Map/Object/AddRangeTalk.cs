/*
 * Hands the configured talk block, marked as a local talk, to the talk module under the block's
 * own key name, together with the object that triggered the event.
 */
using FrameworkNs;
using ProjectSchoolNs;

namespace Zennerix.Map.Object
{
	public class AddRangeTalk : RangeablePlaceableEvent
	{
		public override void Excuate(I_FollowableTarget furniture)
		{
			TalkModule.TalkBlock talkBlock = this.block;
			talkBlock.isLocalTalk = true;
			Module<TalkModule>.Instance.AddTalkBlockFuncation(talkBlock, talkBlock.keyName, furniture);
		}

		public TalkModule.TalkBlock block;
	}
}
