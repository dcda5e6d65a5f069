/*
 * Grouping strategy for ViewDataList: GroupData receives the items, the target list, the list view
 * and a comparer, and returns a RefreshScope.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IViewDataGrouper<TData, TViewDataGroupContext> where TViewDataGroupContext : IViewDataGroupContext, new()
    {
        // 返回刷新范围, 用于提醒ViewDataList如果增删分组, 刷新后应该同步正确分组信息
        ViewDataList<TData, TViewDataGroupContext>.RefreshScope GroupData(IReadOnlyList<TData> datas,
            ViewDataList<TData, TViewDataGroupContext> viewDataList, IListView listView,
            IComparer<TData> comparer);
    }
}
