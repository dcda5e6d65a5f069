/*
 * Delegate shapes for list views: cell callbacks limited to IListViewCell types and data
 * callbacks, each available with or without the pointer event.
 */
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public delegate void ListViewCellEvent<TListViewCell>(TListViewCell cell) where TListViewCell : IListViewCell;

    public delegate void ListViewCellPointerEvent<TListViewCell>(PointerEventData pointerEventData, TListViewCell cell) where TListViewCell : IListViewCell;

    public delegate void ListViewEvent<TData>(TData data);

    public delegate void ListViewPointerEvent<TData>(PointerEventData pointerEventData, TData data);
}
