/*
 * Turns groups of items into one flat list of rows for a list view: a group may add a header row,
 * and, when open or data-only, one row per item. Callers rebuild through a RefreshScope: creating
 * it detaches the old groups, AddGroup adds new ones from a shared pool, ApplyChanged flattens
 * them into Datas, and Dispose returns the detached groups to the pool. Open state and display
 * mode live in named contexts cached across rebuilds. Changing either on a group rebuilds the
 * rows, clears the view's selection and refreshes the view.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// 数据组接口. 如果IViewData游戏经常会变动.保存了ViewDataList的引用，
    /// 方便VisualRole能够得到IViewData并对表现进行修改
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public interface IViewDataGroup<out TData> : IViewData<TData>
    {
        /// <summary>
        /// 整组数据是否展开
        /// </summary>
        bool IsOpen { get; set; }

        /// <summary>
        /// 组展示模式
        /// </summary>
        GroupDisplayMode DisplayMode { get; set; }
        bool IViewData.IsGroup => true;

    }

    public class ViewDataList<TData, TViewDataGroupContext>
        where TViewDataGroupContext : IViewDataGroupContext, new()
    {
        /// <summary>
        /// Item rows handed out in the last rebuild; they go back to the pool at the start of the
        /// next one.
        /// </summary>
        private List<ViewData> viewDatas = new List<ViewData>();
        private List<ViewDataGroup> viewDataGroups = new List<ViewDataGroup>();

        /// <summary>
        /// The flat row list the view displays: group headers and item rows in display order, with
        /// each row's Index equal to its position.
        /// </summary>
        private List<IViewData<TData>> datas = new List<IViewData<TData>>();
        public IReadOnlyList<IViewData<TData>> Datas => datas;
        public IViewData<TData> this[int index] => datas[index];
        /// <summary>
        /// Contexts keyed by name survive rebuilds, so open state and display mode persist while
        /// group objects are recycled.
        /// </summary>
        private Dictionary<string, TViewDataGroupContext> viewDataGroupContexts =
            new Dictionary<string, TViewDataGroupContext>();
        private const string defaultContextName = "__Default__";

        public void RefreshDatas()
        {
            datas.Clear();
            foreach (var viewData in viewDatas)
            {
                // Each item row from the previous rebuild is recycled, which clears its data and
                // view, before new rows are taken.
                dataPool.Recycle(viewData);
            }

            viewDatas.Clear();

            var index = 0;
            foreach (var viewDataGroup in viewDataGroups)
            {
                // AllInvisible groups add no rows at all, not even their items.
                if (viewDataGroup.DisplayMode == GroupDisplayMode.AllInvisible)
                {
                    continue;
                }

                // Every visible group but a DataVisible one puts its own header row into the list
                // and takes an index for it, so list positions match Index values.
                viewDataGroup.Index = index;
                if (viewDataGroup.DisplayMode != GroupDisplayMode.DataVisible)
                {
                    datas.Add(viewDataGroup);
                    index++;
                }
                viewDataGroup.ViewDataIndex.Clear();
                // Example: an open group in another visible mode with two items, followed by a
                // DataVisible group with three items, gives the first group Index 0 and its items
                // 1 and 2, then the second group Index 3 and its items 3 to 5. A closed group in
                // another visible mode adds only its header.
                if (viewDataGroup.Context.IsOpen || viewDataGroup.DisplayMode == GroupDisplayMode.DataVisible)
                {
                    foreach (var data in viewDataGroup.Datas)
                    {
                        // Each item row records the group's view so that selecting it reaches the
                        // right list. Its index also goes into the group's ViewDataIndex for
                        // group-wide selection.
                        var viewData = dataPool.TakeOne();
                        viewData.ListView = viewDataGroup.ListView;
                        viewData.Index = index++;
                        viewData.Data = data;
                        viewDataGroup.ViewDataIndex.Add(viewData.Index);

                        viewDatas.Add(viewData);
                        datas.Add(viewData);
                    }
                }
            }
        }

        /// <summary>
        /// These static pools are shared by every ViewDataList with the same type arguments.
        /// </summary>
        static ObjectPool<ViewData> dataPool = new ObjectPool<ViewData>(() => { return new ViewData(); });
        static ObjectPool<ViewDataGroup> dataGroupPool = new ObjectPool<ViewDataGroup>(() => { return new ViewDataGroup(); });
        public RefreshScope NewRefreshScope(IListView listView)
        {
            return new RefreshScope(this, listView);
        }

        public void Clear()
        {

        }

        /// <summary>
        /// 用于为每组数据，每组searchContext进行缓存，保存组展开显示状态等数据，
        /// 可以自定义uniqueName唯一表示
        /// </summary>
        public TViewDataGroupContext TakeViewDataGroupContext(string uniqureName, bool defaultIsOpen = true)
        {
            // Null and empty names share one default context.
            if (string.IsNullOrEmpty(uniqureName))
            {
                uniqureName = defaultContextName;
            }
            // defaultIsOpen applies only when the context is created. For example, asking for an
            // existing closed context with defaultIsOpen true still returns it closed.
            if (!viewDataGroupContexts.TryGetValue(uniqureName, out var viewDataGroupContext))
            {
                viewDataGroupContext = new TViewDataGroupContext();
                viewDataGroupContext.IsOpen = defaultIsOpen;
                viewDataGroupContexts[uniqureName] = viewDataGroupContext;
            }

            return viewDataGroupContext;
        }

        public struct RefreshScope : System.IDisposable
        {
            private IListView listView;
            private List<ViewDataGroup> recycleDataGroups;
            private ViewDataList<TData, TViewDataGroupContext> dataList;
            public RefreshScope(ViewDataList<TData, TViewDataGroupContext> dataList, IListView listView)
            {
                this.listView = listView;
                this.dataList = dataList;
                // The old groups move into a pooled list and the live lists are emptied, so Datas
                // stays empty until ApplyChanged runs.
                this.recycleDataGroups = CollectionPool.GetCollection<List<ViewDataGroup>>();
                recycleDataGroups.AddRange(dataList.viewDataGroups);
                dataList.viewDataGroups.Clear();
                dataList.datas.Clear();
            }



            /// <summary>
            /// 这里默认为ViewGroup是所有ViewDataGroup中作为顶部被显示的数据，
            /// </summary>
            public IViewDataGroup<TData, TViewDataGroupContext> AddGroup(IEnumerable<TData> datas, TViewDataGroupContext context, IComparer<TData> comparer = null)
            {
                var group = dataGroupPool.TakeOne();
                group.ListView = listView;
                group.ViewDataList = dataList;
                // The group's item list is cleared first, then filled from datas, and sorted only
                // when a comparer is given.
                group.Datas.Clear();
                group.Datas.AddRange(datas);
                if (comparer != null)
                {
                    group.Datas.Sort(comparer);
                }
                // The context is not copied, so groups built with the same context share its open
                // state and display mode.
                group.Context = context;
                dataList.viewDataGroups.Add(group);
                return group;
            }

            public IReadOnlyList<IViewData<TData>> ApplyChanged()
            {
                dataList.RefreshDatas();
                return dataList.Datas;
            }

            public void Dispose()
            {
                // Returns the groups detached when the scope was created, clearing their lists and
                // references.
                foreach (var item in recycleDataGroups)
                {
                    dataGroupPool.Recycle(item);
                }
                CollectionPool.Recycle(recycleDataGroups);
                recycleDataGroups = null;
            }
        }





        private class ViewData : IViewData<TData>, IPoolObject
        {
            public TData Data;

            public IListView ListView;

            public int Index { get; set; }

            TData IViewData<TData>.Data => Data;
            IReadOnlyList<TData> IViewData<TData>.Datas => null;

            IViewDataGroup<TData> IViewData<TData>.Group => null;

            public IReadOnlyList<int> GroupIndex => null;

            public void SetIsOpenWithoutNotify(bool isOpen)
            {

            }

            void IViewData.Select()
            {
                // Index is the row's position in the flat list, so the view selects this exact
                // row.
                this.ListView?.SelectIndex(Index);
            }

            void IViewData.CancelSelect()
            {
                this.ListView?.ListViewContext.CancelSelectIndex(Index);
            }

            void IPoolObject.OnTake()
            {

            }

            void IPoolObject.OnRecycle()
            {
                Data = default;
                ListView = default;
            }
        }


        private class ViewDataGroup : IViewDataGroup<TData, TViewDataGroupContext>, IPoolObject
        {
            public ViewDataList<TData, TViewDataGroupContext> ViewDataList;

            public TViewDataGroupContext Context;

            public IListView ListView;

            public int Index { get; set; }
            TData IViewData<TData>.Data => default;
            IReadOnlyList<TData> IViewData<TData>.Datas => Datas;

            IViewDataGroup<TData> IViewData<TData>.Group => null;

            TViewDataGroupContext IViewDataGroup<TData, TViewDataGroupContext>.Context => Context;

            public IReadOnlyList<int> GroupIndex => ViewDataIndex;

            public bool IsOpen
            {
                get => Context.IsOpen;
                set
                {
                    // Setting the same value does nothing; a real change rebuilds the rows and
                    // refreshes the view.
                    if (Context.IsOpen == value)
                    {
                        return;
                    }

                    Context.IsOpen = value;
                    RefreshListView();
                }
            }

            public GroupDisplayMode DisplayMode
            {
                get => Context.DisplayMode;
                set
                {
                    if (Context.DisplayMode == value)
                    {
                        return;
                    }

                    Context.DisplayMode = value;
                    RefreshListView();
                }
            }


            public void SetIsOpenWithoutNotify(bool isOpen)
            {
                // Writes the context directly without rebuilding rows or clearing the selection,
                // so the rows change only at the next rebuild.
                Context.IsOpen = isOpen;
            }

            public List<int> ViewDataIndex = new List<int>();
            public List<TData> Datas = new List<TData>();

            void IViewData.Select()
            {
                // An open group selects all of its item rows; a closed one selects its own header
                // row.
                if (IsOpen)
                {
                    this.ListView?.SelectMutipleIndex(ViewDataIndex);
                    return;
                }
                this.ListView?.SelectIndex(Index);

            }
            void IViewData.CancelSelect()
            {
                if (IsOpen)
                {
                    this.ListView?.CancelSelectMutipleIndex(ViewDataIndex);
                    return;
                }
                this.ListView?.CancelSelectIndex(Index);
            }

            private void RefreshListView()
            {
                // The order matters: rows are rebuilt first, then the old selection is cleared
                // because row indices may have shifted, then the view redraws.
                this.ViewDataList?.RefreshDatas();
                this.ListView?.CancelAllSelectIndex();
                this.ListView?.Refresh();
            }

            void IPoolObject.OnTake()
            {

            }

            void IPoolObject.OnRecycle()
            {
                ViewDataList = null;
                ListView = null;
                ViewDataIndex.Clear();
                Datas.Clear();
            }
        }
    }
}
