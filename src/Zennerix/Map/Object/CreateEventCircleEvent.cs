/*
 * Spawns an event circle from a template id at the target's position. Nothing spawns when time is
 * paused or resting, when the template is missing, or when the circle's type is still cooling
 * down. Worried, bully, emergency and festival circles use a per-type cooldown from
 * CommonModuleConfig, compared against the module's last trigger time for that type; other types
 * have no cooldown.
 */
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
			if (Module<TimeModule>.Instance.IsRestOrPause)
			{
				return;
			}
			EventCircleInstanceV2 template;
			if (!Module<EventCircleModule>.Instance.TryGetBehaviourTemplate(this.EventCircleId, out template))
			{
				return;
			}
			CommonModuleConfig config = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
			bool hasCoolDown = false;
			float coolDown = 0f;
			EventCircleType eventCircleType = template.eventCircleType;
			if (eventCircleType == EventCircleType.worried || eventCircleType == EventCircleType.bully || eventCircleType == EventCircleType.emergency || eventCircleType == EventCircleType.festival)
			{
				hasCoolDown = true;
				float typeCoolDown;
				switch (template.eventCircleType)
				{
				case EventCircleType.worried:
					typeCoolDown = config.worriedCoolDown;
					break;
				case EventCircleType.bully:
					typeCoolDown = config.bullyCoolDown;
					break;
				case EventCircleType.emergency:
					typeCoolDown = config.emergencyCoolDown;
					break;
				case EventCircleType.festival:
					typeCoolDown = config.festivalCoolDown;
					break;
				default:
					typeCoolDown = 0f;
					break;
				}
				coolDown = typeCoolDown;
			}
			float lastTriggered;
			// Example: with a cooldown of 30, a last trigger at 100 and a totalTime of 120, the
			// gap of 20 is below 30, so nothing spawns; a type with no recorded trigger passes.
			if (hasCoolDown && Module<EventCircleModule>.Instance.lastTriggerTime.TryGetValue(template.eventCircleType, out lastTriggered) && Module<TimeModule>.Instance.totalTime - lastTriggered < coolDown)
			{
				return;
			}
			EventCircleInstanceV2 eventCircle = Module<EventCircleModule>.Instance.CreateEventCircle(this.EventCircleId);
			// The default of -1 keeps the template's own priority.
			if (this.OverwridePriority != -1)
			{
				eventCircle.priority = this.OverwridePriority;
			}
			eventCircle.SetData(null, null, null);
			eventCircle.transform.position = target.GetPosition();
			eventCircle.gameObject.SetActive(true);
		}

		[EventCircleSelector]
		public long EventCircleId;

		public int OverwridePriority = -1;
	}
}
