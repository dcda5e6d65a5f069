/*
 * Focuses the camera on the "target" input. A single followable target is focused at a fixed 0.1.
 * For an enumerable, the first non-null followable item is focused at speed. Anything else does
 * nothing.
 */
using ProjectSchoolNs;
using FrameworkNs;
using System.Collections;
using FrameworkNs.UtilitiesNs;

namespace Zennerix.MissionSystem
{
	public class FouseNode : MissionActionNode
	{
		public bool target;
		public float speed;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			var t = GetInputValue<object>("target", null);
			if (t.IsNull())
				return;
			if (t is I_FollowableTarget followableTarget)
			{
				followableTarget.Focus(0.1f);
				return;
			}

			if (!(t is IEnumerable enumerable))
				return;
			foreach (var obj in enumerable)
			{
				if (obj.IsNull())
					continue;
				if (obj is I_FollowableTarget followable)
				{
					followable.Focus(speed);
					return;
				}
			}
		}
	}
}
