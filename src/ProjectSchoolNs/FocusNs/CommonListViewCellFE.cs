/*
 * When the cell's button action fires, after the base handling a left-click pointer event carrying
 * the click count is sent to the active direct children, from the last child to the first. It
 * stops at the first child that handles the click; if none does, the click is sent to the cell's
 * own GameObject.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FE/CommonListViewCellFE")]
	public class CommonListViewCellFE : ButtonFE
	{
		protected override void OnInternalTrigger(ButtonEventArgs eventArgs)
		{
			base.OnInternalTrigger(eventArgs);

			var pointerEventData= new PointerEventData(EventSystem.current)
			{
				button = PointerEventData.InputButton.Left,
				clickCount = eventArgs.ClickCount
			};
			int childCount = transform.childCount;
			if (transform.childCount > 0)
			{

				for (int i = childCount - 1; i >= 0; i--)
				{
					var child = transform.GetChild(i);
					if (child.gameObject.activeSelf && ExecuteEvents.Execute(child.gameObject, pointerEventData, ExecuteEvents.pointerClickHandler))
					{
						return;
					}
				}
			}
			ExecuteEvents.Execute(gameObject, pointerEventData, ExecuteEvents.pointerClickHandler);
		}
	}
}
