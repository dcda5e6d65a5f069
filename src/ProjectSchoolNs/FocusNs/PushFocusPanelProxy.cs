/*
 * Keeps a referenced push-panel component's GameObject as the next sibling of this proxy. On
 * enable, and whenever this object's parent changes during play, it moves that GameObject under
 * the same parent directly after the proxy. Destroying the proxy destroys that GameObject too.
 */
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class PushFocusPanelProxy : MonoBehaviour
    {
        [SerializeField]
        private Component pushPanelFC;

        public Component PushPanelFC
        {
            get => pushPanelFC;
            set => pushPanelFC = value;
        }

        private void OnEnable()
        {
            ResetPush();
        }

        private void OnDestroy()
        {
            if (pushPanelFC)
            {
                // Destroys the whole GameObject carrying the component, not just the component.
                Destroy(pushPanelFC.gameObject);
            }
        }

        private void OnTransformParentChanged()
        {
            // Outside play, or while this proxy is inactive, the move is skipped; OnEnable
            // performs it when the proxy becomes active again.
            if (!Application.isPlaying || !isActiveAndEnabled)
            {
                return;
            }
            ResetPush();
        }

        private void ResetPush()
        {
            if (pushPanelFC == null)
            {
                return;
            }
            
            // Returns when the parent already matches, even if the panel is no longer directly
            // after the proxy.
            if (pushPanelFC.transform.parent == transform.parent)
            {
                return;
            }
            
            // The panel is deactivated around the move, so its disable and enable callbacks run
            // again with the new parent; for example, a proxy at sibling index 3 puts the panel at
            // index 4.
            pushPanelFC.gameObject.SetActive(false);
            pushPanelFC.transform.SetParent(transform.parent, false);
            pushPanelFC.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
            pushPanelFC.gameObject.SetActive(true);
        }
    }
}
