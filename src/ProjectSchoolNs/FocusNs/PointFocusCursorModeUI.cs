using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 点状焦点光标：指针移到焦点元素的中心，焦点改变时在 lerpTime 内平滑移动（不受游戏时间缩放影响）
    /// </summary>
    public class PointFocusCursorModeUI : FocusCursorModeUI
    {
        [SerializeField]
        private RectTransform handle;

        [SerializeField]
        private float lerpTime = 0.1f;

        private Vector3 lastPosition;
        private float time;

        protected override void OnSetFocus(bool focusChanged, bool focusContainerChanged)
        {
            if (focusChanged)
            {
                time = Time.realtimeSinceStartup;
            }

            lastPosition = handle.anchoredPosition;
            UpdatePoint();
        }

        private void Update()
        {
            UpdatePoint();
        }

        private void UpdatePoint()
        {
            if (!focusElement)
            {
                return;
            }

            var focusTransform = focusElement.FocusTransform;
            if (!focusTransform)
            {
                return;
            }

            var rect = focusTransform.GetRectInTransform(handle.parent);
            var t = lerpTime > 0 ? Mathf.Clamp01((Time.realtimeSinceStartup - time) / lerpTime) : 1;
            handle.anchoredPosition = Vector3.Lerp(lastPosition, rect.center, t);
        }
    }
}
