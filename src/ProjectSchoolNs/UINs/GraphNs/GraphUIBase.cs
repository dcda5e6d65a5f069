/*
 * Turns a graph provider's elements into UI widgets inside a scroll view's content, draws lines
 * from each parent widget to its child, and hides widgets that fall outside the viewport
 * horizontally. RefreshUI collects the elements and builds one widget per element from its
 * template. Each widget is placed through the subclass's NormalizeElementPos, then lines and
 * visibility are marked dirty. Update does the dirty work at most once per frame. Scrolling,
 * resizing and child changes mark the flags again. The element list and the element-to-widget map
 * are shared by refresh, line drawing, visibility and FocusElement.
 */
#nullable enable
using FrameworkNs.UINs;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.GraphNs;

/// <summary>
/// Subclasses must map graph positions to anchored positions. They can hook into refresh through
/// OnRefreshUI, RefreshElement and GetTemplateMethod.
/// </summary>
public abstract class GraphUIBase<TGraphProvider, TGraphElementUI> : DataUIBase<TGraphProvider> where TGraphProvider : IGraphProvider where TGraphElementUI : Behaviour, IGraphElementUI
{
    [SerializeField]
    private GraphLineDrawer graphLineDrawer;
    [SerializeField]
    private ScrollRect scrollRect;
    public ScrollRect ScrollRect => scrollRect;
    [SerializeField]
    private RectTransform viewport;
    public RectTransform Viewport => viewport;

    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the old field name elementRoot.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("elementRoot")]
    private RectTransform content;
    public RectTransform Content => content;

    public GraphLineDrawer GraphLineDrawer => graphLineDrawer;

    [SerializeField]
    private bool autoUpdateLine = false;
    public bool AutoUpdateLine { get => autoUpdateLine; set => autoUpdateLine = value; }

    /// <summary>
    /// When this is false, visibility is never updated, whatever the dirty or auto flags say.
    /// </summary>
    [SerializeField] private bool enableUpdateBlockState = true;
    [SerializeField]
    private bool autoUpdateBlockState = false;
    public bool AutoUpdateBlockState { get => autoUpdateBlockState; set => autoUpdateBlockState = value; }
    [SerializeField]
    private bool autoUpdateByScrollRect = true;
    public bool AutoUpdateByScrollRect { get => autoUpdateByScrollRect; set => autoUpdateByScrollRect = value; }

    /// <summary>
    /// These flags are set by events and cleared in Update after the matching refresh runs.
    /// </summary>
    private bool lineDirty = false;
    private bool blockStateDirty = false;
    /// <summary>
    /// Reused buffer for GetWorldCorners, so the per-element visibility test allocates nothing.
    /// </summary>
    private readonly Vector3[] worldCorners = new Vector3[4];

    protected virtual void Awake()
    {
        // The listener is added only in Awake; changing AutoUpdateByScrollRect later neither adds
        // nor removes it.
        if(autoUpdateByScrollRect)
        {
            if(scrollRect)
                scrollRect.onValueChanged.AddListener(OnScrollRectChanged);
        }
    }

    protected virtual void OnScrollRectChanged(Vector2 arg0)
    {
        blockStateDirty = true;
        lineDirty = true;
    }

    private List<IGraphElement> graphElements = new List<IGraphElement>();
    private Dictionary<IGraphElement, TGraphElementUI> elementDict = new Dictionary<IGraphElement, TGraphElementUI>();
    private MultipleSimpleElementContainer<GameObject, TGraphElementUI>? multipleSimpleElementContainer;

    protected override sealed void RefreshUI(TGraphProvider data)
    {
        // Null data or a false Graph returns early and leaves the previous widgets, list and map
        // as they were.
        if (data == null || !data.Graph)
            return;

        // Both collections are cleared so that entries from earlier data do not survive into line
        // drawing or focus.
        graphElements.Clear();
        elementDict.Clear();
        data.GetAllElement(graphElements);

        // Widgets are pooled per template GameObject, so elements with different templates get
        // different widget types.
        multipleSimpleElementContainer ??= new MultipleSimpleElementContainer<GameObject, TGraphElementUI>(GetTemplateMethod);

        using(var initScope = multipleSimpleElementContainer.InitVisibleElementByScope())
        {
            foreach(var graphElement in graphElements)
            {
                var assetAddress = GenericData.GetElementUITemplate(graphElement);
                // An element without a template gets no widget or map entry. It stays in
                // graphElements, but it draws no lines and cannot be focused.
                if (!assetAddress)
                    continue;

                var graphElementUI = initScope.TakeOne(assetAddress);
                elementDict[graphElement] = graphElementUI;
                RefreshElement(graphElementUI, graphElement);
            }

            // Runs after every widget is built, still inside the container scope.
            OnRefreshUI(data);
            lineDirty = true;
            blockStateDirty = true;
        }
    }

    protected virtual void OnRefreshUI(TGraphProvider data)
    {

    }

    protected virtual void RefreshElement(TGraphElementUI graphElementUI, IGraphElement graphElement)
    {
        RefreshElementLocation(graphElementUI, graphElement);
        graphElementUI.SetData(graphElement);
    }

    protected virtual void RefreshElementLocation(TGraphElementUI graphElementUI, IGraphElement graphElement)
    {
        var graphElementRT = graphElementUI.transform as RectTransform;

        graphElementRT.anchoredPosition = NormalizeElementPos(graphElement.Pos);
        // The scale is forced to one whatever the parent's scale set on the widget.
        graphElementRT.localScale = Vector3.one;
    }

    protected virtual (Func<TGraphElementUI>, Action<TGraphElementUI>) GetTemplateMethod(GameObject arg)
    {
        // Creating a widget instantiates the template under content and takes its widget
        // component. Recycling destroys the widget's game object if it still exists.
        return (CreateMethod, (recycle));

        TGraphElementUI CreateMethod()
        {
            return GameObject.Instantiate(arg, content).GetComponent<TGraphElementUI>();
        }

        void recycle(TGraphElementUI graphElementUI)
        {
            if (graphElementUI)
                Destroy(graphElementUI.gameObject);
        }
    }

    protected abstract Vector2 NormalizeElementPos(Vector2 pos);

    /// <summary>
    /// However many events marked a flag, this does at most one line rebuild and one visibility
    /// pass per frame, unless an auto flag forces one every frame.
    /// </summary>
    protected virtual void Update()
    {
        if (autoUpdateLine || lineDirty)
        {
            RefreshLine();
            lineDirty = false;
        }

        if (enableUpdateBlockState)
        {
            if (autoUpdateBlockState || blockStateDirty)
            {
                RefreshBlockVisible();
                blockStateDirty = false;
            }
        }
    }

    protected virtual void OnRectTransformDimensionsChange()
    {
        // Layout messages that arrive while the component is inactive are ignored.
        if (!isActiveAndEnabled)
            return;

        blockStateDirty = true;
        lineDirty = true;
    }

    protected virtual void OnTransformChildrenChanged()
    {
        if (!isActiveAndEnabled)
            return;

        blockStateDirty = true;
        lineDirty = true;
    }

    public void RefreshLine()
    {
        if (graphLineDrawer == null)
            return;

        // The drawer is cleared before the count check, so a graph with 0 or 1 element ends up
        // with no lines.
        graphLineDrawer.Clear();
        if (graphElements.Count <= 1)
            return;

        // One pooled list is reused for every element and cleared before each parent query.
        using var pool = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<IGraphElement>>();
        foreach (var graphElement in graphElements)
        {
            if (elementDict.TryGetValue(graphElement, out var ui))
            {
                pool.Collection.Clear();
                graphElement.GetParentElements(pool.Collection);
                if (pool.HasItem)
                {
                    foreach (var parent in pool.Collection)
                    {
                        // A line needs widgets at both ends; a parent that was skipped for lacking
                        // a template gets none.
                        if (elementDict.TryGetValue(parent, out var parentUI))
                        {
                            graphLineDrawer.AddLine(parentUI, ui);
                        }
                    }
                }
            }
        }
    }

    public void RefreshBlockVisible()
    {
        if (viewport == null)
            return;
        if (graphElements.Count <= 0)
            return;

        foreach (var (graphElement, graphElementUI) in elementDict)
        {
            // Bounds are in the viewport's local space, so x from 0 to viewport width is the
            // visible span. Only the horizontal axis is tested.
            // Built from the widget's own corners so a turned-off widget still has real bounds.
            ((RectTransform)graphElementUI.transform).GetWorldCorners(worldCorners);
            var localBound = new Bounds(viewport.InverseTransformPoint(worldCorners[0]), Vector3.zero);
            for (int i = 1; i < worldCorners.Length; i++)
                localBound.Encapsulate(viewport.InverseTransformPoint(worldCorners[i]));

            // With a viewport width of 800, a widget spanning x -120..-20 is hidden, one spanning
            // -20..60 is shown, and one spanning 800..900 is hidden.
            if (localBound.max.x <= 0 || localBound.min.x >= viewport.rect.width)
            {
                graphElementUI.gameObject.SetActive(false);
            }
            else
            {
                graphElementUI.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns default when there is no scroll rect or the element has no widget. Otherwise it
    /// returns the widget after scrolling it into range.
    /// </summary>
    public TGraphElementUI FocusElement(IGraphElement graphElement)
    {
        if (scrollRect == null)
            return default;
        if (!elementDict.TryGetValue(graphElement, out var graphElementUI))
            return default;

        if (scrollRect.horizontalScrollbar)
        {
            var normalizeValue = FrameworkNs.UtilitiesNs.UIUtility.GetNormalizeValue(scrollRect.viewport, scrollRect.content, graphElementUI.transform as RectTransform, 0);
            // Min and Max allow the pair to come in either order. Clamp leaves the position alone
            // when it already lies in that range and otherwise moves it to the nearer end.
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp(scrollRect.horizontalNormalizedPosition, Mathf.Min(normalizeValue.x, normalizeValue.y), Mathf.Max(normalizeValue.x, normalizeValue.y));
        }
        // Only axes that have a scrollbar assigned are adjusted; axis argument 0 is horizontal and
        // 1 is vertical.
        if (scrollRect.verticalScrollbar)
        {
            var normalizeValue = FrameworkNs.UtilitiesNs.UIUtility.GetNormalizeValue(scrollRect.viewport, scrollRect.content, graphElementUI.transform as RectTransform, 1);
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(scrollRect.verticalNormalizedPosition, Mathf.Min(normalizeValue.x, normalizeValue.y), Mathf.Max(normalizeValue.x, normalizeValue.y));
        }

        return graphElementUI;
    }

    
}
