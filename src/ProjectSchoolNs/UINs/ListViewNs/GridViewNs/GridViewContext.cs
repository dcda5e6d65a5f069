/*
 * Standard grid context whose delegate properties GridViewBase fills in. UpdatePosition uses them
 * to place each cell within its row, centered on the row's middle. Example: 3 per row, cell size
 * 100 and spacing 10 give offsets of -110, 0 and 110. Horizontal scrolling puts the offset on y
 * and negates both coordinates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using FancyScrollView;

namespace  ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    /// <summary>
    /// GridView 中标准的 Context 类.
    /// </summary>
    public class GridViewContext : ListViewContext, IGridViewContext
    {
        public override void UpdatePosition<TListViewCell>(TListViewCell listViewCell, float normalizedPosition, float localPosition)
        {
            float cellSize = GetCellSize();
            float startAxisSpacing = GetStartAxisSpacing();
            int groupCount = GetGroupCount();
            // The cell's index modulo the group count gives its slot in the row.
            int groupIndex = listViewCell.Index % groupCount;
            float axialOffset = (cellSize + startAxisSpacing) * (groupIndex - (groupCount - 1) * 0.5f);
            listViewCell.transform.localPosition = ScrollDirection == ScrollDirection.Horizontal
                ? new Vector2(-localPosition, -axialOffset)
                : new Vector2(axialOffset, localPosition);
        }
        /// <summary>
        /// 格子模板
        /// </summary>
        public GameObject CellTemplate { get; set; }
        public Func<int> GetGroupCount { get; set; }
        public Func<float> GetStartAxisSpacing { get; set; }
        public Func<float> GetCellSize { get; set; }
        public Func<bool> GetAutomaticallyAdaptsToSize { get; set; }
        public Func<float> GetAutomaticallyAdaptsSize { get; set; }
    }
}
