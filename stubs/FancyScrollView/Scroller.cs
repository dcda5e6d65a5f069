// Stand-in for FancyScrollView: FancyScrollView.Scroller (a scroll position in item units, jumped, animated over the frame loop or moved by scroll events, kept in step with an optional scrollbar; no drag here).
using System;
using EasingCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FancyScrollView
{
    public enum ScrollDirection { Vertical, Horizontal }

    public class Scroller : UIBehaviour, IScrollHandler
    {
        [SerializeField] RectTransform viewport;
        [SerializeField] ScrollDirection scrollDirection = ScrollDirection.Vertical;
        [SerializeField] Scrollbar scrollbar;
        [SerializeField] float scrollSensitivity = 1f;

        [NonSerialized] float position, maxPosition;
        [NonSerialized] Action<float> onValueChanged;
        [NonSerialized] bool animating, listening;
        [NonSerialized] float from, to, duration, elapsed;
        [NonSerialized] EasingFunction easing;
        [NonSerialized] Action onComplete;

        public ScrollDirection ScrollDirection => scrollDirection;

        public Scrollbar Scrollbar => scrollbar;

        internal float ViewportSize
        {
            get
            {
                var rt = viewport ? viewport : transform as RectTransform;
                if (!rt) return 0f;
                return scrollDirection == ScrollDirection.Horizontal ? rt.rect.size.x : rt.rect.size.y;
            }
        }

        public void OnValueChanged(Action<float> callback) => onValueChanged += callback;

        public void SetTotalCount(int totalCount) => SetMaxPosition(Mathf.Max(0, totalCount - 1));

        // The furthest position the content allows (item units).
        internal void SetMaxPosition(float max)
        {
            maxPosition = Mathf.Max(0f, max);
            if (scrollbar)
            {
                if (!listening)
                {
                    scrollbar.onValueChanged.AddListener(v => JumpTo(v * maxPosition));
                    listening = true;
                }
            }
            if (position > maxPosition) JumpTo(maxPosition);
        }

        public void JumpTo(float target)
        {
            animating = false;
            Set(target);
        }

        public void ScrollTo(float target, float duration, Ease ease = Ease.OutCubic, Action onComplete = null)
        {
            if (duration <= 0f)
            {
                JumpTo(target);
                onComplete?.Invoke();
                return;
            }
            from = position;
            to = Mathf.Clamp(target, 0f, maxPosition);
            this.duration = duration;
            elapsed = 0f;
            easing = Easing.Get(ease);
            this.onComplete = onComplete;
            animating = true;
        }

        void Set(float p)
        {
            p = Mathf.Clamp(p, 0f, maxPosition);
            if (Mathf.Approximately(p, position)) return;
            position = p;
            if (scrollbar && maxPosition > 0f) scrollbar.SetValueWithoutNotify(position / maxPosition);
            onValueChanged?.Invoke(position);
        }

        // One scroll step moves scrollSensitivity items (up/left goes back towards the start).
        public void OnScroll(PointerEventData eventData)
        {
            var d = eventData.scrollDelta;
            float delta = scrollDirection == ScrollDirection.Vertical ? -d.y : d.x;
            if (delta != 0f) JumpTo(position + delta * scrollSensitivity);
        }

        void Update()
        {
            if (!animating) return;
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            Set(from + (to - from) * easing(t));
            if (t >= 1f)
            {
                animating = false;
                var done = onComplete;
                onComplete = null;
                done?.Invoke();
            }
        }
    }
}
