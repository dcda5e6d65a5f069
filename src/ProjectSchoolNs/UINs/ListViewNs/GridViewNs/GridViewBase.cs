/*
 * Lays items out as a grid on top of a FancyScrollView-based list. Each list row is an array of up
 * to startAxisCellCount items drawn by a GridCellGroup, so item indices are divided by the group
 * size before reaching the base jump and scroll methods. CalcAxisCellCount can derive the per-row
 * count and widen cells from the container size. It runs on Initialize, OnEnable, resizes and
 * animation property changes, and a changed count calls OnAxisCellCountChanged instead of the
 * normal relayout. Initialize gives the layout values to the TContext through closures, and the
 * flat-item UpdateContents initializes the view on its first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FancyScrollView;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    public abstract class GridViewBase<TItemData, TContext, TCellComponent> : 
        ListView<TItemData[], TCellComponent>,
        IGridView
        where TContext : ListViewContext, IGridViewContext, new()
        where TCellComponent : Component
    {
        /// <summary>
        /// Number of cells per group across the scroll direction. CalcAxisCellCount overwrites it
        /// when auto-calculation is on, and item indices are divided by it when grouping and
        /// scrolling.
        /// </summary>
        [SerializeField] protected int startAxisCellCount = 4;
        [SerializeField] protected float startAxisSpacing = 0f;
        [SerializeField] protected Vector2 cellSize = new Vector2(100, 100);
        /// <summary>
        /// When cellCountLimit is on, x is the minimum and y the maximum cell count. A minimum
        /// below 1 is raised to 1, and a maximum of 0 or less means no upper bound.
        /// </summary>
        [SerializeField] protected Vector2Int cellCountRange = Vector2Int.zero;
        /// <summary>
        /// 是否根据容器尺寸自动计算轴坐标上的格子数.
        /// </summary>
        [SerializeField] protected bool autoCalcCellCount = false;
        /// <summary>
        /// 是否根据容器尺寸自动调整格子的大小.
        /// </summary>
        [SerializeField] protected bool automaticallyAdaptsToSize = false;
        /// <summary>
        /// 轴上的格子进行辅助计算时可接受的最大尺寸.
        /// </summary>
        [SerializeField] protected float automaticallyAdaptsSize = 0.0f;
        /// <summary>
        /// 是否限制轴上的格子数在 cellCountRange 范围内.
        /// </summary>
        [SerializeField] protected bool cellCountLimit = false;
        /// <summary>
        /// Optional object used as the group template. Setup creates an empty "Group" object when
        /// none is assigned.
        /// </summary>
        [SerializeField] protected GameObject cellGroupTemplateGo;

        private int dataCount = 0;
        private GameObject cellGroupTemplate;
        /// <summary>
        /// cellSize after any resizing by CalcAxisCellCount. CellSize and the context read this
        /// value, not cellSize.
        /// </summary>
        private Vector2 calcCellSize;
        /// <summary>
        /// Cross-axis size from the last adaptive calculation, which the context reads as the
        /// adapts size.
        /// </summary>
        private float autoCellSize;

        protected abstract void SetupCellTemplate();

        public abstract GridViewContext GridViewContext { get; }

        /// <summary>
        /// The list instantiates groups rather than single cells, using the template built in
        /// Setup.
        /// </summary>
        protected sealed override GameObject CellPrefab => cellGroupTemplate;

        public override Vector2 CellComponentSize
        {
            get => cellSize;
            // Setting the size resets calcCellSize without recalculating the count, then relays
            // out.
            set
            {
                cellSize = value;
                calcCellSize = cellSize;
                Relayout();
            }
        }

        protected override float CellSize =>
            Scroller.ScrollDirection == ScrollDirection.Vertical ? calcCellSize.y : calcCellSize.x;

        public override int DataCount => dataCount;

        /// <summary>
        /// Maps each item to its cell. It is cleared on every UpdateCells and refilled as group
        /// contents update.
        /// </summary>
        private Dictionary<TItemData, IListViewCell> cellComponents = new Dictionary<TItemData, IListViewCell>();

        #region Public

        public override void InitCells(ListViewCellEvent<IListViewCell> initCell)
        {
            base.InitCells(initCell);

            // The base class initializes the group objects, and each group then forwards the
            // callback to its own cells.
            foreach (var cell in pool)
            {
                if (cell is GridCellGroup<TItemData, TContext> cellGroup)
                {
                    cellGroup.InitCells(initCell);
                }
            }
        }

        #endregion

        #region Protected
        protected override void Initialize()
        {
            base.Initialize();
            // Runs before the closures are set, so startAxisCellCount and calcCellSize already
            // hold computed values.
            CalcAxisCellCount();
            Context.ScrollDirection = Scroller.ScrollDirection;

            if (Context is TContext context)
            {
                // Uses closures rather than copies, so later changes to the count, spacing or size
                // reach the context without being set again.
                context.GetGroupCount = () => startAxisCellCount;
                context.GetStartAxisSpacing = () => startAxisSpacing;
                // Cross-axis size, which is y for horizontal scrolling and x for vertical.
                context.GetCellSize = () => Scroller.ScrollDirection == ScrollDirection.Horizontal ? calcCellSize.y : calcCellSize.x;
                context.GetAutomaticallyAdaptsToSize = () => automaticallyAdaptsToSize;
                context.GetAutomaticallyAdaptsSize = () => autoCellSize;
            }

            SetupCellTemplate();
        }
        
        public override void ResetView()
        {
            base.ResetView();
            // Clears the data through the flat-item overload, then drops the pooled cells.
            UpdateContents( Array.Empty<TItemData>());
            CleanPool();
        }

        /// <summary>
        /// Returns true only when startAxisCellCount changes. Example with vertical scrolling:
        /// container width 430, spacing 10 and cellSize.x 100 give containerSize 420, cellAxialSize
        /// 110 and count (int)(420/110) = 3. With adaptive sizing the offset is (420-330)/3 = 30,
        /// giving 140, or 130 after removing the spacing. An automaticallyAdaptsSize of -1 keeps
        /// 130, while 0 caps the size at max(0,100) = 100.
        /// </summary>
        protected bool CalcAxisCellCount()
        {
            calcCellSize = cellSize;
            // calcCellSize was reset just above, so turning off both options restores the
            // inspector size.
            if (!autoCalcCellCount && !automaticallyAdaptsToSize)
                return false;

            if (cellContainer == null)
                return false;
            var groupRoot = cellContainer as RectTransform;
            float containerSize = Scroller.ScrollDirection == ScrollDirection.Horizontal
                ? groupRoot.rect.size.y
                : groupRoot.rect.size.x;
            // Spacing is taken once from the container and added to each cell, so n cells fit
            // together with n+1 gaps.
            containerSize -= startAxisSpacing;
            if (containerSize <= 0) return false;
            if (containerSize > 8192)
                containerSize = 8192;

            float cellAxialSize = Scroller.ScrollDirection == ScrollDirection.Horizontal
                ? cellSize.y
                : cellSize.x;
            cellAxialSize += startAxisSpacing;

            if (cellAxialSize <= 0) return false;

            int calcCellCount = startAxisCellCount;
            if (autoCalcCellCount)
            {
                calcCellCount = (int)(containerSize / cellAxialSize);
                // A maximum of 0 means no bound, so it falls back to the computed count. Clamp
                // still raises a count of 0 to the minimum of at least 1.
                int limitMin = cellCountLimit ? Mathf.Max(cellCountRange.x, 1) : 1;
                int limitMax = cellCountLimit ? Mathf.Max(cellCountRange.y, 0) : 0;
                if (limitMax == 0)
                    limitMax = calcCellCount;
                calcCellCount = Mathf.Clamp(calcCellCount, limitMin, limitMax);
            }

            if (automaticallyAdaptsToSize)
            {
                // Spreads the leftover space evenly over the cells. A negative leftover, as when
                // the minimum raised the count, never shrinks them.
                float axialOffset = (containerSize - calcCellCount * cellAxialSize) / calcCellCount;
                if (axialOffset > 0)
                    cellAxialSize += axialOffset;

                cellAxialSize -= startAxisSpacing;
                float axisSize = Scroller.ScrollDirection == ScrollDirection.Horizontal
                    ? cellSize.y
                    : cellSize.x;
                // Upper bound on the adapted size: the container size when the setting is
                // negative, otherwise the setting itself, but never below the original cell size.
                float scale = automaticallyAdaptsSize < 0 ? containerSize : automaticallyAdaptsSize;
                cellAxialSize = Mathf.Min(cellAxialSize, Mathf.Max(scale, axisSize));
                autoCellSize = cellAxialSize;

                switch (Scroller.ScrollDirection)
                {
                    case ScrollDirection.Vertical:
                        calcCellSize = new Vector2(cellAxialSize, cellSize.y);
                        break;
                    case ScrollDirection.Horizontal:
                        calcCellSize = new Vector2(cellSize.x, cellAxialSize);
                        break;
                }
            }

            // An unchanged count returns false even if calcCellSize changed, so the callers run
            // their normal relayout.
            if (startAxisCellCount == calcCellCount)
                return false;
            startAxisCellCount = calcCellCount;
            return true;
        }

        private void OnEnable()
        {
            // Does nothing until the first UpdateContents has initialized the view.
            if (!initialized)
                return;

            if (CalcAxisCellCount())
            {
                OnAxisCellCountChanged();
                return;
            }

            Relayout();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
                return;

            // A count change calls OnAxisCellCountChanged in place of the base resize handling.
            if (CalcAxisCellCount())
            {
                OnAxisCellCountChanged();
                return;
            }

            base.OnRectTransformDimensionsChange();
        }
        
        protected override void OnDidApplyAnimationProperties()
        {
            if (!isActiveAndEnabled)
                return;

            if (CalcAxisCellCount())
            {
                OnAxisCellCountChanged();
                return;
            }

            base.OnDidApplyAnimationProperties();
        }

        /// <summary>
        /// Builds the group template. It records the single-cell prefab on the context, adds TGroup
        /// and a RectTransform, parents the template under the cell container and hides it.
        /// </summary>
        protected virtual void Setup<TGroup>(
        )
            where TGroup : GridCellGroup<TItemData, TContext>
        {
            if (Context is TContext context)
            {
                context.CellTemplate = cellComponentPrefab.gameObject;
            }

            if (cellGroupTemplateGo == null)
            {
                cellGroupTemplateGo = new GameObject("Group");
            }
            cellGroupTemplate = cellGroupTemplateGo;
            cellGroupTemplate.AddComponent<TGroup>();
            cellGroupTemplate.AddComponent<RectTransform>();
            cellGroupTemplate.transform.SetParent(cellContainer, false);
            cellGroupTemplate.SetActive(false);
        }

        public bool TryGetListViewCell<TListViewCell>(TItemData data, out TListViewCell listViewCell) where TListViewCell : Component
        {
            // Finds only items mapped during the last update, and only when their cell is of the
            // requested type.
            if (cellComponents.TryGetValue(data, out var cell) && cell is TListViewCell c)
            {
                listViewCell = c;
                // Converts through Unity's object-to-bool operator, so a destroyed cell yields
                // false.
                return listViewCell;
            }

            listViewCell = null;
            return false;
        }

        public override IListViewCell GetCell(int index)
        {
            // Splits an item index into group and slot. With 3 per group, index 7 is group 2, slot
            // 1. Returns null when no pooled group has that index.
            int groupCount = Mathf.Max(startAxisCellCount, 1);
            //分组下标
            int groupIndex = index / groupCount;
            //分到某一组的下标
            int offsetIndex = index % groupCount;
            //先找到所在的组
            foreach (var cellGroup in pool)
            {
                if (cellGroup is GridCellGroup<TItemData, TContext> group)
                {
                    if (group.Index == groupIndex)
                    {
                        //得到组中的下标
                        return group.pool[offsetIndex];
                    }
                }
            }

            return null;
        }

        public override void GetAllCells(ICollection<IListViewCell> listViewCells)
        {
            // Adds the cells of every pooled group to the caller's collection without clearing it
            // first.
            foreach (var cell in pool)
            {
                if (cell is GridCellGroup<TItemData, TContext> group)
                {
                    foreach (var groupCell in  group.pool)
                    {
                        listViewCells.Add(groupCell);
                    }
                }
            }
        }

        protected override void UpdateCells(float firstPosition, int firstIndex, bool forceRefresh)
        {
            // Cleared before the base update so that entries from earlier passes are dropped.
            cellComponents.Clear();
            base.UpdateCells(firstPosition, firstIndex, forceRefresh);
        }

        protected override void OnUpdateCellContent(FancyCell<TItemData[], ListViewContext> cell, TItemData[] itemData)
        {
            base.OnUpdateCellContent(cell, itemData);
            if (cell is GridCellGroup<TItemData, TContext> cellGroup)
            {
                // Items beyond the group's pooled cell count get no entry, and a duplicate item
                // keeps the last cell assigned to it.
                for (int i = 0; i < itemData.Length; i++)
                {
                    if (i < cellGroup.pool.Count)
                    {
                        cellComponents[itemData[i]] = cellGroup.pool[i];
                    }
                }
            }
        }

        /// <summary>
        /// Example: 7 items with 3 per group become rows [0,1,2], [3,4,5] and [6], so the last row
        /// can be shorter. dataCount keeps the flat item count.
        /// </summary>
        public virtual void UpdateContents(IReadOnlyList<TItemData> items)
        {
            dataCount = items.Count;
            if (!initialized)
            {
                // On the first call this sets the group size through CalcAxisCellCount before the
                // items are grouped.
                Initialize();
                initialized = true;
            }

            var data = items.Select((item, index) => (item, index))
                .GroupBy(x => x.index / startAxisCellCount, x => x.item)
                .Select(group => group.ToArray())
                .ToArray();
            UpdateContents(data);
        }

        #endregion

        /// <summary>
        /// 让指定下标的格子滚动到指定位置。
        /// </summary>
        protected override void JumpTo(int itemIndex, float alignment = 0.5F)
        {
            // Converts an item index to its row, so item 7 with 3 per row targets row 2. Both
            // ScrollTo overloads below convert the same way.
            itemIndex = itemIndex / startAxisCellCount;
            base.JumpTo(itemIndex,alignment);
        }
        /// <summary>
        /// 平滑滚动到指定格子。
        /// </summary>
        /// <param name="onComplete">滚动完成回调</param>
        protected override void ScrollTo(int itemIndex, float duration, float alignment = 0.5F, Action onComplete = null)
        {
            itemIndex = itemIndex / startAxisCellCount;
            base.ScrollTo(itemIndex,duration,alignment,onComplete);
        }

        /// <summary>
        /// 使用曲线平滑滚动到指定格子。
        /// </summary>
        protected override void ScrollTo(int itemIndex, float duration, EasingCore.Ease easing, float alignment = 0.5F, Action onComplete = null)
        {
            itemIndex = itemIndex / startAxisCellCount;
            base.ScrollTo(itemIndex,duration,easing,alignment,onComplete);
        }

        /// <summary>
        /// Hook for subclasses when the per-row count changes. The base version does nothing, and
        /// in that case no relayout happens.
        /// </summary>
        protected virtual void OnAxisCellCountChanged()
        {
        }
    }
}
