/*
 * Typed select box that exposes an ITableBox of the same data type, takes content with a
 * box-refresh flag and reports selected items.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace ProjectSchoolNs.UINs.SelectBoxNs
{
    public interface ISelectBox<TData> : ISelectBox
    {
        ITableBox<TData> TableBox { get; }

        event Action<IReadOnlyList<TData>> OnSelectItems;

        public void UpdateContent(IReadOnlyList<TData> datas, bool refreshBox);
    }
}
