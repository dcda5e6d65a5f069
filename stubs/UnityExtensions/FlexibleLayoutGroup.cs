// Stand-in for the UnityExtensions add-on: UnityExtensions.FlexibleLayoutGroup (children at their preferred widths, left to right, wrapping into rows of one cell height).
using UnityEngine;
using UnityEngine.UI;

namespace UnityExtensions
{
    public class FlexibleLayoutGroup : LayoutGroup
    {
        [SerializeField] float cellHeight = 30f;
        [SerializeField] Vector2 spacing;

        public float CellHeight => cellHeight;
        public Vector2 Spacing => spacing;

        // Rows that the active children fill at the group's current width.
        public int RowCount => Flow(null);

        // Walks the children in rows; place is called with each child's column x, row index and width.
        int Flow(System.Action<RectTransform, float, int, float> place)
        {
            float width = rectTransform.rect.size.x - padding.horizontal;
            float x = 0f;
            int row = 0, count = 0;
            foreach (var c in rectChildren)
            {
                float w = LayoutUtility.GetPreferredSize(c, 0);
                if (count > 0 && x + w > width)
                {
                    row++;
                    x = 0f;
                }
                place?.Invoke(c, x, row, w);
                x += w + spacing.x;
                count++;
            }
            return count == 0 ? 0 : row + 1;
        }

        public override void CalculateLayoutInputHorizontal()
        {
            float w = padding.horizontal;
            foreach (var c in rectChildren) w = Mathf.Max(w, padding.horizontal + LayoutUtility.GetPreferredSize(c, 0));
            SetLayoutInputForAxis(w, w, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int rows = RowCount;
            float h = padding.vertical + (rows > 0 ? rows * cellHeight + (rows - 1) * spacing.y : 0f);
            SetLayoutInputForAxis(h, h, -1, 1);
        }

        public override void SetLayoutHorizontal() => Flow((c, x, row, w) => SetChildAlongAxis(c, 0, padding.left + x, w));

        public override void SetLayoutVertical() => Flow((c, x, row, w) => SetChildAlongAxis(c, 1, padding.top + row * (cellHeight + spacing.y), cellHeight));
    }
}
