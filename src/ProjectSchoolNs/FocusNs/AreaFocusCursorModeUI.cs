/*
 * Moves a handle RectTransform toward the focused element's rectangle, measured in the handle's
 * parent space. On each focus change, the handle's current position and size become the start and
 * the clock restarts. Update then blends from that start to the target over lerpTime seconds of
 * unscaled real time. Derived classes can turn off the size blend.
 */
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class AreaFocusCursorModeUI : FocusCursorModeUI
    {
        [SerializeField]
        private RectTransform handle;

        [SerializeField]
        private float lerpTime = 0.1f;

        private Vector3 lastPosition;
        private Vector3 lastSize;

        private float time;

        /// <summary>
        /// Whether the handle's size also follows the focus rect; the point cursor only moves.
        /// </summary>
        protected virtual bool LerpSize => true;

        protected override void OnSetFocus(bool focusChanged, bool focusContainerChanged)
        {
            if (focusChanged)
            {
                time = Time.realtimeSinceStartup;
            }
            lastPosition = handle.anchoredPosition;
            lastSize = handle.sizeDelta;
            UpdateArea();
        }

        private void Update()
        {
            UpdateArea();
        }

        private void UpdateArea()
        {
            if (!focusElement)
            {
                return;
            }

            var tempCursorTransform = focusElement.FocusTransform;
            if (!tempCursorTransform)
            {
                return;
            }

            var rectInTransform = tempCursorTransform.GetRectInTransform(handle.parent);

            // t runs from 0 to 1. For example, with lerpTime 0.1 and 0.05 s since the focus
            // change, t is 0.5 and the handle sits halfway.
            var t = Mathf.Clamp01((Time.realtimeSinceStartup - time) / lerpTime);
            handle.anchoredPosition = Vector3.Lerp(lastPosition, rectInTransform.center, t);
            if (LerpSize)
            {
                handle.sizeDelta = Vector3.Lerp(lastSize, rectInTransform.size, t);
            }
        }
    }
}
