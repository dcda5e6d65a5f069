/*
 * Provides a grid list view that filters its items by a search string and keeps selection in step
 * with the filtered list. UpdateContents stores the raw list, rebuilds matchItems from it and
 * hands matchItems to the base view, so indices used by GetData and most selection methods point
 * into the filtered list. Selection methods ask the context to change its selection, and only when
 * it reports a change do they fire OnSelectItems and refresh. Changing the search string, spacing
 * or axis cell count either re-runs the filter on the stored raw list or relays out the grid. The
 * non-generic GridView fixes the item and component types to object and Component.
 */
using System;
using System.Collections.Generic;
using EasingCore;
using FancyScrollView;
using FrameworkNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    /// <summary>
    /// Ready-made variant usable from the component menu without declaring item or cell types.
    /// </summary>
    [AddComponentMenu("UI/GridView")]
    public class GridView : GridView<object, Component>
    {
        /// <summary>
        /// Closes the generic cell group over object and GridViewContext so it can be passed to
        /// Setup as a concrete type.
        /// </summary>
        public class CellGroup : GridCellGroup<object, GridViewContext> { }

        protected override void SetupCellTemplate()
        {
            // Passes CellGroup to the base Setup as the group type.
            Setup<CellGroup>();
        }
    }

    /// <summary>
    /// 网格列表视图
    /// </summary>
    /// <typeparam name="TItemData"></typeparam>
    /// <typeparam name="TCellComponent"></typeparam>
    public abstract class GridView<TItemData, TCellComponent> : GridViewBase<TItemData, GridViewContext, TCellComponent>, ISearchable, IListView<TItemData>, IListView
         where TCellComponent : Component
    {
        /// <summary>
        /// The list actually displayed; it is cleared and refilled on each UpdateContents and
        /// handed to the base view itself, not a copy.
        /// </summary>
        private List<TItemData> matchItems = new List<TItemData>();
        private GridViewContext gridViewContext = new GridViewContext();
        /// <summary>
        /// Null until the first UpdateContents; kept so the filter can be re-run when the search
        /// string or axis count changes.
        /// </summary>
        private IReadOnlyList<TItemData> rawItems;

        protected override ListViewContext Context => gridViewContext;

        public override GridViewContext GridViewContext => gridViewContext;

        #region 搜索

        private string searchString;
        public string SearchString { get => searchString; set => searchString = value; }


        /// <summary>
        /// 搜索匹配成功的回调
        /// </summary>
        public Func<object, string, bool> OnSearchMatch { get; set; }

        /// <summary>
        /// 执行搜索查询
        /// </summary>
        public void SearchMatch(IReadOnlyList<TItemData> items, ICollection<TItemData> matchItems)
        {
            // Appends matches without clearing the target collection. When OnSearchMatch is set it
            // alone decides and ISearchFilterable is ignored; otherwise only items implementing
            // ISearchFilterable can match, and all other items are dropped.
            for (var i = 0; i < items.Count; i++)
            {
                var itemData = items[i];
                if (OnSearchMatch != null)
                {
                    if (OnSearchMatch(itemData, searchString))
                    {
                        matchItems.Add(itemData);
                    }
                }
                else if (itemData is ISearchFilterable searchFilterable
                    && searchFilterable.IsMatch(searchString))
                {
                    matchItems.Add(itemData);
                }
            }
        }

        /// <summary>
        /// 设置搜索字符串
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="notifyUpdate"></param>
        public void SetSearchString(string searchString, bool notifyUpdate)
        {
            // With notifyUpdate set, an unchanged string is ignored and a new one re-filters the
            // stored items at once; without it, the string is only stored and takes effect on the
            // next UpdateContents.
            if (notifyUpdate)
            {
                if (SearchString == searchString)
                {
                    return;
                }
                SearchString = searchString;

                // Before any data has been given there is nothing to re-filter.
                if (rawItems != null)
                {
                    UpdateContents(rawItems);
                }
            }
            else
            {
                SearchString = searchString;
            }
        }

        public override void UpdateContents(IReadOnlyList<TItemData> items)
        {
            rawItems = items;
            matchItems.Clear();
            // A null or empty search string shows every item, in its original order.
            if (string.IsNullOrEmpty(SearchString))
            {
                matchItems.AddRange(items);
                base.UpdateContents(matchItems);
            }
            else
            {
                SearchMatch(items, matchItems);
                base.UpdateContents(matchItems);
            }
        }

        /// <summary>
        /// Returns the default value for any index outside the filtered list instead of throwing.
        /// </summary>
        public TItemData GetData(int index)
        {
            if (matchItems.Count <= 0)
            {
                return default;
            }
            if (index < 0 || index >= matchItems.Count)
            {
                return default;
            }
            return matchItems[index];
        }
        #endregion


        public override void ResetView()
        {
            // Clearing the search first makes the next UpdateContents show all items.
            SearchString = null;
            base.ResetView();
        }

        public float SpacingX
        {
            get => startAxisSpacing;
            set
            {
                // Writes the base spacing field, then relays out so the change shows at once.
                startAxisSpacing = value;
                Relayout();
            }
        }

        public int StartAxisCellCount
        {
            get => startAxisCellCount;
            set
            {
                // Writes the base column count, then relays out.
                startAxisCellCount = value;
                Relayout();
            }
        }


        public ListViewPointerEvent<TItemData> OnClickItem { get; set; }
        public ListViewEvent<IReadOnlyList<TItemData>> OnSelectItems { get; set; }
        /// <summary>
        /// Reused buffer for the items reported through OnSelectItems.
        /// </summary>
        private List<TItemData> selectItems = new List<TItemData>();

        public override void SelectCell(PointerEventData pointerEventData, IListViewCell listViewCell)
        {
            // A cell whose Data is not a TItemData is reported with the default value.
            var itemData = default(TItemData);
            var objData = listViewCell.Data;
            if (objData is TItemData newData)
            {
                itemData = newData;
            }
            //选择索引
            if (Context.SelectIndex(listViewCell.Index, rawItems.Count))
            {
                selectItems.Clear();
                selectItems.Add(itemData);
                OnSelectItems?.Invoke(selectItems);

                Refresh();//刷新试图
            }

            // The click is reported even when the selection did not change.
            OnClickItem?.Invoke(pointerEventData, itemData);
        }

        public override void SelectIndex(int index)
        {
            if (Context.SelectIndex(index, matchItems.Count))
            {
                selectItems.Clear();
                // The item is read only after the context has accepted the index.
                selectItems.Add(matchItems[index]);
                OnSelectItems?.Invoke(selectItems);

                Refresh();//刷新试图
            }
        }

        public override void SelectMutipleIndex(IReadOnlyList<int> indexs)
        {
            if (Context.SelectMutipleIndex(indexs, matchItems.Count))
            {
                selectItems.Clear();
                for (var i = 0; i < indexs.Count; i++)
                {
                    var index = indexs[i];
                    // Indices outside the filtered list are left out of the reported items: with 5
                    // matches and indices {1, 9}, only matchItems[1] is reported.
                    if (index >= 0 && index < matchItems.Count)
                    {
                        selectItems.Add(matchItems[index]);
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

        public override void SelectAllIndex()
        {
            if (Context.SelectAllIndex(matchItems.Count))
            {
                selectItems.Clear();
                // Every filtered item is reported, in filtered order.
                selectItems.AddRange(matchItems);
                OnSelectItems?.Invoke(selectItems);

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

        public void UpdateSelectionByData(TItemData selectData)
        {
            // IndexOf returns -1 for data not in the filtered list, and that index is passed to
            // the context unchanged; OnSelectItems is not fired here.
            var index = matchItems.IndexOf(selectData);

            if (Context.SelectIndex(index, matchItems.Count))
            {
                Refresh();//刷新试图
            }
        }

        /// <summary>
        /// 滚动到指定的索引
        /// </summary>
        /// <param name="index"></param>
        /// <param name="duration"></param>
        /// <param name="easing"></param>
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
            // Selecting is optional here, unlike ScrollTo, which always selects.
            if (select)
            {
                SelectIndex(index);
            }
            base.JumpTo(index, 0.5f);
        }

        protected override void OnAxisCellCountChanged()
        {
            if (rawItems == null)
            {
                return;
            }
            // Re-running UpdateContents applies the current search again with the new column
            // count; nothing happens before data has been given.
            UpdateContents(rawItems);
        }
    }
}
