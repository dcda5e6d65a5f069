// Stand-in for the Unity engine: UnityEngine.RectTransformUtility and UnityEngine.UI.GraphicRaycaster (screen points tested against the rects of the UI).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>Without a camera (overlay canvas) screen and world coincide; with one, the point's ray meets the rect's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // With no camera the stub puts the point at the rect's own z and ignores its rotation;
            // Unity casts a forward ray from the screen point onto the rect's plane, so tilted
            // rects map differently.
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            worldPoint = Vector3.zero;
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out var distance)) return false;
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);

        /// <summary>The bounds of child and its active rects, in root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var toLocal = root.worldToLocalMatrix;
            var corners = new Vector3[4];
            Bounds b = default;
            bool first = true;
            foreach (var rt in rects)
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners)
                {
                    var p = toLocal.MultiplyPoint3x4(c);
                    if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                    else b.Encapsulate(p);
                }
            }
            return b;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Hits the graphics of its canvas under the pointer; later (drawn on top) graphics get a greater depth.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null) return;
            var graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != canvas) continue;
                // Always tested with no camera, and hits are not sorted; Unity's GraphicRaycaster
                // uses the canvas's event camera for camera-space and world canvases and sorts
                // hits by depth.
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, null)) continue;
                if (!PassesFilters(g.transform, eventData.position)) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    depth = i,
                    sortingOrder = canvas.sortingOrder,
                    index = resultAppendList.Count,
                });
            }
        }

        // Canvas groups that don't block raycasts and other raycast filters on the graphic or its parents.
        static bool PassesFilters(Transform t, Vector2 position)
        {
            bool groupsDone = false;
            // Unity stops this climb after a Canvas that overrides sorting, and it passes the
            // event camera to filters instead of null.
            for (; t != null; t = t.parent)
            {
                foreach (var f in t.GetComponents<ICanvasRaycastFilter>())
                {
                    if (f is Behaviour b && !b.enabled) continue;
                    if (f is CanvasGroup g)
                    {
                        if (groupsDone) continue;
                        if (!g.blocksRaycasts) return false;
                        if (g.ignoreParentGroups) groupsDone = true;
                    }
                    else if (!f.IsRaycastLocationValid(position, null)) return false;
                }
            }
            return true;
        }
    }
}
