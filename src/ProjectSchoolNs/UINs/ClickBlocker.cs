/*
 * Empty click and pointer-down handlers make this object consume those events, so handlers on
 * parent objects don't receive them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class ClickBlocker : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
        }

    }
}
