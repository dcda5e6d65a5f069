/*
 * Lets the user drag a window by this element. Drag start records the gap between the window and
 * the pointer, and each drag event places the window at the pointer plus that gap, so the window
 * does not jump to the cursor.
 */
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions;

public class DragableWindow : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    Vector3 offset;
    public RectTransform Window;

    void Awake()
    {
        // Without an assigned Window, the component falls back to its parent when that parent is a
        // UI panel.
        if (Window == null && transform.parent.GetComponent<UIPanelBase>() != null)
        {
            Window = transform.parent.rectTransform();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (Window != null)
            offset = Window.transform.position - new Vector3(eventData.position.x, eventData.position.y, 0);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (Window != null)
            Window.transform.position = new Vector3(eventData.position.x, eventData.position.y, 0) + offset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }
}
