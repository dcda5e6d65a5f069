/*
 * Typed table box contract: a list view of typed view data, a data update that can refresh the
 * table, and a selection event. The default implementation hands this typed list view to callers
 * of ITableBox.ListView.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface ITableBox<TData> : ITableBox, IComparableTableBox
    {
        new IListView<IViewData<TData>> ListView { get; }
        void UpdateData(IReadOnlyList<TData> datas, bool refreshTable);

        event Action<IReadOnlyList<TData>> OnSelectItems;
        IListView ITableBox.ListView => ListView;
    }
}
