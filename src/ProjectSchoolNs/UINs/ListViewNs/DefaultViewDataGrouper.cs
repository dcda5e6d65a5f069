/*
 * Builds a single-group layout: every item goes into one group backed by the shared default
 * context and is sorted by the optional comparer. The refresh scope is returned for the caller to
 * apply and dispose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// 插入一条组数据，。用于自定义简单分组方法分组，可以用于插入组名及分割线逻辑。
    /// </summary>
    public class DefaultViewDataGrouper<TData, TViewDataGroupContext>
        : IViewDataGrouper<TData, TViewDataGroupContext>
        where TViewDataGroupContext : IViewDataGroupContext, new()
    {
        public ViewDataList<TData, TViewDataGroupContext>.RefreshScope GroupData(IReadOnlyList<TData> datas,
            ViewDataList<TData, TViewDataGroupContext> viewDataList, IListView listView, IComparer<TData> comparer)
        {
            var context = viewDataList.TakeViewDataGroupContext(null);

            var scope = viewDataList.NewRefreshScope(listView);

            var group = scope.AddGroup(datas, context, comparer);
            // DataVisible means the group adds no header row. The setter rebuilds and refreshes
            // the list only when the context held another mode.
            group.DisplayMode = GroupDisplayMode.DataVisible;
            group.IsOpen = true;
            return scope;
        }
    }
}
