/*
 * Typed list view: UpdateContents takes the items, the select and click events carry item data
 * rather than indices, GetData maps an index to its item, and TryGetListViewCell looks up the cell
 * Component for an item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IListView<TItemData> : IListView
    {
        ListViewEvent<IReadOnlyList<TItemData>> OnSelectItems { get; set; }
        ListViewPointerEvent<TItemData> OnClickItem { get; set; }

        void UpdateContents(IReadOnlyList<TItemData> items);
        
        bool TryGetListViewCell<TListViewCell>(TItemData data, out TListViewCell listViewCell) where TListViewCell : Component;

        TItemData GetData(int index);
    }
}
