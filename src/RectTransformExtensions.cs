/*
 * Returns a RectTransform's world-space bounds as a Rect. The origin is the bottom-left world
 * corner, and the size is the local rect size multiplied by lossyScale.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static Rect GetWorldRect(this RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        Vector3 bottomLeft = corners[0];

        Vector2 size = new Vector2(rectTransform.lossyScale.x * rectTransform.rect.size.x, rectTransform.lossyScale.y * rectTransform.rect.size.y);
        return new Rect(bottomLeft, size);
    }
}
