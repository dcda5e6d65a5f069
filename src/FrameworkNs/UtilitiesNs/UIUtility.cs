using UnityEngine;
using UnityEngine.UI;

namespace FrameworkNs.UtilitiesNs
{
    public static class UIUtility
    {
        private static readonly Vector3[] corners = new Vector3[4];

        /// <summary>
        /// The two normalized scroll positions on axis (0 horizontal, 1 vertical) between which
        /// target, plus padding on both sides, lies wholly inside the viewport; the ends are
        /// clamped to 0..1 and given in no set order. (0, 1) when the content does not scroll.
        /// </summary>
        public static Vector2 GetNormalizeValue(RectTransform viewport, RectTransform content, RectTransform target,
            int axis, float padding = 0f)
        {
            float viewSize = viewport.rect.size[axis];
            Rect contentRect = content.rect;
            float scrollLength = contentRect.size[axis] - viewSize;
            if (scrollLength <= 0f)
            {
                return new Vector2(0f, 1f);
            }
            // Target bounds measured from the content's left (or bottom) edge.
            target.GetWorldCorners(corners);
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (var corner in corners)
            {
                float value = content.InverseTransformPoint(corner)[axis] - contentRect.min[axis];
                min = Mathf.Min(min, value);
                max = Mathf.Max(max, value);
            }
            float from = (max + padding - viewSize) / scrollLength;
            float to = (min - padding) / scrollLength;
            return new Vector2(Mathf.Clamp01(from), Mathf.Clamp01(to));
        }

        /// <summary>
        /// Scrolls the least distance that shows target (with padding per axis) in the view.
        /// </summary>
        public static void Focus(this ScrollRect scrollRect, Component target, Vector2 padding = default)
        {
            Focus(scrollRect, target, true, true, padding);
        }

        /// <summary>
        /// Same, scrolling only along the axes asked for (and that the scroll rect moves on).
        /// </summary>
        public static void Focus(this ScrollRect scrollRect, Component target, bool horizontal, bool vertical,
            Vector2 padding = default)
        {
            if (!scrollRect || !target || !scrollRect.viewport || !scrollRect.content)
            {
                return;
            }
            var rectTransform = target.transform as RectTransform;
            if (!rectTransform)
            {
                return;
            }
            if (horizontal && scrollRect.horizontal)
            {
                Vector2 range = GetNormalizeValue(scrollRect.viewport, scrollRect.content, rectTransform, 0, padding.x);
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition,
                    Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));
            }
            if (vertical && scrollRect.vertical)
            {
                Vector2 range = GetNormalizeValue(scrollRect.viewport, scrollRect.content, rectTransform, 1, padding.y);
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition,
                    Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));
            }
        }

        /// <summary>
        /// The root canvas that rect is drawn in, or null.
        /// </summary>
        public static Canvas GetCanvas(RectTransform rect)
        {
            var canvases = rect.GetComponentsInParent<Canvas>();
            return canvases.Length > 0 ? canvases[canvases.Length - 1] : null;
        }
    }
}
