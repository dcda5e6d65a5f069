/*
 * Untyped list view addressed by index. Cells can be fetched one at a time or gathered into a
 * collection the caller supplies. Selection can be set or cleared for one index, a list of indices
 * or all of them, and a pointer event can select a cell. JumpTo takes a select flag, while
 * ScrollTo takes a duration and an EasingCore ease. Refresh, ResetView and Relayout redraw the
 * view, InitCells takes a cell callback, and the cell container, cell size and cell prefab are
 * exposed.
 */
using System.Collections.Generic;
using EasingCore;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IListView
    {
        ListViewContext ListViewContext { get; }
        int DataCount { get; }

        event System.Action OnUpdateContents;

        IListViewCell GetCell(int index);
        void GetAllCells(ICollection<IListViewCell> listViewCells); 

        void SelectCell(PointerEventData pointerEventData, IListViewCell listViewCell);
        void SelectIndex(int index);
        void CancelSelectIndex(int index);
        void SelectAllIndex();
        void SelectMutipleIndex(IReadOnlyList<int> indexs);
        void CancelSelectMutipleIndex(IReadOnlyList<int> indexs);
        void CancelAllSelectIndex();

        void JumpTo(int index, bool select);
        void ScrollTo(int index, float duration, Ease easing);

        void Refresh();
        void ResetView();
        void Relayout();
        
        void InitCells(ListViewCellEvent<IListViewCell> initCell);

        Transform CellContainer { get; }

        Vector2 CellComponentSize { get; set; }
        void SetCellPrefab(GameObject cellPrefab);
    }
}
