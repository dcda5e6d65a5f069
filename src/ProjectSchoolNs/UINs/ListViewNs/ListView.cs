/*
 * Base class for scrolling list views on top of FancyScrollRect. It binds its ListViewContext to
 * itself on initialization and leaves cell lookup, selection and scrolling to subclasses. It
 * raises OnUpdateContents after each content update and gives the scroller the item count before
 * every scroller refresh. Changes from the padding and spacing setters, from rect resizing or from
 * animation only set a flag, and the next Update runs one relayout, so several changes in a frame
 * cost a single pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using FancyScrollView;
using EasingCore;
using FrameworkNs;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    public abstract class ListView<TItemData, TCellComponent>
        : FancyScrollRect<TItemData, ListViewContext>, IListView
        where TCellComponent : Component
    {

        #region 继承后可修改的方法
        public abstract Vector2 CellComponentSize { get; set; }

        [SerializeField]
        protected GameObject cellComponentPrefab;
        /// <summary>
        /// This field holds a GameObject even when it is set through SetCellComponentPrefab, so
        /// whichever of the two setters ran last decides the prefab.
        /// </summary>
        public GameObject CellComponentPrefab
        {
            get => cellComponentPrefab;
            set => cellComponentPrefab = value;
        }

        public ListViewContext ListViewContext => Context;
        public Transform CellContainer => cellContainer;
        public virtual int DataCount => ItemsSource.Count;

        public event Action OnUpdateContents;


        /// <summary>
        /// 默认的ListView的Cell初始化接口，通过实现这个接口来修改cell的初始化响应事件
        /// </summary>
        public virtual void InitCells(ListViewCellEvent<IListViewCell> initCell)
        {
            // Removing the handler before adding it keeps it registered once, even if InitCells is
            // called repeatedly with the same delegate.
            ListViewContext.OnInitCell -= initCell;
            ListViewContext.OnInitCell += initCell;
        }

        /// <summary>
        /// 默认的响应对Cell的选择事件.
        /// </summary>
        public abstract void SelectCell(PointerEventData pointerEventData, IListViewCell listViewCell);
        /// <summary>
        /// Cell Prefab是Cell GameObject 的Prefab，
        /// Cell Component Prefab是挂载在该Prefab下的组件
        /// 例子： CellScript, PointerTriggerEvent , PointerGraph (奇怪的辅助事件) 
        /// cell prefab可以替换但是Cell Component要内建为自己的Component.
        /// </summary>
        public void SetCellPrefab(GameObject cellPrefab)
        {
            // A null prefab leaves the current one in place rather than clearing it.
            if (cellPrefab == null)
            {
                return;
            }
            cellComponentPrefab = cellPrefab;
        }


        /// <summary>
        /// 替换ListView中Component对象.( Cell Component | Cell Componet掌握)
        /// 为了同时替换Prefab，需要额外调用接口,不能同时替换. 
        /// cell prefab可以替换但是Cell Component要内建为自己的Component.
        /// </summary>
        public void SetCellComponentPrefab(TCellComponent cellComponent)
        {
            if (cellComponent == null)
            {
                return;
            }
            // Only the component's GameObject is kept, and it overwrites any prefab set with
            // SetCellPrefab.
            cellComponentPrefab = cellComponent.gameObject;
        }
        #endregion

        #region 选择接口
        public abstract IListViewCell GetCell(int index);
        public abstract void SelectIndex(int index);
        public abstract void CancelSelectIndex(int index);
        public abstract void SelectAllIndex();
        public abstract void SelectMutipleIndex(IReadOnlyList<int> indexs);
        public abstract void CancelSelectMutipleIndex(IReadOnlyList<int> indexs);
        public abstract void CancelAllSelectIndex();
        #endregion


        #region 滚动接口


        protected override void Initialize()
        {
            base.Initialize();

            // Binds the shared context to this view, so cells can route clicks and selection back
            // to it through ListViewContext.ListView.
            Context.InitListView(this);
        }

        public abstract void JumpTo(int index, bool select);
        public abstract void ScrollTo(int index, float duration, Ease easing);

        public virtual void ScrollToLast()
        {
            // Does nothing when no scroller or scrollbar is assigned. Otherwise it pushes the
            // scrollbar to its end value of 1.
            if (Scroller && Scroller.Scrollbar)
            {
                Scroller.Scrollbar.value = 1;
            }
        }
        public abstract void GetAllCells(ICollection<IListViewCell> listViewCells);
        #endregion

        #region 数据接口
        protected override void UpdateContents(IReadOnlyList<TItemData> items)
        {
            base.UpdateContents(items);
            // Raised after the base has applied the new items, so listeners see the updated cells.
            OnUpdateContents?.Invoke();
        }
        #endregion

        #region 刷新接口
        void IListView.Refresh()
        {
            // This explicit implementation lets IListView callers reach the protected sealed
            // Refresh.
            Refresh();
        }
        public virtual void ResetView() { }

        /// <summary>
        /// 刷新时，只刷新磁带上的Cell长度后重新排序
        /// </summary>
        protected sealed override void Refresh()
        {
            base.Refresh();
        }

        /// <summary>
        /// 刷新时，先刷新Scroller控件的Content的列表显示的数量
        /// 然后重新计算Cell的位置,改变长度, 然后显示等.
        /// </summary>
        protected sealed override void RefreshScroller()
        {
            // The scroller must know the new item count before the base recomputes positions;
            // otherwise the scroll range would still match the old list.
            Scroller.SetTotalCount(ItemsSource.Count);
            base.RefreshScroller();
        }
        #endregion

        /// <summary>
        /// Layout相关
        /// </summary>

        #region Layout

        public float PaddingTop
        {
            get { return paddingHead; }
            set { paddingHead = value; Relayout(); }
        }

        public float PaddingBottom
        {
            get { return paddingTail; }
            set { paddingTail = value; Relayout(); }
        }

        public float SpacingY
        {
            get { return spacing; }
            set { spacing = value; Relayout(); }
        }

        /// <summary>
        /// Set by any layout change and cleared in Update, so base.Relayout runs on the next frame
        /// instead of at once.
        /// </summary>
        private bool layoutDirty;

        protected virtual void Update()
        {
            if (layoutDirty)
            {
                // The flag is cleared before the relayout, so a change made during the relayout
                // marks the view dirty again for the following frame.
                layoutDirty = false;
                base.Relayout();
            }
        }

        public void Relayout()
        {
            layoutDirty = true;
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
                return;

            layoutDirty = true;
        }

        protected virtual void OnDidApplyAnimationProperties()
        {
            if (!isActiveAndEnabled)
                return;

            layoutDirty = true;
        }
        #endregion
    }
}
