/*
 * Exposes a RectTransform's layout values as read-only properties for inspection, each read live
 * from the component on access.
 */
using UnityEngine;
using UnityEngine.UI;

public class rectDebuger : MonoBehaviour
{
    public RectTransform current => transform.GetComponent<RectTransform>();
    Rect rect => current.rect;
    Vector2 anchorMin => current.anchorMin;
    Vector2 anchorMax => current.anchorMax;
    Vector2 offsetMin => current.offsetMin;
    Vector2 offsetMax => current.offsetMax;
    Vector2 sizeDelta => current.sizeDelta;
    Vector2 pivot => current.pivot;
    Vector2 anchoredPosition => current.anchoredPosition;

    Vector2 canvasLocalPoint
    {
        get
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                // Returns the position in the parent Canvas's local space, or zero when there is
                // no Canvas above.
                return canvas.transform.InverseTransformPoint(current.position);
            }
            return Vector2.zero;
        }
    }

    Vector3 position => current.position;

    Vector3[] worldCorners
    {
        get
        {
            // Returns a new four-element array on each call, filled in Unity's bottom-left,
            // top-left, top-right, bottom-right order.
            var corners = new Vector3[4];
            current.GetWorldCorners(corners);
            return corners;
        }
    }
}
