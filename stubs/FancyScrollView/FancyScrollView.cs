// Stand-in for FancyScrollView: the recycling scroll view, its scroll-rect form and their cells (positions are normalized over the viewport; cells are placed by the frame's scroll position).
using System;
using System.Collections.Generic;
using EasingCore;
using UnityEngine;

namespace FancyScrollView
{
    public interface IFancyScrollRectContext
    {
        ScrollDirection ScrollDirection { get; set; }
        Func<ValueTuple<float, float>> CalculateScrollSize { get; set; }
    }

    public interface IFancyCellGroupContext
    {
        GameObject CellTemplate { get; set; }
        Func<int> GetGroupCount { get; set; }
    }

    public interface IFancyGridViewContext
    {
        Func<float> GetStartAxisSpacing { get; set; }
        Func<float> GetCellSize { get; set; }
    }

    public abstract class FancyCell<TItemData, TContext> : MonoBehaviour where TContext : class, new()
    {
        public int Index { get; set; } = -1;

        public virtual bool IsVisible => gameObject.activeSelf;

        protected TContext Context { get; private set; }

        public virtual void SetContext(TContext context) => Context = context;

        public virtual void Initialize() { }

        public virtual void SetVisible(bool visible) => gameObject.SetActive(visible);

        public abstract void UpdateContent(TItemData itemData);

        // position: 0..1 across the view (cell centre).
        public abstract void UpdatePosition(float position);
    }

    public abstract class FancyScrollRectCell<TItemData, TContext> : FancyCell<TItemData, TContext> where TContext : class, IFancyScrollRectContext, new()
    {
        public override void UpdatePosition(float position)
        {
            var (scrollSize, reuseMargin) = Context.CalculateScrollSize();
            float viewport = scrollSize - reuseMargin * 2f;
            float normalized = viewport > 0f ? (position * scrollSize - reuseMargin) / viewport : 0f;
            UpdatePosition(normalized, scrollSize * (0.5f - position));
        }

        // localPosition: distance from the view's centre along the scroll axis (positive towards the start).
        protected virtual void UpdatePosition(float normalizedPosition, float localPosition)
        {
            transform.localPosition = Context.ScrollDirection == ScrollDirection.Horizontal
                ? new Vector3(-localPosition, 0f, 0f)
                : new Vector3(0f, localPosition, 0f);
        }
    }

    public abstract class FancyScrollView<TItemData, TContext> : MonoBehaviour where TContext : class, new()
    {
        [SerializeField, Range(1e-2f, 1f)] protected float cellInterval = 0.2f;
        [SerializeField, Range(0f, 1f)] protected float scrollOffset = 0.5f;
        [SerializeField] protected bool loop;
        [SerializeField] protected Transform cellContainer;

        protected readonly List<FancyCell<TItemData, TContext>> pool = new List<FancyCell<TItemData, TContext>>();
        [NonSerialized] protected bool initialized;
        [NonSerialized] protected float currentPosition;

        protected abstract GameObject CellPrefab { get; }

        protected IReadOnlyList<TItemData> ItemsSource { get; set; } = Array.Empty<TItemData>();

        protected virtual TContext Context { get; } = new TContext();

        protected virtual void Initialize() { }

        protected virtual void UpdateContents(IReadOnlyList<TItemData> itemsSource)
        {
            ItemsSource = itemsSource ?? Array.Empty<TItemData>();
            Refresh();
        }

        protected virtual void Refresh() => UpdatePosition(currentPosition, true);

        protected virtual void UpdatePosition(float position) => UpdatePosition(position, false);

        private protected void EnsureInitialized()
        {
            if (initialized) return;
            Initialize();
            initialized = true;
        }

        void UpdatePosition(float position, bool forceRefresh)
        {
            EnsureInitialized();
            currentPosition = position;
            float p = position - scrollOffset / cellInterval;
            int firstIndex = Mathf.CeilToInt(p);
            float firstPosition = (firstIndex - p) * cellInterval;
            if (firstPosition + pool.Count * cellInterval < 1f) ResizePool(firstPosition);
            UpdateCells(firstPosition, firstIndex, forceRefresh);
        }

        protected virtual void ResizePool(float firstPosition)
        {
            if (!CellPrefab) throw new InvalidOperationException("FancyScrollView: no cell prefab.");
            int add = Mathf.CeilToInt((1f - firstPosition) / cellInterval) - pool.Count;
            for (int i = 0; i < add; i++)
            {
                var go = Instantiate(CellPrefab, cellContainer);
                go.SetActive(true);
                var cell = go.GetComponent<FancyCell<TItemData, TContext>>();
                if (cell == null) throw new MissingComponentException("FancyScrollView: the cell prefab has no " + typeof(FancyCell<TItemData, TContext>).Name);
                cell.SetContext(Context);
                cell.Initialize();
                cell.SetVisible(false);
                OnInitCell(cell);
                pool.Add(cell);
            }
        }

        protected virtual void OnInitCell(FancyCell<TItemData, TContext> cell) { }

        protected virtual void CleanPool()
        {
            foreach (var cell in pool)
            {
                if (cell) Destroy(cell.gameObject);
            }
            pool.Clear();
        }

        protected virtual void UpdateCells(float firstPosition, int firstIndex, bool forceRefresh)
        {
            int count = ItemsSource.Count;
            for (int i = 0; i < pool.Count; i++)
            {
                int index = firstIndex + i;
                float position = firstPosition + i * cellInterval;
                var cell = pool[Circular(index, pool.Count)];
                if (loop && count > 0) index = Circular(index, count);
                if (index < 0 || index >= count || position > 1f)
                {
                    cell.SetVisible(false);
                    continue;
                }
                if (forceRefresh || cell.Index != index || !cell.IsVisible)
                {
                    cell.Index = index;
                    cell.SetVisible(true);
                    OnUpdateCellContent(cell, ItemsSource[index]);
                }
                cell.UpdatePosition(position);
            }
        }

        protected virtual void OnUpdateCellContent(FancyCell<TItemData, TContext> cell, TItemData itemData) => cell.UpdateContent(itemData);

        static int Circular(int i, int n) => i < 0 ? n - 1 + (i + 1) % n : i % n;
    }

    // Lays cells of CellSize (plus spacing) along the Scroller's axis; the scroll position is in item units.
    public abstract class FancyScrollRect<TItemData, TContext> : FancyScrollView<TItemData, TContext> where TContext : class, IFancyScrollRectContext, new()
    {
        [SerializeField] protected float reuseCellMarginCount = 0f;
        [SerializeField] protected float paddingHead = 0f;
        [SerializeField] protected float paddingTail = 0f;
        [SerializeField] protected float spacing = 0f;

        [NonSerialized] Scroller cachedScroller;

        protected abstract float CellSize { get; }

        protected Scroller Scroller => cachedScroller ? cachedScroller : cachedScroller = GetComponent<Scroller>();

        float Stride => Mathf.Max(CellSize + spacing, 1e-3f);

        float ViewportSize => Scroller ? Scroller.ViewportSize : 0f;

        float ScrollSize => ViewportSize + reuseCellMarginCount * Stride * 2f;

        float ContentSize => paddingHead + ItemsSource.Count * Stride - spacing + paddingTail;

        protected float MaxScrollPosition => Mathf.Max(0f, (ContentSize - ViewportSize) / Stride);

        protected override void Initialize()
        {
            base.Initialize();
            Context.ScrollDirection = Scroller.ScrollDirection;
            Context.CalculateScrollSize = () => (ScrollSize, reuseCellMarginCount * Stride);
            Scroller.OnValueChanged(UpdatePosition);
            Layout();
        }

        // Cell i's centre sits at (margin + paddingHead + (i + 0.5) * stride - scroll) over the scroll size.
        void Layout()
        {
            float size = Mathf.Max(ScrollSize, Stride);
            cellInterval = Stride / size;
            scrollOffset = (reuseCellMarginCount * Stride + paddingHead + CellSize * 0.5f) / size;
        }

        protected override void UpdateContents(IReadOnlyList<TItemData> items)
        {
            ItemsSource = items ?? Array.Empty<TItemData>();
            EnsureInitialized();
            Layout();
            RefreshScroller();
            base.UpdateContents(ItemsSource);
        }

        /// <summary>
        /// This stub sets only the maximum position and the bar size; FancyScrollView also turns
        /// off dragging and the scrollbar when the content fits in the viewport.
        /// </summary>
        protected virtual void RefreshScroller()
        {
            Scroller.SetMaxPosition(MaxScrollPosition);
            if (Scroller.Scrollbar)
            {
                float content = ContentSize;
                Scroller.Scrollbar.size = content > 0f ? Mathf.Clamp01(ViewportSize / content) : 1f;
            }
        }

        protected virtual void Relayout()
        {
            if (!initialized) return;
            Layout();
            RefreshScroller();
            Refresh();
        }

        // alignment 0 puts the item at the start of the viewport, 0.5 in its middle, 1 at its end.
        float PositionOf(int itemIndex, float alignment)
        {
            float scroll = paddingHead + itemIndex * Stride - (ViewportSize - CellSize) * alignment;
            return Mathf.Clamp(scroll / Stride, 0f, MaxScrollPosition);
        }

        protected virtual void JumpTo(int itemIndex, float alignment = 0.5f) => Scroller.JumpTo(PositionOf(itemIndex, alignment));

        protected virtual void ScrollTo(int itemIndex, float duration, float alignment = 0.5f, Action onComplete = null) => Scroller.ScrollTo(PositionOf(itemIndex, alignment), duration, Ease.OutCubic, onComplete);

        protected virtual void ScrollTo(int itemIndex, float duration, Ease easing, float alignment = 0.5f, Action onComplete = null) => Scroller.ScrollTo(PositionOf(itemIndex, alignment), duration, easing, onComplete);
    }
}
