/*
 * A table box shows data items in a list view through a selectable style. Each refresh filters the
 * data by the current search string, groups and optionally sorts the matches with a view-data
 * grouper, and pushes the result to the list view while switching the empty and content objects.
 * Init must run before use: it hooks cell setup and selection, then loads the named styles and
 * selects the first, which itself triggers a refresh. Selections are flattened from grouped view
 * data back to plain items before OnSelectItems fires. Cells can be dragged when allowed, with
 * subclasses supplying the drag elements, and a separate comparer base class adds equality
 * short-circuiting and optional reversal to style sorting.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CommonUI;
using Newtonsoft.Json.Linq;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    public abstract class TableBox<TData, TViewDataGroupContext, TListView, TViewDataGrouper> : MonoBehaviour, ITableBox<TData>, IComparableTableBox, ISearchable
        where TViewDataGroupContext : IViewDataGroupContext, new()
        where TListView : Behaviour, IListView<IViewData<TData>>
        where TViewDataGrouper : IViewDataGrouper<TData, TViewDataGroupContext>
    {
        [SerializeField]
        protected TableBoxTitleContext titleContext = new TableBoxTitleContext();
        [SerializeField]
        protected TListView listView;
        [SerializeField]
        protected GameObject emptyGo;
        [SerializeField]
        protected GameObject contentGo;
        [SerializeField]
        protected Button selectAllBtn;

        private bool isInited;

        /// <summary>
        /// 当前是否完成初始化处理函数
        /// </summary>
        public bool IsInited => isInited;

        [SerializeReference]
        protected TViewDataGrouper viewDataGrouper;

        /// <summary>
        /// 视图数据分组器
        /// </summary>
        public TViewDataGrouper ViewDataGrouper
        {
            get => viewDataGrouper;
            set => viewDataGrouper = value;
        }


        /// <summary>
        /// 选中回调
        /// </summary>
        public event Action<IReadOnlyList<TData>> OnSelectItems;

        /// <summary>
        /// Items that passed the last search filter; its count feeds the numbered title formats.
        /// </summary>
        protected List<TData> matchDatas = new List<TData>();
        /// <summary>
        /// Full data set last given to UpdateData, before filtering.
        /// </summary>
        protected IReadOnlyList<TData> datas;

        [SerializeField]
        protected TMP_Text titleTxt;
        /// <summary>
        /// 当前标题
        /// </summary>
        protected string title;
        /// <summary>
        /// 标题上下文
        /// </summary>
        public TableBoxTitleContext TitleContext
        {
            get => titleContext;
            set => titleContext = value;
        }

        [SerializeField]
        protected bool useBigStyleButton;

        [SerializeField]
        protected RectTransform styleButtonRoot;

        [SerializeField]
        protected RectTransform styleContentRoot;

        protected ITableBoxStyle tableBoxStyle;

        /// <summary>
        /// 样式操作按钮节点
        /// </summary>
        public RectTransform StyleButtonRoot => styleButtonRoot;

        /// <summary>
        /// 样式内容节点
        /// </summary>
        public RectTransform StyleContentRoot => styleContentRoot;

        /// <summary>
        /// 是否使用大样式按钮
        /// </summary>
        public bool UseBigStyleButton => useBigStyleButton;

        /// <summary>
        /// TableBox支持的样式
        /// </summary>
        public IReadOnlyList<ITableBoxStyle> TableBoxStyles => tableBoxStyles;

        protected List<ITableBoxStyle> tableBoxStyles = new List<ITableBoxStyle>();

        [SerializeField]
        [EventRef]
        protected string beginDragAudio;

        [SerializeField]
        [EventRef]
        protected string dragAudio;

        [SerializeField]
        [EventRef]
        protected string endDragAudio;

        [SerializeField]
        protected bool allowDrag;

        /// <summary>
        /// 允许拖拽
        /// </summary>
        public bool AllowDrag
        {
            get => allowDrag;
            set => allowDrag = value;
        }

        /// <summary>
        /// Grouped view entries built by the grouper; BeginDrag indexes it with the list view's
        /// selected indices.
        /// </summary>
        protected ViewDataList<TData, TViewDataGroupContext> viewDataList = new ViewDataList<TData, TViewDataGroupContext>();


        /// <summary>
        /// TableBox的列表组件
        /// </summary>
        public TListView ListView => listView;
        IListView<IViewData<TData>> ITableBox<TData>.ListView => listView;

        /// <summary>
        /// View data last pushed to the list view. TryGetListViewCell searches it, so it is null
        /// until the first refresh.
        /// </summary>
        private IReadOnlyList<IViewData<TData>> refreshDatas;


        protected virtual void Awake()
        {
            if (selectAllBtn)
            {
                selectAllBtn.onClick.AddListener(OnSelectAll);
            }
        }

        protected virtual void OnSelectAll()
        {
            listView.SelectAllIndex();
        }

        /// <summary>
        /// Order matters: cells and the selection hook are set up before InitStyle, because
        /// selecting the first style refreshes the table.
        /// </summary>
        public virtual void Init(IReadOnlyList<string> styleNames)
        {
            isInited = true;
            InitCells();
            InitStyle(styleNames);
        }

        private void InitCells()
        {
            listView.InitCells(InitCell);
            listView.OnSelectItems += InternalSelectItems;
        }

        /// <summary>
        /// Attaches a drag handler only if allowDrag is true at the moment the cell is set up;
        /// changing AllowDrag later does not affect cells already set up.
        /// </summary>
        protected virtual void InitCell(IListViewCell cell)
        {
            if (allowDrag && cell is Component cellComponent)
            {
                var dragComponent = cellComponent.gameObject.AddComponent<ListViewCellDragHandler>();
                dragComponent.OnBeginDrag = (eventData) => BeginDrag(eventData, cell);
                dragComponent.OnDrag = Drag;
                dragComponent.OnEndDrag = EndDrag;
            }
        }

        /// <summary>
        /// Reused for every selection, so the list handed to OnSelectItems is overwritten by the
        /// next one, and subscribers that keep it need a copy.
        /// </summary>
        private List<TData> selectDatas = new List<TData>();

        /// <summary>
        /// A group entry contributes all of its member items and a plain entry its single item.
        /// Example: a selection of one group holding A and B plus item C yields [A, B, C].
        /// </summary>
        private void InternalSelectItems(IReadOnlyList<IViewData<TData>> datas)
        {
            selectDatas.Clear();
            for (int i = 0; i < datas.Count; i++)
            {
                var data = datas[i];
                if (data.IsGroup)
                {
                    selectDatas.AddRange(data.Datas);
                    continue;
                }
                selectDatas.Add(data.Data);
            }
            OnSelectItems?.Invoke(selectDatas);
        }

        /// <summary>
        /// Releases the styles loaded before, then creates each named style on the middle UI layer.
        /// Blank names, missing prefabs and prefabs without an ITableBoxStyle component are logged
        /// and skipped. At least one style must load, because the first loaded one is selected
        /// afterwards.
        /// </summary>
        private void InitStyle(IReadOnlyList<string> styleNames)
        {
            foreach (var style in tableBoxStyles)
            {
                style.Release();
            }
            tableBoxStyles.Clear();
            for (int i = 0; i < styleNames.Count; i++)
            {
                var styleName = styleNames[i];
                if (string.IsNullOrWhiteSpace(styleName))
                {
                    Debug.LogError("charcter filter 空配置");
                    continue;
                }
                var styleGo = ObjectTable.GetUIDataInstance(styleName, UILayer.MiddleUI, null);
                if (styleGo == null)
                {
                    Debug.LogError($"没有找到指定的样式{styleName}");
                    continue;
                }
                var style = styleGo.GetComponent<ITableBoxStyle>();
                if (style == null)
                {
                    Debug.LogError($"指定的样式没有样式类{styleName}");
                    continue;
                }
                var rectTransform = styleGo.transform as RectTransform;
                // Stretches the style to fill styleContentRoot: full anchors, zero offsets and
                // unit scale.
                rectTransform.SetParent(styleContentRoot, false);
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.anchoredPosition = Vector2.zero;
                rectTransform.sizeDelta = Vector2.zero;
                rectTransform.localScale = Vector3.one;
                tableBoxStyles.Add(style);
                style.Init(this);
                // Each style starts hidden; only the selected one is made visible, in SelectStyle.
                style.SetVisible(false);
            }

            SelectStyle(tableBoxStyles[0]);
        }

        /// <summary>
        /// Selecting the current style does nothing. Otherwise the old style releases the list view
        /// and hides. The new one then configures the list view and supplies the cell prefab and
        /// size, and the view is reset and laid out again before the table is refreshed with the
        /// new style's comparer.
        /// </summary>
        public void SelectStyle(ITableBoxStyle newStyle)
        {
            if (tableBoxStyle == newStyle)
            {
                return;
            }
            if (tableBoxStyle.IsNotNull())
            {
                tableBoxStyle.ShutdownListView(listView);
                tableBoxStyle.SetVisible(false);
            }

            tableBoxStyle = newStyle;

            tableBoxStyle.SetupListView(listView);
            // Styles marked as having empty content hide the whole content root.
            styleContentRoot.gameObject.SetActive(!tableBoxStyle.IsEmptyContent);
            listView.SetCellPrefab(tableBoxStyle.GetCellComponentPrfab());
            listView.CellComponentSize = tableBoxStyle.CellSize;
            listView.ResetView();
            listView.Relayout();
            tableBoxStyle.SetVisible(true);

            OnSetStyle();

            RefreshTable();
        }

        protected virtual void OnSetStyle()
        {

        }

        /// <summary>
        /// The title is stored even without a text component, so the parameterless overload can
        /// apply it later. Example with the default formats, title Bag, 3 matches and capacity 10:
        /// TitleAndNumber gives Bag3 and TitleAndCapacity gives Bag(3/10).
        /// </summary>
        public void UpdateTitle(string title)
        {
            this.title = title;
            if (titleTxt == null)
            {
                return;
            }
            if (titleContext == null)
            {
                titleTxt.text = null;
                return;
            }
            string newTitle = null;
            switch (titleContext.TitleDisplay)
            {
                case TableBoxTitleDisplay.OnlyTitle:
                    newTitle = title;
                    break;
                case TableBoxTitleDisplay.TitleAndNumber:
                    // Counts items after search filtering, as of the last RefreshTable.
                    int number = matchDatas.Count;
                    newTitle = string.Format(string.IsNullOrEmpty(titleContext.TitleFormart) ? "{0}{1}" : titleContext.TitleFormart, title, number);
                    break;
                case TableBoxTitleDisplay.TitleAndCapacity:
                    int number2 = matchDatas.Count;
                    // A missing capacity callback counts as 0.
                    int capacity = titleContext.GetCapacity?.Invoke() ?? 0;
                    newTitle = string.Format(string.IsNullOrEmpty(titleContext.TitleFormart) ? "{0}({1}/{2})" : titleContext.TitleFormart, title, number2, capacity);
                    break;
                // Any other display mode leaves newTitle null, which clears the text.
                default:
                    break;
            }
            titleTxt.text = newTitle;
        }

        /// <summary>
        /// Shows the stored title again, for example after the match count changed.
        /// </summary>
        public void UpdateTitle()
        {
            UpdateTitle(title);
        }

        public void UpdateData(IReadOnlyList<TData> datas, bool refreshTable = true)
        {
            this.datas = datas;
            if (refreshTable)
            {
                RefreshTable();
            }
        }

        /// <summary>
        /// Rebuilds the view from datas: filter, group and sort, then display.
        /// </summary>
        public void RefreshTable()
        {
            var listView = ((ITableBox<TData>)this).ListView;
            if (listView == null)
            {
                return;
            }

            matchDatas.Clear();
            SearchMatch(datas, matchDatas);

            if(viewDataGrouper == null)
            {
                // Created lazily the first time no grouper has been assigned, and kept from then
                // on.
                viewDataGrouper = GetDefaultViewDataGrouper();
            }

            IComparer<TData> comparer = null;
            // Sorting applies only when the active style provides a comparer; otherwise the
            // grouper receives a null comparer.
            if (tableBoxStyle is ITableBoxStyleWithComparer<TData> boxStyleWithComparer)
            {
                comparer = boxStyleWithComparer.Comparer;
            }

            // The scope returned by GroupData is disposed when the method returns, after its
            // applied changes have been pushed to the list view.
            using var refreshScope = viewDataGrouper.GroupData(matchDatas, viewDataList, listView, comparer);
            refreshDatas = refreshScope.ApplyChanged();
            listView.UpdateContents(refreshDatas);
            // Emptiness is judged by the grouped entries, so a search that matches nothing shows
            // emptyGo.
            bool isHaveContent = refreshDatas.Count > 0;
            if (emptyGo)
            {
                emptyGo.SetActive(!isHaveContent);
            }
            if (contentGo)
            {
                contentGo.SetActive(isHaveContent);
            }
        }

        public bool ShowAllBtn
        {
            // Reports the button's own active flag, so it can read true while a parent is
            // inactive.
            get => selectAllBtn && selectAllBtn.gameObject.activeSelf;
            set { if (selectAllBtn) { selectAllBtn.gameObject.SetActive(value); } }
        }

        /// <summary>
        /// Linear search of the last displayed entries. Group entries are skipped, so items shown
        /// only inside a group are not found, and the first entry whose item Equals data is used.
        /// </summary>
        public bool TryGetListViewCell<TListViewCell>(TData data, out TListViewCell listViewCell) where TListViewCell : UnityEngine.Component
        {
            if (refreshDatas != null)
            {
                for (int i = 0; i < refreshDatas.Count; i++)
                {
                    var vData = refreshDatas[i];
                    if (vData.IsGroup)
                    {
                        continue;
                    }
                    if (vData.Data.Equals(data))
                    {
                        return listView.TryGetListViewCell<TListViewCell>(vData, out listViewCell);
                    }
                }
            }
            listViewCell = default;
            return false;
        }

        public Func<object, string, bool> OnSearchMatch { get; set; }

        /// <summary>
        /// 搜索匹配
        /// </summary>
        public void SearchMatch(IReadOnlyList<TData> items, ICollection<TData> matchItems)
        {
            // A null or empty search string matches every item.
            if (string.IsNullOrEmpty(searchString))
            {
                matchItems.AddRange(items);
                return;
            }
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // A custom OnSearchMatch takes precedence. Without it, only items that implement
                // ISearchFilterable can match and all others are left out.
                if (OnSearchMatch != null)
                {
                    if (OnSearchMatch(item, searchString))
                    {
                        matchItems.Add(item);
                    }
                    continue;
                }
                if (item is ISearchFilterable searchFilterable)
                {
                    if (searchFilterable.IsMatch(searchString))
                    {
                        matchItems.Add(item);
                    }
                }
            }
        }

        private string searchString;

        /// <summary>
        /// An unchanged string returns early without refreshing. With notifyUpdate false the new
        /// string only takes effect at the next RefreshTable.
        /// </summary>
        public void SetSearchString(string searchString, bool notifyUpdate)
        {
            if (this.searchString == searchString)
            {
                return;
            }
            this.searchString = searchString;
            if (notifyUpdate)
            {
                RefreshTable();
            }
        }

        /// <summary>
        /// 是否正在拖拽
        /// </summary>
        public bool IsDraging { get; set; }

        private bool isDraging;

        /// <summary>
        /// Drag elements for the current drag, rebuilt at each BeginDrag.
        /// </summary>
        private List<IPutableComponent> dragCells = new List<IPutableComponent>();
        /// <summary>
        /// 创建拖拽的Cell
        /// </summary>
        protected virtual void CreateDragElement(IViewData<TData> data, List<IPutableComponent> putableComponents)
        {

        }

        /// <summary>
        /// 获取拖拽Root父节点
        /// </summary>
        protected virtual GameObject GetDragElementRoot() => null;

        /// <summary>
        /// Only the left button starts a drag. A drag still in progress is ended first, then the
        /// pressed cell is selected and drag elements are requested for each selected index. If
        /// none result, as with the empty base CreateDragElement, no drag starts and false is
        /// returned.
        /// </summary>
        protected virtual bool BeginDrag(PointerEventData eventData, IListViewCell listViewCell)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return false;
            }
            if (isDraging)
            {
                StopDrag(eventData);
            }
            listView.SelectIndex(listViewCell.Index);
            dragCells.Clear();
            foreach (var selectIndex in listView.ListViewContext.SelectIndexs)
            {
                CreateDragElement(viewDataList[selectIndex], dragCells);
            }

            if (dragCells.Count <= 0)
            {
                return false;
            }
            isDraging = true;
            var dragElementRoot = GetDragElementRoot();
            CommonUIDragHander.Instance.OnDrageBegin(this, dragCells, eventData, dragElementRoot, false);
            eventData.Use();
            ProjectSchoolNs.AudioNs.AudioManager.Instance.PlayOneShot(beginDragAudio);
            return true;
        }
        protected virtual void Drag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // Drag moves without a started drag, such as after BeginDrag found no elements, are
            // ignored.
            if (!isDraging)
            {
                return;
            }

            CommonUIDragHander.Instance.OnDragging(this, dragCells, eventData);
            eventData.Use();
        }

        protected virtual void EndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // The end sound plays only when a drag was actually active.
            if (StopDrag(eventData))
            {
                ProjectSchoolNs.AudioNs.AudioManager.Instance.PlayOneShot(endDragAudio);
            }
        }
        /// <summary>
        /// Returns whether a drag was active, and clears the dragging flag after notifying the
        /// shared drag handler.
        /// </summary>
        protected virtual bool StopDrag(PointerEventData eventData)
        {
            if (!isDraging)
            {
                return false;
            }
            CommonUIDragHander.Instance.OnDrageEnd(this, dragCells, eventData, false);
            isDraging = false;
            eventData.Use();

            return true;
        }

        /// <summary>
        /// Supplies the grouper used when none has been assigned.
        /// </summary>
        protected abstract TViewDataGrouper GetDefaultViewDataGrouper();

        public void UpdateFilter(IDataComparerTBSCW dataComparerTbscw)
        {

        }
    }

    /// <summary>
    /// Adapts a sorting comparison that also receives the table box to IComparer, returning 0 for
    /// equal items and optionally reversing the order.
    /// </summary>
    public abstract class TableBoxDataComparer<TData> : ITableBoxDataComparer<TData>, IComparer<TData>
    {
        public bool Reverse;

        /// <summary>
        /// Set through SetTableBox and passed to every Compare call; null until then.
        /// </summary>
        private IComparableTableBox tableBox;
        protected abstract int Compare(IComparableTableBox tableBox, TData x, TData y);

        void ITableBoxDataComparer.SetTableBox(IComparableTableBox tableBox)
        {
            this.tableBox = tableBox;
        }

        int IComparer<TData>.Compare(TData x, TData y)
        {
            // Items equal under the default equality comparer never reach the abstract Compare.
            if (EqualityComparer<TData>.Default.Equals(x, y))
            {
                return 0;
            }
            int result = Compare(tableBox, x, y);
            // Reverse negates the result. Example: Compare returns 2, placing x after y; reversed,
            // it returns -2, placing x before y.
            if (!Reverse)
            {
                return result;
            }
            return -result;
        }
    }
}
