/*
 * Base cell for list views: each content update stores the item and tells the shared context
 * before and after, so the context's events can act on the cell. The subclass's OnSetData is
 * guarded, so one bad item cannot stop the after-update step. Clicks and programmatic selection go
 * through the context to the owning list view, and the context positions the cell when it asks to.
 */
using System;
using Zennerix;
using Zennerix.CommonUI;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;


namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// ListViewCell 理论上需要一个CSharpToUIComponent属性，为了避免一些属性需要实时监听所以需要让代码访问到proxy，
    /// 但是proxy专注于传输数据并不需要逻辑，这样属性又显得没有必要了
    /// </summary>
    public abstract class ListViewCell<TItemData>
        : FancyScrollView.FancyScrollRectCell<TItemData, ListViewContext>, IListViewCell<TItemData>, IPutableComponent
    {
        public TItemData Data { get; private set; }
        /// <summary>
        /// 额外暴露一个GenericData方便IListView,IListViewCell的泛型转换
        /// </summary>
        public TItemData GenericData => Data;

        public ListViewContext Context => base.Context;

        protected abstract void OnSetData(TItemData data);

        public void SelectCell()
        {
            // Builds a synthetic single left click, so programmatic selection takes the same
            // SelectCell path as a real pointer click.
            var event_data = new PointerEventData(EventSystem.current);
            event_data.clickCount = 1;
            event_data.button = PointerEventData.InputButton.Left;
            ClickCell(event_data);
        }

        /// <summary>
        /// 此处是为了IListView能便捷调用它的ListViewContext
        /// </summary>
        public void ClickCell(PointerEventData pointerEventData)
        {
            Context?.ListView.SelectCell(pointerEventData, this);
        }

        public sealed override void UpdateContent(TItemData itemData)
        {
            // Data is assigned before the before-update event, so handlers already see the new
            // item.
            Data = itemData;
            Context?.BeforeUpdateCell(this);

            try
            {
                OnSetData(itemData);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so AfterUpdateCell still runs for this
                // cell.
                Debug.LogException(e);
            }

            Context?.AfterUpdateCell(this);
        }

        public void SetData(TItemData data)
        {
            UpdateContent(data);
        }

        void IListViewCell.UpdateContent(object itemData)
        {
            // Values of another type, and null, fail the pattern match and leave the cell
            // unchanged.
            if (itemData is TItemData data)
            {
                UpdateContent(data);
            }
        }
        object IListViewCell.Data => Data;

        /// <summary>
        /// IPutableComponent接口实现
        /// </summary>
        /// <returns></returns>
        public virtual object GetDataObject()
        {
            return Data;
        }


        /// <summary>
        /// IPutableComponent接口实现
        /// </summary>
        /// <returns></returns>
        public virtual GameObject GetUIPanel()
        {
            return gameObject;
        }
        #region Context update with sealed
        protected sealed override void UpdatePosition(float normalizedPosition, float localPosition)
        {
            // ListViewContext returns true here by default, so the context's UpdatePosition places
            // the cell unless a derived context opts out.
            if (Context.UseContextUpdatePosition)
            {
                Context.UpdatePosition(this, normalizedPosition, localPosition);
                return;
            }

            base.UpdatePosition(normalizedPosition, localPosition);
        }

        public sealed override void UpdatePosition(float position)
        {
            base.UpdatePosition(position);
        }


        public sealed override void SetVisible(bool visible)
        {
            base.SetVisible(visible);
        }
        #endregion
        int IListViewCell.Index
        {
            get => base.Index;
            set => base.Index = value;
        }


        protected virtual void OnDestroy()
        {
            // Drops the item reference so a destroyed cell does not keep its data alive.
            Data = default;
        }
    }
}
