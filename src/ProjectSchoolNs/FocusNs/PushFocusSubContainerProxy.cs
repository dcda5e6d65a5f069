/*
 * Keeps a PushFocusSubContainerFE's GameObject as the next sibling of this proxy under the same
 * parent. It re-applies this on enable and on parent changes during play, and destroys that
 * GameObject when the proxy is destroyed.
 */
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class PushFocusSubContainerProxy : MonoBehaviour
    {
        [SerializeField, InitComponent]
        private PushFocusSubContainerFE pushFocusSubContainerFE;

        public PushFocusSubContainerFE PushFocusSubContainerFE
        {
            get => pushFocusSubContainerFE;
            set => pushFocusSubContainerFE = value;
        }

        private void OnEnable()
        {
            ResetPush();
        }

        private void OnDestroy()
        {
            if (pushFocusSubContainerFE)
            {
                // Destroys the element's whole GameObject, not just the component.
                Destroy(pushFocusSubContainerFE.gameObject);
            }
        }

        private void OnTransformParentChanged()
        {
            // Outside play, or while inactive, the move is skipped; OnEnable catches up when the
            // proxy becomes active.
            if (!Application.isPlaying || !isActiveAndEnabled)
            {
                return;
            }
            ResetPush();
        }

        private void ResetPush()
        {
            if (pushFocusSubContainerFE == null)
            {
                return;
            }
            
            // Returns when the parent already matches, even if the element is not directly after
            // the proxy.
            if (pushFocusSubContainerFE.transform.parent == transform.parent)
            {
                return;
            }
            
            // Toggling the element's GameObject off and on reruns its OnDisable and OnEnable, and
            // OnEnable re-arms autoPush from pushOnEnable, so a moved element can auto-push again.
            pushFocusSubContainerFE.gameObject.SetActive(false);
            pushFocusSubContainerFE.transform.SetParent(transform.parent, false);
            // Places the element right after the proxy; a proxy at sibling index 2 puts the
            // element at index 3.
            pushFocusSubContainerFE.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            pushFocusSubContainerFE.gameObject.SetActive(true);
        }
    }
}
