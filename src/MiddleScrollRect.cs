/*
 * A ScrollRect that drags its content with the middle or right mouse button, and with the left
 * button only when AllowLeft is set. Wheel scrolling can be turned off through AllowScrollWheel.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MiddleScrollRect : ScrollRect
{
	public bool AllowLeft;

	public override void OnBeginDrag(PointerEventData eventData)
	{
		// The button is rewritten to Left before the base call because ScrollRect handles only
		// left-button drags. Since eventData is shared, later handlers see Left as well.
		if (AllowLeft || eventData.button == PointerEventData.InputButton.Middle || eventData.button == PointerEventData.InputButton.Right)
		{
			eventData.button = PointerEventData.InputButton.Left;
			base.OnBeginDrag(eventData);
		}
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		if (AllowLeft || eventData.button == PointerEventData.InputButton.Middle || eventData.button == PointerEventData.InputButton.Right)
		{
			eventData.button = PointerEventData.InputButton.Left;
			base.OnEndDrag(eventData);
		}
	}

	public override void OnDrag(PointerEventData eventData)
	{
		if (AllowLeft || eventData.button == PointerEventData.InputButton.Middle || eventData.button == PointerEventData.InputButton.Right)
		{
			eventData.button = PointerEventData.InputButton.Left;
			base.OnDrag(eventData);
		}
	}

	public bool AllowScrollWheel = true;

	public override void OnScroll(PointerEventData data)
	{
		if (AllowScrollWheel)
		{
			base.OnScroll(data);
		}
	}
}
