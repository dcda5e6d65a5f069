/*
 * Limits a panel's right edge by both the canvas width and the panel's own height. Start and
 * OnEnable refresh at once. Update refreshes on the frame after the dirty flag is set, and it sets
 * that flag whenever the screen size differs from the last recorded one, so a resize is applied
 * one frame later.
 */
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs
{
    public class PanelSizeControl : MonoBehaviour
    {
        public RectTransform rect;
        public Vector2 lastResolution;
        public float pratio;
        public float maxratio;
        public float inspectorSnap = 40f;
        public RectTransform lg;

        private bool dirty;
        void Start()
        {
            lastResolution = new Vector2(Screen.width, Screen.height);
            dirty = true;
            RefreshWindow();
        }

        private void OnEnable()
        {
            dirty = true;
            RefreshWindow();
        }

        private void Update()
        {
            if (dirty)
            {
                RefreshWindow();
                dirty = false;
            }
            if (lastResolution.x != Screen.width || lastResolution.y != Screen.height)
            {
                lastResolution = new Vector2(Screen.width, Screen.height);
                dirty = true;
            }
        }

        private void RefreshWindow()
        {
            // The available width is the canvas width minus a fixed 520 and inspectorSnap; a
            // 1920-wide canvas with the default snap of 40 gives 1360.
            float limitx = UIUtility.GetCanvas(rect).transform.rectTransform().rect.width - 520f - inspectorSnap;
            float limity = rect.rect.height * maxratio;
            // The smaller limit wins: with a height of 500 and maxratio 2, limity is 1000, which
            // beats the 1360 above. Only offsetMax.x changes.
            rect.offsetMax = new Vector2(Mathf.Min(limitx, limity), rect.offsetMax.y);
            if (lg != null)
            {
                // The layout under lg is rebuilt at once so its children reflect the new width in
                // the same frame.
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(lg);
            }
        }

    }
}
