/*
 * Forwards pointer events to UnityEvents assigned in the inspector. Unity's collider mouse
 * messages fire the parameterless events, and EventSystem pointer enter and exit fire events that
 * carry the event data.
 */
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class MouseEventHandler : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
    {
        public UnityEvent OnMouseEnterEvt;
        public UnityEvent OnMouseExitEvt;
        public TriggerEvent OnPointerEnterEvt;
        public TriggerEvent OnPointerExitEvt;

        #region Mouse

        void OnMouseEnter()
        {
            OnMouseEnterEvt?.Invoke();
        }

        void OnMouseExit()
        {
            OnMouseExitEvt?.Invoke();
        }

        #endregion

        #region UI

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEnterEvt?.Invoke(eventData);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            OnPointerExitEvt?.Invoke(eventData);
        }
        #endregion

        /// <summary>
        /// This is a concrete subclass so that the generic UnityEvent with a BaseEventData argument
        /// can be serialized and edited in the inspector.
        /// </summary>
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {

        }
    }
}
