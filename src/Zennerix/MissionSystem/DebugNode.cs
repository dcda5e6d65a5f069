/*
 * Logs the "debugText" input as text, or the field when the input is null.
 */
using UnityEngine;

namespace Zennerix.MissionSystem
{
	public class DebugNode : MissionActionNode
	{
		public string debugText;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			Debug.Log(GetInputValue<object>("debugText", null)?.ToString() ?? debugText);
		}
	}
}
