/*
 * The contract for a cell that a list view manages. A cell carries its index, visibility, bound
 * data and shared context, and the view positions, refreshes and selects it through these calls.
 */
using Zennerix.CommonUI;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    // 被ListView管理的抽象接口
    public interface IListViewCell : IPutableComponent
    {
        int Index { get; set; }
        bool IsVisible { get; }
        object Data { get; }
        ListViewContext Context { get; }

        void Initialize();
        void SetContext(ListViewContext listViewContext);
        void SetVisible(bool isVisible);
        void UpdateContent(object itemData);
        void UpdatePosition(float position);
        void SelectCell();
    }
}
