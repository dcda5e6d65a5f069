/*
 * Running the node stores the node itself in the mission property under key, so a reader of that
 * property can get a copy of the inspector prefab through I_CustomInspectorProvider.
 */
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class CustomInspectorNode : MissionActionNode, I_CustomInspectorProvider
	{
		[SerializeField, Tooltip("没有实际作用, 但是要避免重名")]
		private string key;
		[SerializeField] private GameObject inspector;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			if (key == null)
			{
				// A null key falls back to the current frame number.
				key = Time.frameCount.ToString();
			}

			CurrentMission.porperty.SetPorperty(key, this);
		}

		GameObject I_CustomInspectorProvider.GetInspector()
		{
			return GameObject.Instantiate(inspector);
		}
	}
}
