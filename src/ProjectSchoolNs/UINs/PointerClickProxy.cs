/*
 * Forwards pointer clicks on this object to the assignable OnPointerClick delegate; with none
 * assigned, clicks are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class PointerClickProxy : MonoBehaviour, IPointerClickHandler
    {
        public Action<PointerEventData> OnPointerClick;
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            OnPointerClick?.Invoke(eventData);
        }
    }
}
