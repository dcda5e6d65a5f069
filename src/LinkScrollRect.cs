/*
 * A ScrollRect that copies its normalized scroll position onto a second ScrollRect, axis by axis,
 * so two panels move together. Mouse-wheel scrolling pushes the position once per event. Dragging
 * sets a flag, and Update uses it to push the position every frame until the drag ends. The code
 * only ever writes to otherPart, never reads back from it into this rect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal class LinkScrollRect : ScrollRect, IScrollHandler
{
    public ScrollRect otherPart;
    public bool syncX;
    public bool syncY;
    public bool isDraging;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        isDraging = true;
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        isDraging = false;
    }

    /// <summary>
    /// `new` hides the base OnScroll. Because the class lists IScrollHandler again, the event
    /// system's interface call reaches this method instead.
    /// </summary>
    public new void OnScroll(PointerEventData eventData)
    {
        base.OnScroll(eventData);
        if (otherPart)
        {
            // The copy starts from the partner's current position, so an axis that isn't synced
            // keeps the partner's own value.
            var position = otherPart.normalizedPosition;
            if (syncX)
            {
                position.x = normalizedPosition.x;
            }
            if (syncY)
            {
                position.y = normalizedPosition.y;
            }
            otherPart.normalizedPosition = position;
        }
    }

    void Update()
    {
        if (otherPart && isDraging)
        {
            var position = otherPart.normalizedPosition;
            if (syncX)
            {
                position.x = normalizedPosition.x;
            }
            if (syncY)
            {
                position.y = normalizedPosition.y;
            }
            otherPart.normalizedPosition = position;
        }
    }
}
