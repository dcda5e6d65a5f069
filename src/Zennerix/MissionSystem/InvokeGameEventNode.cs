/*
 * Invokes a GameEvent for the current mission and then registers it with the mission property.
 * With dynamicValue set, the event first takes its value from the "value" input. As an
 * I_EffectNode, it also gives the event's text, setting the same input value first so the text
 * reflects it.
 */
using XNode;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(400)]
	public class InvokeGameEventNode : MissionActionNode,I_EffectNode
	{
		[I18nText(true)] public GameEvent Event;
		public bool dynamicValue;
		public float value;
		protected override void OnAction(string port, ref NodeStateType state)
		{
			if (Event == null)
			{
				return;
			}

			if (dynamicValue)
			{
				var valueObj = GetInputValue<object>("value", null);
				Event.SetValue(valueObj);
			}

			if (Event is I_MissionElement element)
			{
				// Events that take a mission are given this node's mission before they are
				// invoked.
				element.mission = CurrentMission;
			}
			Event.Invoke();
			Event.Register(CurrentMission.porperty);
		}

		string I_EffectNode.GetText()
		{
			if (Event == null)
			{
				return null;
			}
			if (dynamicValue)
			{
				// The text paths read the input as a float, defaulting to 0, while OnAction reads
				// it as an object defaulting to null.
				var v = GetInputValue("value", 0f);
				Event.SetValue(v);
			}

			return Event.getEventName;
		}

		string I_EffectNode.GetTextWithSprite()
		{
			if (Event == null)
			{
				return null;
			}
			if (dynamicValue)
			{
				var v = GetInputValue("value", 0f);
				Event.SetValue(v);
			}
			return Event.GetTextWithSprite();
		}
	}
}
