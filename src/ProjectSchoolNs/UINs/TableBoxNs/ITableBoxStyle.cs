/*
 * Table box style bound by Init: it offers content widgets, a cell size and a cell prefab, reports
 * empty content, sets up and shuts down a list view, and can be hidden or released.
 */
using System.Collections.Generic;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public interface ITableBoxStyle : ITableBoxTitleWidget
    {
        IReadOnlyList<ITableBoxStyleContentWidget> ContentWidgets { get; }

        Vector2 CellSize { get; }

        GameObject GetCellComponentPrfab();

        void Init(ITableBox tableBox);

        void SetVisible(bool isVisible);
        
        bool IsEmptyContent { get; }

        void Release();

        void SetupListView(IListView listView);

        void ShutdownListView(IListView listView);
    }
}
