/*
 * Passes scroll events received by this object to the ScrollRect found at Awake on it or an
 * ancestor; when none is found, scrolling is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ScrollTransfer : MonoBehaviour, IScrollHandler
    {
        private ScrollRect parent;
        private void Awake()
        {
            parent = GetComponentInParent<ScrollRect>();
        }

        public void OnScroll(PointerEventData eventData)
        {
            if(parent != null)
            {
                parent.OnScroll(eventData);
            }
        }
    }
}
