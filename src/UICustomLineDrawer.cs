/*
 * A `MaskableGraphicOptimized` that keeps a list of `Link` entries and marks its vertices dirty
 * whenever the list changes, so Unity UI rebuilds its mesh. It exposes an `OnDrawLine` callback,
 * and it caches a reflection handle to `VertexHelper`'s non-public `m_Positions` field in `Awake`.
 * `alc` creates a sibling copy that shares the callback but reads its links from `childLines`.
 */
using Zennerix.CommonUI;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 绘制自定义的曲线
/// </summary>
[ExecuteInEditMode]
public class UICustomLineDrawer : MaskableGraphicOptimized
{
    public float LineWidth;
    public float Se;

    public Action<VertexHelper, Link> OnDrawLine;
    FieldInfo listField;

    List<Link> lineList = new List<Link>();

    protected override void Awake()
    {
        // `GetField` returns null when no field with this name and these binding flags exists.
        listField = typeof(VertexHelper).GetField("m_Positions", BindingFlags.NonPublic | BindingFlags.Instance);
    }

    readonly List<Link> childLines = new List<Link>();
    private UICustomLineDrawer child;
    public void AddLine(Link link)
    {
        lineList.Add(link);
        SetVerticesDirty();
    }

    public void Clear()
    {
        lineList.Clear();
        // Listeners are notified after the list is emptied and before the graphic is marked for
        // rebuild.
        onClear?.Invoke();
        SetVerticesDirty();
    }

    public event Action onClear;

    public struct Link
    {
        public I_CommonGraphElement Fromelement;
        public RectTransform StartPort;
        public RectTransform EndPort;
    }
    private void alc()
    {
        child = Instantiate(this);
        child.transform.parent = transform.parent;
        child.transform.position = this.transform.position;
        child.rectTransform.sizeDelta = this.rectTransform.sizeDelta;

        child.OnDrawLine = OnDrawLine;
        // The clone receives a reference to this instance's `childLines` list, so links later
        // added to that list appear in the clone.
        child.lineList =  childLines;
        child.SetVerticesDirty();
    }
}
