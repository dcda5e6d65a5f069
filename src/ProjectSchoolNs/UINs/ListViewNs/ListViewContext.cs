/*
 * Shared state between a list view and its cells: it holds the owning view, relays cell init and
 * update events, positions cells along the scroll axis, and keeps the current selection. The
 * selection lives in two collections kept in step: a set for fast membership and a list that keeps
 * selection order. Every select and cancel method updates both and returns whether the selection
 * actually changed, so callers can skip needless refreshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using FancyScrollView;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// 独立于ListView中，方便注册在数据类型和显示类型中，由于传入接口包含IReadOnlyList<IListViewData<TItemData>>
    /// 尝试将协变性及其他相关功能拿到最外层即再注册一次的方案
    /// </summary>
    public class ListViewContext : IFancyScrollRectContext
    {
        private Component owner;
        public IListView ListView;
        public SelectMode SelectMode { get; set; } = SelectMode.Single;

        public event ListViewCellEvent<IListViewCell> OnInitCell;

        public event ListViewCellEvent<IListViewCell> OnBeforeUpdateContent;

        public event ListViewCellEvent<IListViewCell> OnAfterUpdateContent;

        public event Action OnCellCountChanged;

        public virtual void InitListView<TListView>(TListView listView)
            where TListView : Behaviour, IListView
        {
            // Called from ListView.Initialize. Cells use ListView to route clicks, so it is null
            // until the view has initialized.
            this.ListView = listView;
            owner = listView;
        }

        public virtual void InitCell(IListViewCell listViewCell)
        {
            OnInitCell?.Invoke(listViewCell);
        }

        public virtual void BeforeUpdateCell(IListViewCell listViewCell)
        {
            OnBeforeUpdateContent?.Invoke(listViewCell);
        }

        public virtual void AfterUpdateCell(IListViewCell listViewCell)
        {
            OnAfterUpdateContent?.Invoke(listViewCell);
        }

        public virtual void NotifyCellCountChanged()
        {
            OnCellCountChanged?.Invoke();
        }

        public virtual bool UseContextUpdatePosition => true;
        public ScrollDirection ScrollDirection { get; set; }
        public Func<ValueTuple<float, float>> CalculateScrollSize { get; set; }
        public virtual void UpdatePosition<TListViewCell>(TListViewCell listViewCell, float normalizedPosition,
            float localPosition) where TListViewCell : Behaviour, IListViewCell
        {
            // Horizontal lists move cells left as the position grows: a localPosition of 120 gives
            // (-120, 0), while a vertical list gives (0, 120).
            listViewCell.transform.localPosition = ScrollDirection == ScrollDirection.Horizontal
                ? new Vector2(-localPosition, 0f)
                : new Vector2(0f, localPosition);
        }

        /// <summary>
        /// Mirror of selectIndexs used for membership checks; the two must always hold the same
        /// indices.
        /// </summary>
        private HashSet<int> uniqueList = new HashSet<int>();
        /// <summary>
        /// Holds the selection in the order the indices were added, exposed read-only through
        /// SelectIndexs.
        /// </summary>
        private List<int> selectIndexs = new List<int>();
        public IReadOnlyList<int> SelectIndexs => selectIndexs;

        /// <summary>
        /// 通用的选择接口，在ListView这一层不限制选择什么, TCell可以是数据组也可以是独立Cell
        /// </summary>
        /// <param name="index"></param>
        /// <param name="maxCount"></param>
        /// <returns>状态是否被修改</returns>
        public bool SelectIndex(int index, int maxCount)
        {
            // Indices outside 0..maxCount-1 are rejected without touching the current selection.
            if (index < 0 || index >= maxCount)
            {
                return false;
            }

            switch (SelectMode)
            {
                case SelectMode.Select:
                    // Select mode always replaces the selection and reports a change, even when
                    // the same index was already the only one selected.
                    ClearSelect();
                    uniqueList.Add(index);
                    selectIndexs.Add(index);
                    return true;
                case SelectMode.Single:
                    {

                        // In Single mode, with {2, 5} selected, selecting 5 collapses the
                        // selection to {5} and returns true; selecting 5 again returns false
                        // because nothing changes.
                        if (uniqueList.Contains(index))
                        {
                            if (uniqueList.Count > 1)
                            {
                                uniqueList.Clear();
                                selectIndexs.Clear();

                                uniqueList.Add(index);
                                selectIndexs.Add(index);
                                return true;
                            }
                            return false;
                        }

                        uniqueList.Clear();
                        selectIndexs.Clear();

                        uniqueList.Add(index);
                        selectIndexs.Add(index);
                        return true;
                    }
                case SelectMode.Mutiple:
                    {

                        // Multiple mode only adds. An index that is already selected returns false
                        // and stays selected.
                        if (uniqueList.Add(index))
                        {
                            selectIndexs.Add(index);
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }
        public bool SelectAllIndex(int maxCount)
        {
            // Replaces any selection with 0..maxCount-1 and reports true even when maxCount is 0
            // and nothing was selected.
            ClearSelect();
            for (var i = 0; i < maxCount; i++)
            {
                uniqueList.Add(i);
                selectIndexs.Add(i);
            }
            return true;
        }
        public bool SelectMutipleIndex(IReadOnlyList<int> indexs, int maxCount)
        {
            bool isSelectChanged = false;
            switch (SelectMode)
            {
                // Select mode replaces the selection, and clearing it alone counts as a change.
                case SelectMode.Select:
                    {
                        isSelectChanged = ClearSelect();
                        for (int i = 0; i < indexs.Count; i++)
                        {
                            var index = indexs[i];
                            if (index >= 0
                            && index < maxCount
                            && uniqueList.Add(index))
                            {
                                selectIndexs.Add(index);
                                isSelectChanged = true;
                            }
                        }
                        return isSelectChanged;
                    }
                case SelectMode.Single:
                    {
                        // Clearing first makes the new list replace the old selection, and
                        // out-of-range or repeated indices are skipped. With {1} selected, [3, 3,
                        // -1, 9] and maxCount 5 leave {3} and return true.
                        isSelectChanged = ClearSelect();

                        for (int i = 0; i < indexs.Count; i++)
                        {
                            var index = indexs[i];

                            if (index >= 0
                            && index < maxCount
                            && uniqueList.Add(index))
                            {
                                selectIndexs.Add(index);
                                isSelectChanged = true;
                            }
                        }

                        break;
                    }
                case SelectMode.Mutiple:
                    {
                        // Uses the same replace-then-add steps as the other modes; the result is
                        // true if anything was cleared or added.
                        isSelectChanged = ClearSelect();

                        for (int i = 0; i < indexs.Count; i++)
                        {
                            var index = indexs[i];
                            if (index >= 0
                            && index < maxCount
                            && uniqueList.Add(index))
                            {
                                selectIndexs.Add(index);
                                isSelectChanged = true;
                            }
                        }
                        break;
                    }
            }

            return isSelectChanged;
        }

        public bool CancelSelectIndex(int index)
        {
            // The set decides whether the index was selected. Only then is it removed from the
            // ordered list, which takes a linear search.
            if (uniqueList.Remove(index))
            {
                selectIndexs.Remove(index);
                return true;
            }
            return false;
        }

        public bool CancelSelectMutipleIndex(IReadOnlyList<int> indexs)
        {
            bool isSelectChanged = false;
            for (int i = 0; i < indexs.Count; i++)
            {
                var index = indexs[i];
                // Indices that were not selected are skipped; the result is true if at least one
                // was removed.
                if (uniqueList.Remove(index))
                {
                    selectIndexs.Remove(index);
                    isSelectChanged = true;
                }
            }
            return isSelectChanged;
        }

        public bool ClearSelect()
        {
            // Reports whether anything was selected before clearing, so an empty selection returns
            // false.
            var change = uniqueList.Count > 0 || selectIndexs.Count > 0;
            uniqueList.Clear();
            selectIndexs.Clear();

            return change;
        }
        public bool IsSelected(int index)
        {
            return uniqueList.Contains(index);
        }
    }
}
