/*
 * Typed view of a list-view entry: its own data, the sibling data list and its group.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IViewData<out TData> : IViewData
    {
        TData Data { get; }
        IReadOnlyList<TData> Datas { get; }
        IViewDataGroup<TData> Group { get; }
    }
}
