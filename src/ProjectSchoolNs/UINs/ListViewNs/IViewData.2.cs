using System.Collections.Generic;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// Non-generic marker, so view data of any item type can be held together.
    /// </summary>
    public interface IViewData { }

    public interface IViewData<out TData> : IViewData
    {
        TData Data { get; }
        IReadOnlyList<TData> Datas { get; }
        IViewDataGroup<TData> Group { get; }
    }
}
