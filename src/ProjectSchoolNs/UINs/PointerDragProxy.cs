/*
 * Forwards the EventSystem's begin-drag, drag and end-drag callbacks on this GameObject to
 * assignable delegates; a null delegate turns that callback into a no-op.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public sealed class PointerDragProxy : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public Action<PointerEventData> OnBeginDrag;
        public Action<PointerEventData> OnEndDrag;
        public Action<PointerEventData> OnDrag;

        /// <summary>
        /// Implemented explicitly because a public field named OnBeginDrag already exists on this
        /// class.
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
