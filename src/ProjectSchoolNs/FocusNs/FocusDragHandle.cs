/*
 * Simulates a Unity UI drag by sending begin-drag, drag and end-drag events through ExecuteEvents
 * to one GameObject, reusing a single PointerEventData. StartDrag sets the drag flag and sends
 * begin and drag at a position. DragTo moves the pointer and retargets the raycast. DropTo sends a
 * last drag, then end-drag, and clears the flag. Break ends the drag with no target. OnceDropTo
 * drops and at once begins again on the same object, so the drag stays active. On the move and
 * drop paths, a handler exception is logged so the later events still go out.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
  public class FocusDragHandle
  {
    public bool IsDrag => this.isDrag;
    public PointerEventData PointerEventData => this.pointerEventData;
    public GameObject DragGameObject => this.dragGameObject;

    private bool isDrag;
    private PointerEventData pointerEventData;
	private GameObject dragGameObject;

    /// <summary>
    /// May be given null; StartDrag then creates the event data from EventSystem.current.
    /// </summary>
    public FocusDragHandle(PointerEventData pointerEventData) => this.pointerEventData = pointerEventData;

    public void Break()
    {
      if (!this.isDrag)
        return;
      this.isDrag = false;
      // The bool cast is Unity's destroyed-object test, so a destroyed object clears the flag but
      // gets no end-drag.
      if (!(bool) this.dragGameObject)
        return;
      // An empty raycast tells end-drag handlers that there is no drop target.
      this.pointerEventData.pointerCurrentRaycast = new RaycastResult();
      ExecuteEvents.Execute<IEndDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.endDragHandler);
    }

    public void StartDrag(GameObject dragGameObject, Component targetComponent)
    {
      if (!(bool) targetComponent)
        return;
      this.StartDrag(dragGameObject, targetComponent.transform.position);
    }

    public void StartDrag(GameObject dragGameObject, Vector3 pos)
    {
      // A second StartDrag during a drag is ignored and keeps the first object and position.
      if (this.isDrag)
        return;
      this.dragGameObject = dragGameObject;
      this.isDrag = true;
      if (this.pointerEventData == null)
        this.pointerEventData = new PointerEventData(EventSystem.current);
      // The cast drops z, so a world position (120, 40, 5) becomes pointer position (120, 40).
      this.pointerEventData.position = (Vector2) pos;
      ExecuteEvents.Execute<IBeginDragHandler>(dragGameObject, this.pointerEventData, ExecuteEvents.beginDragHandler);
      ExecuteEvents.Execute<IDragHandler>(dragGameObject, this.pointerEventData, ExecuteEvents.dragHandler);
    }

    public bool OnceDropTo(Component targetComponent)
    {
      if (!this.isDrag)
        return false;
      this.pointerEventData.position = (Vector2) targetComponent.transform.position;
      this.pointerEventData.pointerCurrentRaycast = new RaycastResult()
      {
        gameObject = targetComponent.gameObject
      };
      try
      {
        ExecuteEvents.Execute<IDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.dragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      try
      {
        ExecuteEvents.Execute<IEndDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.endDragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      // Begin-drag and drag are sent again after end-drag, and isDrag is left true, so the same
      // object keeps being dragged after this drop.
      try
      {
        ExecuteEvents.Execute<IBeginDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.beginDragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      try
      {
        ExecuteEvents.Execute<IDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.dragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      return true;
    }

    public void DragTo(Component targetComponent)
    {
      if (targetComponent == null)
        return;
      this.DragTo(targetComponent.gameObject, targetComponent.transform.position);
    }

    public void DragTo(GameObject go, Vector3 position)
    {
      // Does not check or change isDrag; it only moves the pointer and the hovered target.
      this.pointerEventData.position = (Vector2) position;
      this.pointerEventData.pointerCurrentRaycast = new RaycastResult()
      {
        gameObject = go
      };
      try
      {
        ExecuteEvents.Execute<IDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.dragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
    }

    public bool DropTo(Component targetComponent)
    {
      if (!(targetComponent != null))
        return false;
      return this.DropTo(targetComponent.gameObject, targetComponent.transform.position);
    }

    public bool DropTo(GameObject go, Vector3 pos)
    {
      if (!this.isDrag)
        return false;
      // The flag is cleared before any event is sent, so the drag counts as ended even if a
      // handler throws.
      this.isDrag = false;
      this.pointerEventData.position = (Vector2) pos;
      this.pointerEventData.pointerCurrentRaycast = new RaycastResult()
      {
        gameObject = go
      };
      try
      {
        ExecuteEvents.Execute<IDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.dragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      try
      {
        ExecuteEvents.Execute<IEndDragHandler>(this.dragGameObject, this.pointerEventData, ExecuteEvents.endDragHandler);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      return true;
    }
  }
}
