using System;
using FrameworkNs;
using ProjectSchoolNs;
using EventCircle;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.TimeNs;

namespace Zennerix.Map.Object
{
	[Serializable]
	public class CreateEventCircleEvent : PlaceableEventBase
	{
		public override void Excuate(I_FollowableTarget target)
		{
			// No event starts while time is resting or paused.
			if (Module<TimeModule>.Instance.IsRestOrPause)
			{
				return;
			}
			EventCircleInstanceV2 eventCircleInstanceV;
			if (!Module<EventCircleModule>.Instance.TryGetBehaviourTemplate(this.EventCircleId, out eventCircleInstanceV))
			{
				return;
			}
			CommonModuleConfig config = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
			bool flag = false;
			float num = 0f;
			EventCircleType eventCircleType = eventCircleInstanceV.eventCircleType;
			// Only these four types have a cooldown, taken from the common config; any other type
			// always starts.
			if (eventCircleType == EventCircleType.worried || eventCircleType == EventCircleType.bully || eventCircleType == EventCircleType.emergency || eventCircleType == EventCircleType.festival)
			{
				flag = true;
				float num2;
				switch (eventCircleInstanceV.eventCircleType)
				{
				case EventCircleType.worried:
					num2 = config.worriedCoolDown;
					break;
				case EventCircleType.bully:
					num2 = config.bullyCoolDown;
					break;
				case EventCircleType.emergency:
					num2 = config.emergencyCoolDown;
					break;
				case EventCircleType.festival:
					num2 = config.festivalCoolDown;
					break;
				default:
					num2 = 0f;
					break;
				}
				num = num2;
			}
			float num3;
			// Blocks a start while less than the cooldown has passed since this type last fired. A
			// type with no recorded trigger is never blocked.
			if (flag && Module<EventCircleModule>.Instance.lastTriggerTime.TryGetValue(eventCircleInstanceV.eventCircleType, out num3) && Module<TimeModule>.Instance.totalTime - num3 < num)
			{
				return;
			}
			EventCircleInstanceV2 eventCircleInstanceV2 = Module<EventCircleModule>.Instance.CreateEventCircle(this.EventCircleId);
			// -1 keeps the template's priority.
			if (this.OverwridePriority != -1)
			{
				eventCircleInstanceV2.priority = this.OverwridePriority;
			}
			eventCircleInstanceV2.SetData(null, null, null);
			eventCircleInstanceV2.transform.position = target.GetPosition();
			eventCircleInstanceV2.gameObject.SetActive(true);
		}

		[EventCircleSelector]
		public long EventCircleId;

		public int OverwridePriority = -1;
	}
}
