/*
 * Turns a held pointer into a long-press sequence of start, progress, success and end
 * notifications. Hold time is counted in Update; after LongPressStartTime the press starts,
 * progress is reported each frame, and once LongPressDuration more has passed it succeeds and
 * ends. Each stage fires its inspector UnityEvent first, then, if subscribed, the C# event with a
 * pooled LongPressEventData. That payload's StopPress flag lets start and progress listeners
 * cancel the press.
 */
using FrameworkNs.PoolNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace ProjectSchoolNs.UINs
{
    [System.Serializable]
    public class LongPressEvent : UnityEvent { }

    [System.Serializable]
    public class LongPressProcessEvent : UnityEvent<float> { }

    /// <summary>
    /// Payload for the C# events; instances come from a pool, so Reset clears values left by an
    /// earlier use.
    /// </summary>
    public class LongPressEventData
    {
        /// <summary>
        /// Set by a listener to cancel the press; it is read only after the start and progress
        /// events.
        /// </summary>
        public bool StopPress;
        public float PressDuration;
        public float PressProgress;
        public bool IsSucceed;

        public void Reset()
        {
            StopPress = false;
            PressDuration = 0;
            PressProgress = 0;
            IsSucceed = false;
        }

    }
    public class LongPressHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Seconds held before the press starts; success needs this plus LongPressDuration, so 0.2
        /// + 2 = 2.2 seconds with the defaults.
        /// </summary>
        public float LongPressStartTime = 0.2f;
        public float LongPressDuration = 2f;

        private bool pointerDown;
        private float pointerDownTime;
        private float progress;
        private float duration;
        /// <summary>
        /// Set once the start stage has fired; EndPress checks it, so a tap shorter than the start
        /// time raises no end event.
        /// </summary>
        private bool isStart;

        private Selectable selectable;

        public event LongPressEventDelegate OnStartEvent;
        public event LongPressEventDelegate OnProcessEvent;
        public event LongPressEventDelegate OnSucceedEvent;
        public event LongPressEventDelegate OnEndEvent;

        [SerializeField] private LongPressEvent startEvent;
        [SerializeField] private LongPressProcessEvent processEvent;
        [SerializeField] private LongPressEvent succeedEvent;
        [SerializeField] private LongPressEvent endEvent;


        private void OnEnable()
        {
            selectable = GetComponent<Selectable>();
        }
        private void OnDisable()
        {
            EndPress();
            ResetValue();
        }


        private void Update()
        {
            if (!pointerDown)
            {
                return;
            }

            var lastTime = pointerDownTime;
            // Unscaled time keeps the count running while the time scale is zero.
            pointerDownTime += Time.unscaledDeltaTime;

            if (pointerDownTime < LongPressStartTime)
            {
                return;
            }

            // Only the first frame whose total crosses the start time starts the press, because
            // the previous total was still below it.
            if (lastTime < LongPressStartTime)
            {
                StartPress();
            }

            // A start listener may have cancelled the press, which clears pointerDown.
            if (!pointerDown)
            {
                return;
            }

            // For example, 1.2 seconds held with the defaults gives duration 1.0 and progress 0.5.
            duration = pointerDownTime - LongPressStartTime;
            progress = Mathf.Clamp01(duration / LongPressDuration);

            ProcessPress();
            if (duration >= LongPressDuration)
            {
                // Success is followed straight away by EndPress, and the press is then cleared so
                // nothing more is raised until the next pointer down.
                SucceedPress();
                EndPress();
                ResetValue();
            }
        }

        protected void StartPress()
        {
            isStart = true;

            startEvent?.Invoke();
            if (OnStartEvent != null)
            {
                var data = ObjectPool.TakeOne<LongPressEventData>();

                data.Reset();
                // Duration and progress are still zero here, since they are cleared on pointer
                // down and only computed after the start stage.
                data.PressDuration = duration;
                data.PressProgress = progress;
                OnStartEvent?.Invoke(data);
                if (data.StopPress)
                {
                    EndPress();
                    ResetValue();
                }
            }
        }
        protected void ProcessPress()
        {
            processEvent?.Invoke(progress);
            if (OnProcessEvent != null)
            {
                var data = ObjectPool.TakeOne<LongPressEventData>();

                data.Reset();
                data.PressDuration = duration;
                data.PressProgress = progress;
                data.IsSucceed = duration >= LongPressDuration;
                OnProcessEvent?.Invoke(data);
                // Cancelling here resets duration to zero, so the success check that follows in
                // Update does not pass.
                if (data.StopPress)
                {
                    EndPress();
                    ResetValue();
                }
            }
        }
        protected void SucceedPress()
        {
            succeedEvent?.Invoke();

            if (OnSucceedEvent != null)
            {
                var data = ObjectPool.TakeOne<LongPressEventData>();

                data.Reset();
                data.PressDuration = duration;
                data.PressProgress = progress;
                data.IsSucceed = duration >= LongPressDuration;
                OnSucceedEvent?.Invoke(data);
            }
        }

        protected void EndPress()
        {

            if (!isStart)
            {
                return;
            }

            endEvent?.Invoke();

            if (OnEndEvent == null)
            {
                return;
            }

            var data = ObjectPool.TakeOne<LongPressEventData>();

            data.Reset();
            data.PressDuration = duration;
            data.PressProgress = progress;
            data.IsSucceed = duration >= LongPressDuration;

            OnEndEvent?.Invoke(data);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            // Presses on a non-interactable Selectable are ignored; without a Selectable, every
            // press counts.
            if (selectable != null)
            {
                if (!selectable.IsInteractable())
                {
                    return;
                }
            }
            ResetValue();
            pointerDown = true;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            EndPress();
            ResetValue();
        }


        private void ResetValue()
        {
            progress = 0;
            duration = 0;
            pointerDownTime = 0;
            pointerDown = false;
            isStart = false;
        }
    }
}
