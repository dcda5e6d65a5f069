using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    public static class RectTransformExtensions
    {
        private static readonly Vector3[] corners = new Vector3[4];

        /// <summary>
        /// Stretches the rect over its whole parent: anchors at the corners, no offsets.
        /// </summary>
        public static void FullPanel(this RectTransform rectTransform)
        {
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// The rect's bounds in the local space of target.
        /// </summary>
        public static Rect GetRectInTransform(this RectTransform rectTransform, Transform target)
        {
            rectTransform.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                Vector3 local = target.InverseTransformPoint(corner);
                min = Vector2.Min(min, local);
                max = Vector2.Max(max, local);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
