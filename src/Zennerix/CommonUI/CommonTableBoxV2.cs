/*
 * Builds and manages a table of UI elements whose content comes from delegates. SetData supplies
 * the count, the builder and the destroyer; after that, RefreshTable clears the table and builds
 * either every element or one page of them. Each built element goes through AddTableElement, which
 * parents it, wires its click and drag callbacks and records it in tableElement. Clicks on
 * elements feed SelectElementList, which is reported through onSelectElementChanged. Drags hand
 * the selection to the CommonUIDragHander singleton, which resolves the drop. SetPutable turns the
 * table into a drop target whose GetPutable and AddElements that handler calls.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FMODUnity;
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// 主要用于各种表格界面,以及容纳物品等
    /// </summary>
    public class CommonTableBoxV2 : CommoUI, ICommonUIElementContainer, IPointerClickHandler
    {
        /// <summary>
        /// 当选中改变
        /// </summary>
        [NonSerialized] public Action<List<ICommonUIElement>> onSelectElementChanged;
        /// <summary>
        /// 当左键单击格子
        /// </summary>
        [NonSerialized] public Action<PointerEventData, ICommonUIElement> onLeftClickSlot;
        /// <summary>
        /// 当右键单击格子
        /// </summary>
        [NonSerialized] public Action<PointerEventData, ICommonUIElement> onRightClickSlot;
        
        /// <summary>
        /// 当左键双击格子
        /// </summary>
        [NonSerialized] public Action<PointerEventData, ICommonUIElement> onLeftDoubleClickSlot;
        /// <summary>
        /// 当右键双击格子
        /// </summary>
        [NonSerialized] public Action<PointerEventData, ICommonUIElement> onRightDoubleClickSlot;
        /// <summary>
        /// 当左键单击表格
        /// </summary>
        [NonSerialized] public Action<PointerEventData> onLeftClickTable;
        /// <summary>
        /// 当右键单击表格
        /// </summary>
        [NonSerialized] public Action<PointerEventData> onRightClickTable;
        /// <summary>
        /// 获取元素个数
        /// </summary>
        private Func<int> getTotalElementCount;
        /// <summary>
        /// 创建表格元素的委托
        /// </summary>
        private Func<int, ICommonUIElement> onBuildElement;
        /// <summary>
        /// 构造拖拽物体
        /// </summary>
        [NonSerialized]
        public Func<ICommonUIElement, ICommonUIElement> onBuildDragElement;
        /// <summary>
        /// 获取拖拽中临时服物的根元素
        /// </summary>
        [NonSerialized]
        public Func<GameObject> getDrageElementRoot;
        /// <summary>
        /// 销毁表格元素的委托
        /// </summary>
        private Action<ICommonUIElement> onDestoryElement;

        /// <summary>
        /// 添加物体到该表格
        /// </summary>
        private Action<IList<IPutableComponent>> onPutAddElements;
        /// <summary>
        /// 从这张表格中移除物体
        /// </summary>
        private Action<IList<IPutableComponent>> onPutRemoveElements;
        /// <summary>
        /// 当拖拽物体被开始拖拽
        /// </summary>
        [NonSerialized] public Action onElementBeginDrag;
        /// <summary>
        /// 当拖拽物体被拖拽结束
        /// </summary>
        [NonSerialized] public Action onElementEndDrag;
        /// <summary>
        /// 布局组
        /// </summary>
        public LayoutGroup group;
        /// <summary>
        /// 内容根节点
        /// </summary>
        public RectTransform contentRoot;

        /// <summary>
        /// 表格元素列表
        /// </summary>
        [NonSerialized]
        public List<ICommonUIElement> tableElement;

        /// <summary>
        /// 显示类型
        /// </summary>
        public TableLayoutType tableLayoutType = TableLayoutType.fullTable;

        public bool hideSelectAllBtn = false;
        /// <summary>
        /// 选择类型
        /// </summary>
        public TableSelectType tableSelectType;

        /// <summary>
        /// 是否可以拖拽
        /// </summary>
        public bool CanDrag = false;

        /// <summary>
        /// 当前选中的元素列表(子控件是不包含的)
        /// </summary>
        [NonSerialized] public List<ICommonUIElement> SelectElementList;

        /// <summary>
        /// 用于判断条件的列表
        /// </summary>
        [NonSerialized] public Func<ConditionnGroup> GetSelectableConditionGroup;
        /// <summary>
        /// 用于判断条件的列表
        /// </summary>
        [NonSerialized] public Func<ICommonUIElement, bool> GetSelectable;

        /// <summary>
        /// 是否可以被放入其他物体
        /// </summary>
        public bool isPutable = false;

        /// <summary>
        /// 最大数量
        /// </summary>
        [NonSerialized] public Func<int> getMaxCount;

        /// <summary>
        /// 是否处于拖拽模式
        /// </summary>
        [NonSerialized]public bool isDragging;

        /// <summary>
        /// Exposed as ShowBroadcastWhenCanNotPut. The drag handler shows the refusal message from
        /// GetPutable as a tip only when this is set on the target that refused.
        /// </summary>
        public bool showBroadcastWhenCanNotPut;

        /// <summary>
        /// 拖拽物体被开始拖拽
        /// </summary>
        [EventRef]
        public string BeginDragAudio;
        /// <summary>
        /// 当拖拽物体
        /// </summary>
        [EventRef]
        public string EndDragAudio_Sufcess;
        /// <summary>
        /// 当拖拽失败
        /// </summary>
        [EventRef]
        public string EndDragAudio_Faild;
        public bool ShowBroadcastWhenCanNotPut => showBroadcastWhenCanNotPut;

        /// <summary>
        /// 布局类型
        /// </summary>
        public enum TableLayoutType
        {
            /// <summary>
            /// fullTable builds every element. pageTable builds one page, sized by
            /// CalculateElementCount, and drives the page buttons and label.
            /// </summary>
            fullTable, pageTable
        }
        /// <summary>
        /// 选择类型
        /// </summary>
        public enum TableSelectType
        {
            /// <summary>
            /// CanNotSelect leaves elements without click routing from AddTableElement and skips
            /// CheckSelect in RefreshTable.
            /// </summary>
            CanNotSelect, SingleSelect, MutipleSelect
        }
        
        
        [NonSerialized]
        public Func<ConditionnGroup> GetPutableConditionGroup;
        public bool AddAsLast;
        /// <summary>
        /// Used only for vertical and horizontal layout groups; grids use their own cellSize.
        /// </summary>
        public Vector2 ElementSize;
        /// <summary>
        /// Zero-based; RefreshTable clamps it to the last page.
        /// </summary>
        public int CurrentPage;
        /// <summary>
        /// Recomputed by each page-table refresh.
        /// </summary>
        public int TotalPage;
        public Button LastPageBtn;
        public Button NextPageBtn;
        public Text PageNumber;

        public Button SelectAllBTN;
        [NonSerialized]
        public Func<ICommonUIElement, bool> SelectAllFilterItem;

        /// <summary>
        /// Shared by OnClickElement and SelectElement for the 0.2 s double-click window.
        /// </summary>
        private float lastSelectTime;

        /// <summary>
        /// Steps back one page. The previous-page button is interactable only while CurrentPage is
        /// above 0, and RefreshTable rebuilds the page shown.
        /// </summary>
        public void LastPage()
        {
            CurrentPage--;
            RefreshTable();
        }

        /// <summary>
        /// Steps forward one page. RefreshTable clamps CurrentPage to the last page, so an
        /// overshoot shows the final page.
        /// </summary>
        public void NextPage()
        {
            CurrentPage++;
            RefreshTable();
        }

        /// <summary>
        /// Returns how many elements fit in contentRoot for the page layout. The match is on the
        /// exact runtime type name, so any other LayoutGroup type, a subclass included, yields 0.
        /// </summary>
        public int CalculateElementCount()
        {
            switch (group.GetType().ToString())
            {
                case "UnityEngine.UI.VerticalLayoutGroup":
                    VerticalLayoutGroup layoutGroup = (VerticalLayoutGroup)group;
                    // Example: a height of 500 with ElementSize.y 90 and spacing 10 gives
                    // floor(500 / 100) = 5 rows.
                    return Mathf.FloorToInt(contentRoot.rect.height / (ElementSize.y + layoutGroup.spacing));
                case "UnityEngine.UI.HorizontalLayoutGroup":
                    HorizontalLayoutGroup horizontalLayoutGroup = (HorizontalLayoutGroup)group;
                    return Mathf.FloorToInt(contentRoot.rect.width / (ElementSize.x + horizontalLayoutGroup.spacing));
                case "UnityEngine.UI.GridLayoutGroup":
                    GridLayoutGroup gridLayoutGroup = (GridLayoutGroup)group;
                    // Columns times rows. A width of 420 and height of 320 with 100-wide cells and
                    // spacing 5 give floor(420 / 105) = 4 by floor(320 / 105) = 3, so 12 cells.
                    return Mathf.FloorToInt(contentRoot.rect.width / (gridLayoutGroup.cellSize.x + gridLayoutGroup.spacing.x)) *
                           Mathf.FloorToInt(contentRoot.rect.height / (gridLayoutGroup.cellSize.y + gridLayoutGroup.spacing.y));
            }
            return 0;
        }

        
        /// <summary>
        /// 为表格配置相关方法
        /// </summary>
        /// <param name="getTotalElementCount"></param>
        /// <param name="onBuildElement"></param>
        /// <param name="onDestoryElement"></param>
        public void SetData(Func<int> getTotalElementCount, Func<int, ICommonUIElement> onBuildElement, Action<ICommonUIElement> onDestoryElement)
        {
            // Must run before RefreshTable, which calls getTotalElementCount and onBuildElement
            // without checks. onDestoryElement may be null, in which case CleanTable destroys the
            // panels itself.
            this.getTotalElementCount = getTotalElementCount;
            this.onBuildElement = onBuildElement;
            this.onDestoryElement = onDestoryElement;
            
            // Listeners are removed first so that calling SetData again does not stack duplicate
            // page handlers. The null-conditional calls let tables without page buttons skip this.
            LastPageBtn?.onClick.RemoveAllListeners();
            LastPageBtn?.onClick.AddListener(LastPage);
            NextPageBtn?.onClick.RemoveAllListeners();
            NextPageBtn?.onClick.AddListener(NextPage);
            // Only SelectAll is removed here, so other listeners on the select-all button stay
            // attached.
            SelectAllBTN?.onClick.RemoveListener(SelectAll);
            SelectAllBTN?.onClick.AddListener(SelectAll);

            // A new configuration replaces the selection list without deselecting its elements.
            SelectElementList = new List<ICommonUIElement>();
        }

        /// <summary>
        /// 为表格配置相关方法
        /// </summary>
        /// <param name="GetPutableConditionGroup"></param>
        /// <param name="onPutAddElements"></param>
        /// <param name="onPutRemoveElements"></param>
        public void SetPutable(Func<ConditionnGroup> GetPutableConditionGroup, Action<IList<IPutableComponent>> onPutAddElements, Action<IList<IPutableComponent>> onPutRemoveElements)
        {
            // Marks the table as a drop target. Until this runs, GetPutable returns false, and
            // AddElements and RemoveElements invoke the delegates stored here.
            isPutable = true;
            this.onPutAddElements = onPutAddElements;
            this.onPutRemoveElements = onPutRemoveElements;
            
            this.GetPutableConditionGroup = GetPutableConditionGroup;
        }

        /// <summary>
        /// 刷新整个表格
        /// </summary>
        public virtual void RefreshTable(bool refreshOnDisable = false)
        {
            // An inactive table is skipped unless refreshOnDisable is true, so changes made while
            // it is hidden appear only after a later refresh.
            if (refreshOnDisable == false && (this.gameObject.activeInHierarchy == false))
                return;
            // Old elements are destroyed before the count is read, so tableElement holds only what
            // this call builds.
            CleanTable();
            int total = this.getTotalElementCount();
            int currentElementCount;
            switch (tableLayoutType)
            {
                case TableLayoutType.fullTable:
                    for (int i = 0; i < total; i++)
                    {
                        var element = onBuildElement(i);
                        // Only CommonUIElement instances get InitDrag; other ICommonUIElement
                        // implementations are added without it.
                        if (element is CommonUIElement slot)
                            slot.InitDrag();
                        AddTableElement(element);
                    }
                    break;
                case TableLayoutType.pageTable:
                    currentElementCount = CalculateElementCount();
                    // Example: 23 elements at 5 per page give TotalPage = ceil(4.6) = 5, and a
                    // CurrentPage of 7 is clamped to 4 below.
                    TotalPage = Mathf.CeilToInt((float) total / currentElementCount);
                    if (CurrentPage >= TotalPage)
                    {
                        // Max keeps CurrentPage at 0 when the total is 0 and TotalPage is
                        // therefore 0.
                        CurrentPage = Mathf.Max(TotalPage - 1, 0);
                    }
                    
                    // Builds indices from CurrentPage * perPage up to the smaller of the next page
                    // start and the total. On page 4 of the example, that is 20, 21 and 22.
                    for (int i = CurrentPage * currentElementCount; i < Mathf.Min(CurrentPage * currentElementCount + currentElementCount, total); i++)
                    {
                        var element = onBuildElement(i);
                        if (element is CommonUIElement slot)
                            slot.InitDrag();

                        AddTableElement(element);
                    }
                    
                    group.CalculateLayoutInputHorizontal();
                    group.CalculateLayoutInputVertical();
                    // Each button is enabled only when a page exists in its direction. The label
                    // shows the zero-based CurrentPage as one-based, for example (5/5).
                    LastPageBtn.interactable = CurrentPage > 0;
                    NextPageBtn.interactable = CurrentPage < TotalPage - 1;
                    PageNumber.text = "(" + (CurrentPage + 1) + "/" + TotalPage + ")";
                    break;
            }

            // Selections whose elements were not rebuilt are dropped. Because CheckSelect compares
            // by list membership, a selection survives only if onBuildElement returned the same
            // instance.
            if (tableSelectType == TableSelectType.SingleSelect ||tableSelectType == TableSelectType.MutipleSelect )
            {
                CheckSelect();
            }
        }

        /// <summary>
        /// 添加表格元素
        /// </summary>
        /// <param name="currentElement"></param>
        /// <param name="isSub"></param>
        public void AddTableElement(ICommonUIElement currentElement, bool isSub = false)
        {
            // Sub-elements are not reparented or rescaled. Only top-level elements are moved under
            // contentRoot, with worldPositionStays false, and reset to unit scale.
            if (!isSub)
            {
                if (contentRoot)
                {
                    currentElement.GetUIPanel().transform.SetParent(contentRoot, false);

                }

                // AddAsLast moves each element to the end of the sibling order, which is the order
                // a layout group arranges children in.
                if (AddAsLast)
                {
                    currentElement.GetUIPanel().transform.SetAsLastSibling();
                }
                currentElement.GetUIPanel().transform.localScale = Vector3.one;
            }

            if (tableSelectType == TableSelectType.SingleSelect ||
                tableSelectType == TableSelectType.MutipleSelect)
            {
                // Click routing and recursive registration of sub-elements happen only in
                // selectable tables.
                currentElement.OnClickCall = OnClickElement;
                if (currentElement.getSubElement != null)
                {
                    var subElements = currentElement.getSubElement?.Invoke();
                    if (subElements != null)
                    {
                        foreach (var subElement in subElements)
                        {
                            // The recursive call adds each sub-element to tableElement itself,
                            // which is why the later loop checks Contains before adding.
                            AddTableElement(subElement, true);
                        }
                    }
                }
            }
            
            
            // Selectability comes from the condition group if one is set, otherwise from the
            // GetSelectable predicate, otherwise it defaults to true. OnClickElement,
            // SelectElement and OnElementBeginDrag all ignore elements marked unselectable.
            if (GetSelectableConditionGroup != null)
            {
                currentElement.SetSelectable(GetSelectableConditionGroup.Invoke().CheckCondition(currentElement.GetDataObject()).Item1);
            }
            else if (GetSelectable != null)
            {
                currentElement.SetSelectable(GetSelectable.Invoke(currentElement));
            }
            else
            {
                currentElement.SetSelectable(true);
            }

            
            // Drag callbacks are wired only when CanDrag is set, and OnElementBeginDrag checks
            // CanDrag again.
            if (CanDrag)
            {
                currentElement.OnBeginDragCall = OnElementBeginDrag;
                currentElement.OnDragCall = OnElementDrag;
                currentElement.OnEndDragCall = OnElementEndDrag;
            }

            // Sub-elements are registered before their parent, so tableElement lists them first
            // and CleanTable disposes of them too.
            var list = currentElement.getSubElement?.Invoke();
            if (list != null)
            {
                foreach (ICommonUIElement element in list)
                {
                    if (!tableElement.Contains(element))
                        tableElement.Add(element);
                }
            }
            tableElement.Add(currentElement);
        }

        /// <summary>
        /// 清除表格元素
        /// </summary>
        public void CleanTable()
        {
            // Each registered element, sub-elements included, goes to onDestoryElement if it is
            // set; otherwise its panel GameObject is destroyed. The new list is assigned only
            // after the loop, so the loop never changes the list it enumerates.
            if (tableElement != null)
            {
                foreach (ICommonUIElement element in tableElement)
                {
                    if (onDestoryElement != null)
                    {
                        onDestoryElement.Invoke(element);
                    }
                    else
                    {
                        if (element.GetUIPanel() != null)
                            Destroy(element.GetUIPanel());
                    }
                }
            }

            tableElement = new List<ICommonUIElement>();
        }

        
        
        /// <summary>
        /// 判断是否能接受物体
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        public (bool, string) GetPutable(IPutableComponent contents)
        {
            // Each failed check appends its message, so every failure is reported, and suc ends
            // false if any check fails.
            string error = "";
            bool suc = false;
            // A table never set up through SetPutable rejects everything with an empty message.
            if (isPutable)
            {
                suc = true;
                
                // With isPutable set, GetPutableConditionGroup must be a delegate. If the group it
                // returns is null, no condition check is made.
                if (GetPutableConditionGroup.Invoke() != null)
                {
                    (bool, string) GetCondition = GetPutableConditionGroup.Invoke().CheckCondition(contents.GetDataObject());
                    error += GetCondition.Item2;
                    
                    if (GetCondition.Item1 == false)
                    {
                        suc = false;
                    }
                }

                // A drop of an element already registered in this table is refused.
                if (contents is ICommonUIElement curElement && tableElement.Contains(curElement))
                {
                    suc = false;
                    error += "\n已经包含该对象";
                }

                // Without getMaxCount there is no limit. The count compared is
                // getTotalElementCount, the whole data set rather than the current page: with a
                // max of 3 and 3 entries, the drop fails.
                int max = int.MaxValue;
                if(getMaxCount != null)
                    max = getMaxCount.Invoke();
                if (getTotalElementCount.Invoke() >= max )
                {
                    suc = false;
                    error += "\n这个职位成员已满";
                }
            }

            return (suc, error);
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            // A Selectable on the same object that is not interactable blocks all clicks on the
            // table.
            if (TryGetComponent(out Selectable selectable))
            {
                if (!selectable.IsInteractable())
                {
                    return;
                }
            }
            if (isDragging == false)
            {
                switch (eventData.button)
                {
                    case PointerEventData.InputButton.Left:
                        if (onLeftClickTable != null)
                        {
                            onLeftClickTable.Invoke(eventData);
                        }
                        else
                        {
                            // Without a left-click handler, clicking the table background clears
                            // the selection and reports the empty list.
                            CleanSelect();
                        }
                        break;
                    case PointerEventData.InputButton.Right:
                        if (onRightClickTable != null)
                        {
                            onRightClickTable.Invoke(eventData);
                        }
                        break;
                }
            }
        }

        public void OnClickElement(PointerEventData eventData, ICommonUIElement element)
        {
            if (!element.Selectable)
                return;
            if (isDragging == false)
            {
                // lastSelectTime is read before SelectElement updates it. Clicks at 10.00 s and
                // 10.15 s are 0.15 s apart, under 0.2, so the second counts as a double click.
                // Unscaled time keeps this working when Time.timeScale is 0.
                bool doubleClick = Time.unscaledTime - lastSelectTime < 0.2f;
                switch (eventData.button)
                {
                    case PointerEventData.InputButton.Left:
                        // Only left clicks change the selection, and the single-click callback
                        // fires before the double-click one.
                        SelectElement(element);
                        onLeftClickSlot?.Invoke(eventData, element);
                        if (doubleClick && (onLeftDoubleClickSlot != null))
                        {
                            onLeftDoubleClickSlot.Invoke(eventData, element);
                        }
                        eventData.Use();
                        break;
                    case PointerEventData.InputButton.Right:
                        onRightClickSlot?.Invoke(eventData, element);
                        if (doubleClick && (onRightDoubleClickSlot != null))
                        {
                            onRightDoubleClickSlot.Invoke(eventData, element);
                        }
                        eventData.Use();

                        break;
                }
            }
            // Also updated while dragging, so a click during a drag still starts a new
            // double-click window.
            lastSelectTime = Time.unscaledTime;
        }

        /// <summary>
        /// 选择
        /// </summary>
        /// <param name="element"></param>
        public void SelectElement(ICommonUIElement element)
        {
            // In SingleSelect, the element replaces the selection. In MutipleSelect, it is added
            // while InputModule.IsPressControl is true and replaces the selection otherwise.
            switch (tableSelectType)
            {
                case TableSelectType.SingleSelect:
                    if (element.Selectable)
                    {
                        SelectElement(element, false);
                    }
                    break;
                case TableSelectType.MutipleSelect:
                    if (Time.unscaledTime - lastSelectTime < 0.2f)
                    {
                        if (element.Selectable)
                        {
                            SelectElement(element, FrameworkNs.Module<InputModule>.Instance.IsPressControl);
                        }
                    }
                    else
                    {
                        if (element.Selectable)
                        {
                            SelectElement(element, FrameworkNs.Module<InputModule>.Instance.IsPressControl);
                        }
                    }
                    break;

                case TableSelectType.CanNotSelect:
                    break;
            }
            lastSelectTime = Time.unscaledTime;
        }

        /// <summary>
        /// 选择所有
        /// </summary>
        public void SelectAll()
        {
            // Elements for which SelectAllFilterItem returns true are skipped. Each add suppresses
            // its own callback, and a single onSelectElementChanged call then reports the final
            // list, even when nothing was added.
            foreach (var element in tableElement)
            {
                if (element.Selectable)
                {
                    if (SelectAllFilterItem == null || SelectAllFilterItem.Invoke(element) == false )
                        SelectElement(element, true,false);
                }
            }
            
            onSelectElementChanged?.Invoke(SelectElementList);
        }
        /// <summary>
        /// With isAdd, the element and its sub-elements join the selection, skipping any already
        /// present. Otherwise every current element is deselected, and the selection becomes this
        /// element and its sub-elements.
        /// </summary>
        public void SelectElement(ICommonUIElement element, bool isAdd,bool invokeCallback = true)
        {
            if (isAdd)
            {
                if (!SelectElementList.Contains(element))
                {
                    SelectElementList.Add(element);
                    var list = element.getSubElement?.Invoke();
                    if (list != null)
                    {
                        foreach (var element1 in list)
                        {
                            if (!SelectElementList.Contains(element1))
                            {
                                SelectElementList.Add(element1);
                                element1.OnSelect();
                            }
                        }
                    }
                    element.OnSelect();
                }
            }
            else
            {
                if (SelectElementList.Count > 0)
                {
                    foreach (ICommonUIElement selectElement in SelectElementList)
                    {
                        selectElement.OnDeSelect();
                    }
                }

                // A new list is assigned instead of clearing the old one, so a list already passed
                // to onSelectElementChanged keeps its earlier contents.
                SelectElementList = new List<ICommonUIElement>();
                
                SelectElementList.Add(element);
                {
                    var list = element.getSubElement?.Invoke();
                    if (list != null)
                    {
                        foreach (var element1 in list)
                        {
                            // Sub-elements are added here without a Contains check, because the
                            // list was just replaced.
                            SelectElementList.Add(element1);
                            element1.OnSelect();
                        }
                    }
                    element.OnSelect();
                }
                
            }

            if (invokeCallback)
            {
                onSelectElementChanged?.Invoke(SelectElementList);
            }
        }

        /// <summary>
        /// Deselects everything and always reports the emptied list, even if nothing was selected.
        /// </summary>
        void CleanSelect()
        {
            if (SelectElementList != null && SelectElementList.Count > 0)
            {
                foreach (ICommonUIElement selectElement in SelectElementList)
                {
                    selectElement.OnDeSelect();
                }
            }

            SelectElementList = new List<ICommonUIElement>();
            onSelectElementChanged?.Invoke(SelectElementList);
        }

        public void CheckSelect()
        {
            // Elements to remove are collected first and dropped in a second pass, since removing
            // from SelectElementList while enumerating it would throw.
            List<ICommonUIElement> remove = new List<ICommonUIElement>();
            foreach (var element in SelectElementList)
            {
                if (!tableElement.Contains(element))
                {
                    remove.Add(element);
                }
            }

            foreach (var element in remove)
            {
                element?.OnDeSelect();

                SelectElementList.Remove(element);
            }

            // The callback fires only if the selection actually shrank.
            if (remove.Count != 0)
                onSelectElementChanged?.Invoke(SelectElementList);
        }

        
        public void OnElementBeginDrag(PointerEventData eventData, ICommonUIElement element)
        {   
            // Only selectable elements, the left button and tables with CanDrag start a drag.
            if (!element.Selectable)
                return;
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (CanDrag)
            {
                // Dragging an unselected element makes it the sole selection; dragging a selected
                // one carries the whole selection.
                if (!SelectElementList.Contains(element))
                {
                    SelectElement(element, false);
                }

                isDragging = true;
            
                List<ICommonUIElement> list = new List<ICommonUIElement>();
                // The dragged objects are proxies. onBuildDragElement builds one per selected
                // element, skipping nulls; without it, each selected Component is cloned with
                // Instantiate. The originals stay in the table.
                if (onBuildDragElement != null)
                {
                    foreach (var sel in SelectElementList)
                    {
                        var dragEl = onBuildDragElement?.Invoke(sel);
                        if (dragEl != null)
                        {
                            list.Add(dragEl);
                        }
                    }
                }
                else
                {
                    foreach (var sel in SelectElementList)
                    {
                        if (sel is Component component)
                        {
                            list.Add(Instantiate(component)as ICommonUIElement);
                        }
                    }
                }

                // A null root makes the handler build its own default agent root.
                var GetDrageElemengRoot = getDrageElementRoot?.Invoke();
                
                
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageBegin(this, 
                    list, eventData,GetDrageElemengRoot
                    ,false);
                // The begin-drag sound plays only when at least one proxy was built.
                if (list.Count > 0)
                {
                    isDragging = true;
                    
                    Singleton<ProjectSchoolNs.AudioNs.AudioManager>.Instance.PlayOneShot(BeginDragAudio);
                }
    
                onElementBeginDrag?.Invoke();

                eventData.Use();
            }
        }

        public void OnElementDrag(PointerEventData eventData, ICommonUIElement element)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            // Forwards the original selection, not the proxies, to the handler, which moves the
            // agent root to the pointer.
            if (isDragging == true)
            {
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDragging(
                    this, SelectElementList, eventData);
            }
        }

        public void OnElementEndDrag(PointerEventData eventData, ICommonUIElement element)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (isDragging == true)
            {
                // The handler resolves the drop against the object under the pointer. The success
                // sound plays whatever the outcome, and the table is then rebuilt from its
                // delegates.
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageEnd(this, 
                    SelectElementList, eventData,
                    false);
                Singleton<ProjectSchoolNs.AudioNs.AudioManager>.Instance.PlayOneShot(EndDragAudio_Sufcess);

                onElementEndDrag?.Invoke();
                
                RefreshTable();
            }

            // Reset for every left-button end event; events from other buttons return earlier and
            // leave the flag unchanged.
            isDragging = false;
        }

        private void OnDisable()
        {
            // Disabling mid-drag ends the drag through the overload without pointer data, so no
            // drop is resolved. The agent root is destroyed and the flag is cleared.
            if (isDragging == true)
            {
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageEnd(this, 
                    SelectElementList,  
                    false);

                isDragging = false;
            }
        }

        
        /// <summary>
        /// Forwards to the delegate stored by SetPutable. The drag handler calls this with only the
        /// items that passed GetPutable.
        /// </summary>
        public void AddElements(IList<IPutableComponent> contents)
        {
            onPutAddElements.Invoke(contents);
        }

        public void RemoveElements(IList<IPutableComponent> contents)
        {
            onPutRemoveElements.Invoke(contents);
        }
    }
}
