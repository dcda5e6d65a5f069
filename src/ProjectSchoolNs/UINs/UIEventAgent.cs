/*
 * Relays the EventSystem's pointer and drag callbacks on this object to public delegate fields, so
 * other code can react without writing its own handler component. An unset delegate turns its
 * event into a no-op.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 把一个界面元素收到的指针和拖拽事件转给外部的回调
    /// </summary>
    public class UIEventAgent : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Public delegate fields: assigning with = replaces earlier subscribers, += adds one, and
        /// any code can clear them.
        /// </summary>
        public Action<PointerEventData> onPointerClick;
        public Action<PointerEventData> onPointerDown;
        public Action<PointerEventData> onPointerUp;
        public Action<PointerEventData> onPointerEnter;
        public Action<PointerEventData> onPointerExit;
        public Action<PointerEventData> onBeginDrag;
        public Action<PointerEventData> onDrag;
        public Action<PointerEventData> onEndDrag;

        public RectTransform rectTransform => transform as RectTransform;

        public void OnPointerClick(PointerEventData eventData) => onPointerClick?.Invoke(eventData);

        public void OnPointerDown(PointerEventData eventData) => onPointerDown?.Invoke(eventData);

        public void OnPointerUp(PointerEventData eventData) => onPointerUp?.Invoke(eventData);

        public void OnPointerEnter(PointerEventData eventData) => onPointerEnter?.Invoke(eventData);

        public void OnPointerExit(PointerEventData eventData) => onPointerExit?.Invoke(eventData);

        /// <summary>
        /// The EventSystem sends begin and end drag only to objects that handle drag. This class
        /// always implements IDragHandler, so both still arrive when onDrag is unset.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) => onBeginDrag?.Invoke(eventData);

        public void OnDrag(PointerEventData eventData) => onDrag?.Invoke(eventData);

        public void OnEndDrag(PointerEventData eventData) => onEndDrag?.Invoke(eventData);
    }
}
