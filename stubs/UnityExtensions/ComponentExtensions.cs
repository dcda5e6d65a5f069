// Stand-in for the UnityExtensions add-on: component, RectTransform, list and vector shortcuts.
using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions
{
    public static class ComponentExtensions
    {
        public static RectTransform rectTransform(this Component component) => component.transform as RectTransform;

        public static void SetSizeDeltaX(this RectTransform rectTransform, float x)
        {
            var size = rectTransform.sizeDelta;
            size.x = x;
            rectTransform.sizeDelta = size;
        }

        public static void SetSizeDeltaY(this RectTransform rectTransform, float y)
        {
            var size = rectTransform.sizeDelta;
            size.y = y;
            rectTransform.sizeDelta = size;
        }

        public static T Last<T>(this IList<T> list) => list[list.Count - 1];

        public static Vector2Int ToVecter2Int(this Vector2 vector) => Vector2Int.RoundToInt(vector);
    }
}
