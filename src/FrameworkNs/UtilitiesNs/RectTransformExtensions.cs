using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    public static class RectTransformExtensions
    {
        private static readonly Vector3[] corners = new Vector3[4];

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
