/*
 * Acts as one grid row or column that the scroll view treats as a single cell holding an array of
 * items, and keeps its own pool of child cells cloned from the context's CellTemplate under this
 * transform. Initialize fills the pool to the context's group count. UpdateContent grows the pool
 * when needed, gives each child a global index and shows only as many children as there are items.
 * UpdatePosition passes the scroll position to visible children and can resize them across the
 * scroll axis. Every method does nothing when Context is not a TContext.
 */
using FancyScrollView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    /// <summary>
    /// GridCellGroup Pool element
    /// </summary>
    /// <typeparam name="TContext"></typeparam>
    public class GridCellGroup<TItemData, TContext> : FancyCell<TItemData[], ListViewContext>
        where TContext : ListViewContext, IGridViewContext, new()
    {
        /// <summary>
        /// cellgroupPool
        /// </summary>
        public virtual IList<IListViewCell> pool { get; } = new List<IListViewCell>();


        /// <summary>
        /// The LINQ query is lazy, so each clone is created only as the foreach reaches it and is
        /// then set up, initialized and registered with the context before being pooled; a negative
        /// count makes Enumerable.Range throw.
        /// </summary>
        protected virtual void ExpansionPool(int count)
        {
            var context = this.Context as TContext;
            if (context == null)
            {
                return;
            }
            // Lets the context be told of a count change once per batch, and not at all when count
            // is zero.
            var create = false;
            //实例化cellgroup
            var newObjects = Enumerable.Range(0, count)
                        .Select((_) => Object.Instantiate(context.CellTemplate, transform))
                        .Select(x => x.GetComponent<IListViewCell>());
            //设置上下文
            foreach (var listViewCell in newObjects)
            {
                listViewCell.SetContext(context);
                listViewCell.Initialize();
                context.InitCell(listViewCell);
                pool.Add(listViewCell);
                create = true;
            }
            if (create)
            {
                // Raised after the whole batch, so listeners see the final pool size.
                context.NotifyCellCountChanged();
            }
        }

        /// <summary>
        /// Runs the callback on every pooled child, hidden ones included; the callback must not be
        /// null.
        /// </summary>
        public void InitCells(ListViewCellEvent<IListViewCell> initCell)
        {
            foreach (var cell in pool)
            {
                initCell(cell);
            }
        }


        /// <summary>
        /// 初始化
        /// </summary>
        public override void Initialize()
        {
            // Creates the first set of children, sized by the context's group count at that
            // moment.
            var context = this.Context as TContext;
            if (context == null)
            {
                return;
            }
            //实例化预制体
            ExpansionPool(context.GetGroupCount());
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="contents"></param>
        public override void UpdateContent(TItemData[] contents)
        {
            // Maps each incoming item to the child at the same position.
            var context = this.Context as TContext;
            if (context == null)
            {
                return;
            }
            var count = context.GetGroupCount();
            // Child indices continue across groups: with 4 cells per group, group Index 3 gets
            // offset 12 and its children get indices 12 to 15.
            var offset = Index * count;

            // The pool only grows here, so a larger group count after a relayout adds children
            // without rebuilding the old ones.
            if (pool.Count < count)
            {
                ExpansionPool(count - pool.Count);
            }

            //设置参数
            for (var i = 0; i < pool.Count; i++)
            {
                var cell = pool[i];
                cell.Index = i + offset;
                // A short last group hides the extra children: with 4 children and 2 items,
                // children 0 and 1 show and 2 and 3 hide.
                cell.SetVisible(i < contents.Length);

                if (cell.IsVisible)
                {
                    // Only visible children read contents[i], which keeps i inside the array.
                    cell.UpdateContent(contents[i]);
                }
            }
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="position"></param>
        public override void UpdatePosition(float position)
        {
            // Forwards the position and, when enabled, sets each visible child's cross-axis size.
            var context = this.Context as TContext;
            if (context == null)
            {
                return;
            }
            //刷新数据
            for (var i = 0; i < pool.Count; i++)
            {
                var cell = pool[i];
                if (cell.IsVisible)
                {
                    cell.UpdatePosition(position);
                    if (context.AutomaticallyAdaptsToSize)
                    {
                        var adaptsSize = context.AutomaticallyAdaptsSize;
                        // A size of zero or less turns resizing off even when the flag is set.
                        if (adaptsSize > 0)
                        {
                            // Resizing needs the cell to be a MonoBehaviour whose transform is a
                            // RectTransform; other cells keep their size.
                            if (cell is MonoBehaviour monoBehaviour
                                && monoBehaviour.transform is RectTransform rectTransform)
                            {
                                switch (context.ScrollDirection)
                                {
                                    // A vertical scroll fixes the width and keeps the height; a
                                    // horizontal scroll does the reverse.
                                    case ScrollDirection.Vertical:
                                        rectTransform.sizeDelta = new Vector2(adaptsSize, rectTransform.sizeDelta.y);
                                        break;
                                    case ScrollDirection.Horizontal:
                                        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, adaptsSize);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
