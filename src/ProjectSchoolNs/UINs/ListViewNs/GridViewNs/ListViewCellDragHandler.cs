/*
 * Turns the EventSystem begin-drag, drag and end-drag callbacks into three assignable delegates,
 * so other code can react to a cell being dragged without implementing the interfaces. The
 * delegates are NonSerialized, so Unity never saves them, and each callback does nothing while its
 * delegate is null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
namespace ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    /// <summary>
    /// Cell拖拽事件处理器
    /// </summary>
    public class ListViewCellDragHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        /// <summary>
        /// 开始拖拽
        /// </summary>
        [NonSerialized]
        public Action<PointerEventData> OnBeginDrag;
        /// <summary>
        /// 拖拽中
        /// </summary>
        [NonSerialized]
        public Action<PointerEventData> OnDrag;
        /// <summary>
        /// 结束拖拽
        /// </summary>
        [NonSerialized]
        public Action<PointerEventData> OnEndDrag;
        /// <summary>
        /// Explicit interface members keep these methods apart from the public delegate fields of
        /// the same names.
        /// </summary>
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            OnBeginDrag?.Invoke(eventData);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            OnEndDrag?.Invoke(eventData);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            OnDrag?.Invoke(eventData);
        }
    }
}
