/*
 * Implements a scrolling list of fixed-height cells on top of ListView, with single, multiple and
 * select-all selection on the item list last given to UpdateContents. Each layout pass clears an
 * item-to-cell map and refills it as cells receive content, so TryGetListViewCell finds only items
 * currently laid out. Pool resizing and cleaning are wrapped to tell the context when the number
 * of cells changes, and new cells are registered with the context. Selection methods ask the
 * context to change its selection and fire OnSelectItems and refresh only when it reports a
 * change. An optional mode stretches each cell across the view's width between two margins.
 */
using System;
using System.Collections.Generic;
using EasingCore;
using FancyScrollView;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs
{
    /// <summary>
    /// 垂直列表试图基类
    /// </summary>
    /// <typeparam name="TItemData"></typeparam>
    /// <typeparam name="TCellComponent"></typeparam>
    public abstract class VerticalView<TItemData, TCellComponent> : ListView<TItemData, TCellComponent>, IListView<TItemData>, IListView, IVerticalView
        where TCellComponent : Component, IListViewCell<TItemData>
    {
        /// <summary>
        /// Also exposed as Context, so the base class and the selection methods share this one
        /// selection state.
        /// </summary>
        private VerticalViewContext verticalViewContext = new VerticalViewContext();

        protected override ListViewContext Context => verticalViewContext;

        public VerticalViewContext VerticalViewContext => verticalViewContext;

        /// <summary>
        /// Both CellSize and CellComponentSize read this value.
        /// </summary>
        [SerializeField]
        private float cellHeight;//cell固定高度

        /// <summary>
        /// cell组件预设体
        /// </summary>
        protected override GameObject CellPrefab => cellComponentPrefab.gameObject;

        protected override float CellSize => cellHeight;

        /// <summary>
        /// The getter reports zero width; the setter uses only the y component and ignores x.
        /// </summary>
        public override Vector2 CellComponentSize { get => new Vector2(0f, cellHeight); set => cellHeight = value.y; }

        [SerializeField]
        protected bool automaticallyAdaptsToSize;//是否自动适应cell大小

        /// <summary>
        /// x is the left inset and y the right inset: a margin of (10, 20) leaves a cell the view's
        /// width minus 10 on the left and 20 on the right.
        /// </summary>
        [SerializeField]
        protected Vector2 automaticallyAdaptsMargin;//自动适应大小时的边距，单位为像素

        /// <summary>
        /// Null until UpdateContents runs; GetData and the selection methods read its Count, so
        /// data must be given first.
        /// </summary>
        private IReadOnlyList<TItemData> rawItems;

        /// <summary>
        /// cell组件
        /// </summary>
        private Dictionary<TItemData, IListViewCell> cellComponents = new Dictionary<TItemData, IListViewCell>();

        #region 初始化

        /// <summary>
        /// The base setup runs before the view registers itself with its context.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Context.InitListView(this);
        }

        //若数据数量改变需要重新更新，会影响到滚动全部长度
        public virtual void UpdateContents(IReadOnlyList<TItemData> items)
        {
            // Stored before the base update so lookups and selection use the same list the view
            // shows.
            rawItems = items;

            base.UpdateContents(items);
        }

        #endregion


        #region Cell

        /// <summary>
        /// 获取UI Cell
        /// </summary>
        /// <typeparam name="TListViewCell"></typeparam>
        /// <param name="data"></param>
        /// <param name="listViewCell"></param>
        /// <returns></returns>
        public bool TryGetListViewCell<TListViewCell>(TItemData data, out TListViewCell listViewCell)
            where TListViewCell : Component
        {
            // Returns false when the item has no laid-out cell or its cell is not a TListViewCell.
            IListViewCell tempListViewCell;
            if (cellComponents.TryGetValue(data, out tempListViewCell))
            {
                TListViewCell cell = tempListViewCell as TListViewCell;
                if (cell != null)
                {
                    listViewCell = cell;
                    // The component converts to bool through Unity's object check, which is true
                    // while the object has not been destroyed.
                    return listViewCell;
                }
            }

            listViewCell = null;
            return false;
        }
        #endregion

        #region 列表试图功能
        /// <summary>
        /// 刷新试图状态，重新布局
        /// </summary>
        public override void ResetView()
        {
            base.ResetView();

            // Emptying the data before cleaning the pool leaves no cell showing old items.
            UpdateContents(Array.Empty<TItemData>());

            // CleanPool tells the context when this changes the number of cells.
            CleanPool();
        }
        #region 选择列表
        public TItemData GetData(int index)
        {
            // Returns the default value for any index outside the stored list instead of throwing.
            if (rawItems.Count <= 0)
            {
                return default;
            }
            if (index < 0 || index >= rawItems.Count)
            {
                return default;
            }
            return rawItems[index];
        }

        /// <summary>
        /// 统计所有即将被创建的cell
        /// </summary>
        /// <param name="initCell"></param>
        public override void InitCells(ListViewCellEvent<IListViewCell> initCell)
        {
            // The base callback runs first; a null callback stops after it, before the pool is
            // visited.
            base.InitCells(initCell);
            if (initCell == null)
            {
                return;
            }

            foreach (var cell in pool)
            {
                if (cell is IListViewCell listViewCell)
                {
                    initCell(listViewCell);
                }
            }
        }

        /// <summary>
        /// 获取指定索引的cell，当索引不存在时返回null
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override IListViewCell GetCell(int index)
        {
            // A linear search of the pool by Index, so only indices that currently have a cell are
            // found.
            foreach (var cell in pool)
            {
                if (cell is IListViewCell listViewCell
                    && listViewCell.Index == index)
                {
                    return listViewCell;
                }
            }

            return null;
        }

        /// <summary>
        /// 收集所有IListViewCell（pool包含的枚举型）
        /// </summary>
        /// <param name="listViewCells"></param>
        public override void GetAllCells(ICollection<IListViewCell> listViewCells)
        {
            // Adds to the given collection without clearing it first.
            foreach (var cell in pool)
            {
                if (cell is IListViewCell listViewCell)
                {
                    listViewCells.Add(listViewCell);
                }
            }
        }
        #endregion


        #region FancyScrollView Cell
        protected override void ResizePool(float firstPosition)
        {
            // The size is taken before the base call so a change can be detected after it.
            var count = pool.Count;
            base.ResizePool(firstPosition);

            if (pool.Count != count)
            {
                Context.NotifyCellCountChanged();
            }
        }

        /// <summary>
        /// 重载fancy函数用于监听cell数量的变化
        /// </summary>
        protected override void CleanPool()
        {
            // Compares the pool size before and after, and notifies only when it changed.
            var count = pool.Count;
            base.CleanPool();

            if (pool.Count != count)
            {
                Context.NotifyCellCountChanged();
            }
        }

        /// <summary>
        /// 用于完成cell的具体初始化工作
        /// </summary>
        /// <param name="cell"></param>
        protected override void OnInitCell(FancyCell<TItemData, ListViewContext> cell)
        {
            base.OnInitCell(cell);

            // Registers each new cell with the context after the base has set it up.
            if (cell is IListViewCell listViewCell)
            {
                Context.InitCell(listViewCell);
            }
        }

        /// <summary>
        /// 布局cells
        /// </summary>
        /// <param name="firstPosition"></param>
        /// <param name="firstIndex"></param>
        /// <param name="forceRefresh"></param>
        protected override void UpdateCells(float firstPosition, int firstIndex, bool forceRefresh)
        {
            // Cleared before relayout so only cells that receive content in this pass stay in the
            // map.
            cellComponents.Clear();
            base.UpdateCells(firstPosition, firstIndex, forceRefresh);
        }

        /// <summary>
        /// 刷新cell组件数据
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="itemData"></param>
        protected override void OnUpdateCellContent(FancyCell<TItemData, ListViewContext> cell, TItemData itemData)
        {
            base.OnUpdateCellContent(cell, itemData);

            //保存cell组件
            cellComponents[itemData] = cell as IListViewCell;

            //自动适应cell大小
            if (automaticallyAdaptsToSize)
            {
                // The cell is set to span the parent's full width, centred vertically, with a
                // centred pivot.
                var rectTransform = cell.transform as RectTransform;
                rectTransform.anchorMin = new Vector2(0f, 0.5f);
                rectTransform.anchorMax = new Vector2(1f, 0.5f);
                rectTransform.pivot = new Vector2(0.5f, 0.5f);
                // Only the horizontal offsets change; the vertical offsets, and with them the
                // fixed height, are kept.
                rectTransform.offsetMin = new Vector2(automaticallyAdaptsMargin.x, rectTransform.offsetMin.y);
                rectTransform.offsetMax = new Vector2(-automaticallyAdaptsMargin.y, rectTransform.offsetMax.y);
            }
        }
        #endregion
        #endregion

        #region 列表试图接口
        public ListViewEvent<IReadOnlyList<TItemData>> OnSelectItems { get; set; }
        public ListViewPointerEvent<TItemData> OnClickItem { get; set; }
        /// <summary>
        /// Reused buffer for the items reported through OnSelectItems.
        /// </summary>
        private List<TItemData> selectItems = new List<TItemData>();

        public override void SelectCell(PointerEventData pointerEventData, IListViewCell listViewCell)
        {
            if (listViewCell == null)
            {
                return;
            }
            // The cell must be the view's own component type to read its typed Data.
            var itemComponent = listViewCell as TCellComponent;
            if (itemComponent == null)
            {
                // A mismatched cell is logged and ignored, and no click is reported.
                Debug.LogError($"{listViewCell.GetType()} is not {typeof(TCellComponent)}");
                return;
            }
            //选择索引
            if (Context.SelectIndex(listViewCell.Index, rawItems.Count))
            {
                selectItems.Clear();
                selectItems.Add(itemComponent.Data);
                OnSelectItems?.Invoke(selectItems);

                Refresh();//刷新试图
            }

            // The click is reported even when the selection did not change.
            OnClickItem?.Invoke(pointerEventData, itemComponent.Data);
        }

        public override void SelectIndex(int index)
        {
            if (Context.SelectIndex(index, rawItems.Count))
            {
                selectItems.Clear();
                // The item is read only after the context has accepted the index.
                selectItems.Add(rawItems[index]);
                OnSelectItems?.Invoke(selectItems);

                Refresh();//刷新试图
            }
        }

        public override void SelectAllIndex()
        {
            if (Context.SelectAllIndex(rawItems.Count))
            {
                selectItems.Clear();
                selectItems.AddRange(rawItems);
                OnSelectItems?.Invoke(selectItems);

                Refresh();//刷新试图
            }
        }

        public override void SelectMutipleIndex(IReadOnlyList<int> indexs)
        {
            if (Context.SelectMutipleIndex(indexs, rawItems.Count))
            {
                selectItems.Clear();
                for (var i = 0; i < indexs.Count; i++)
                {
                    var index = indexs[i];
                    // Indices outside the list are left out of the reported items but stay in what
                    // was passed to the context.
                    if (index >= 0 && index < rawItems.Count)
                    {
                        selectItems.Add(rawItems[index]);
                    }
                }
                OnSelectItems?.Invoke(selectItems);

                Refresh();//刷新试图
            }
        }

        /// <summary>
        /// Cancelling refreshes the view but does not fire OnSelectItems.
        /// </summary>
        public override void CancelSelectIndex(int index)
        {
            if (Context.CancelSelectIndex(index))
            {
                Refresh();//刷新试图
            }
        }

        public override void CancelSelectMutipleIndex(IReadOnlyList<int> indexs)
        {
            if (Context.CancelSelectMutipleIndex(indexs))
            {
                Refresh();//刷新试图
            }
        }

        public override void CancelAllSelectIndex()
        {
            if (Context.ClearSelect())
            {
                Refresh();//刷新试图
            }
        }

        public override void ScrollTo(int index, float duration, Ease easing)
        {
            // Selects the item first, then scrolls with 0.5 as the alignment argument and no
            // completion callback.
            SelectIndex(index);
            ScrollTo(index, duration, easing, 0.5f, null);
        }

        /// <summary>
        /// 瞬间跳转到指定索引
        /// </summary>
        /// <param name="index"></param>
        public override void JumpTo(int index, bool select)
        {
            if (select)
            {
                SelectIndex(index);
            }
            // Jumps without animation, using the same 0.5 alignment as ScrollTo.
            base.JumpTo(index, 0.5f);
        }
        #endregion
    }

    /// <summary>
    /// 垂直列表试图上下文
    /// </summary>
    public class VerticalViewContext : ListViewContext
    {

    }
}
