/*
 * Resizes its RectTransform to cover its active children during LateUpdate, after a countdown set
 * by SetDirty or DelaySetDirty.
 */
using UnityEngine;

/// <summary>
/// 让自身大小包住所有显示中的子物体（加上边距）。子物体变化后调用 SetDirty，在本帧末重算；
/// DelaySetDirty 等子物体的布局先更新，下一帧再重算
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ChildSizeLayout : MonoBehaviour
{
    public Vector2 padding;
    public Vector2 minSize;

    /// <summary>
    /// -1 means idle, 0 rebuilds at the next LateUpdate, and 1 skips one LateUpdate first; the
    /// post-decrement leaves it at -1 after a rebuild.
    /// </summary>
    private int dirtyFrames = -1;

    public void SetDirty()
    {
        dirtyFrames = 0;
    }

    public void DelaySetDirty()
    {
        dirtyFrames = 1;
    }

    private void LateUpdate()
    {
        if (dirtyFrames < 0)
        {
            return;
        }
        if (dirtyFrames-- > 0)
        {
            return;
        }
        Rebuild();
    }

    private void Rebuild()
    {
        var self = (RectTransform)transform;
        bool any = false;
        Vector2 min = Vector2.zero;
        Vector2 max = Vector2.zero;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf || child is not RectTransform rect)
            {
                continue;
            }
            Vector2 size = rect.sizeDelta;
            Vector2 pos = rect.anchoredPosition;
            // Child rect in the parent's anchored space: size (100,50) with pivot (0.5,0.5) at
            // (0,0) spans (-50,-25) to (50,25).
            Vector2 lo = pos - Vector2.Scale(size, rect.pivot);
            Vector2 hi = lo + size;
            min = any ? Vector2.Min(min, lo) : lo;
            max = any ? Vector2.Max(max, hi) : hi;
            any = true;
        }
        // Only the extent counts, not where the box sits; with no active child the size is just
        // twice the padding, still raised to minSize.
        Vector2 fit = any ? max - min + padding * 2 : padding * 2;
        self.sizeDelta = Vector2.Max(fit, minSize);
    }
}
