/*
 * Declares a grid view type for the horizontal selector and the per-item data: selection flags, an
 * arbitrary payload, and callbacks for rendering a cell and for selection.
 */
using System;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class HorizontalSelectView : GridView
    {
    }
    public class HorizontalSelectItemData
    {
        public bool IsEmpty;
        public bool IsSelect;
        public object Data;
        public Action<HorizontalSelectItemData,HorizontalSelectItem> RefreshUI;
        public Action<HorizontalSelectItemData> OnSelectItem;
        public Action<bool> OnSelectStateChanged;
    }
}
