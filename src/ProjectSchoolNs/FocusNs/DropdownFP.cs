/*
 * Opens a blocking focus layer at the maximum layer whenever this GameObject is enabled and closes
 * that same layer when it is disabled, so the layer follows the object's active state.
 */
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FP/DropdownFP")]
	public class DropdownFP : BaseFocusPanel
	{
		private void OnEnable()
		{
			Open(FocusContainerLayerType.MaxLayer, FocusContainerSubLayerType.Block);
		}

		private void OnDisable()
		{
			Close(FocusContainerLayerType.MaxLayer, FocusContainerSubLayerType.Block);
		}
	}
}
