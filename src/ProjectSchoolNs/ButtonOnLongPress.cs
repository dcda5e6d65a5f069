/*
 * Turns pointer events on a UI object into a click event or a repeating long-press event.
 * OnPointerDown stamps the unscaled start time. Update fires onLongPress once the hold passes
 * durationThreshold, then every stepTime while the pointer stays down. OnPointerUp or
 * OnPointerExit stop the repeat. OnPointerClick raises onClick only if no long press fired during
 * that press. A Selectable on the object that is not interactable blocks down, up, update and
 * click handling.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ButtonOnLongPress
        : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
    {
        public float durationThreshold = 0.5f;
        public float stepTime = 0.05f;
        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onClick = new UnityEvent();

        /// <summary>
        /// Public, so other code can read or set it. When longPressTriggered is true, repeating has
        /// been stopped for this press; it does not mean a long press happened.
        /// </summary>
        public bool isPointerDown;
        public bool longPressTriggered;
        /// <summary>
        /// Stays true from the first long-press fire until the next pointer down, so the click that
        /// follows the release is swallowed.
        /// </summary>
        private bool longPressFired;
        private float timePressStarted;
        private Selectable selectable;

        private void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        private void Update()
        {
            if (selectable && !selectable.interactable)
                return;

            if (isPointerDown && !longPressTriggered)
            {
                if (Time.unscaledTime - timePressStarted > durationThreshold)
                {
                    // Backdates the start so the next fire comes stepTime later. With threshold
                    // 0.5 and step 0.05, the start becomes now minus 0.45.
                    timePressStarted = (Time.unscaledTime - (durationThreshold - stepTime));
                    longPressFired = true;
                    onLongPress.Invoke();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (selectable && !selectable.interactable)
                return;

            timePressStarted = Time.unscaledTime;
            isPointerDown = true;
            longPressTriggered = false;
            longPressFired = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (selectable && !selectable.interactable)
                return;

            isPointerDown = false;
            longPressTriggered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerDown = false;
            longPressTriggered = true;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            isPointerDown = false;
            longPressTriggered = false;
            if (selectable && !selectable.interactable)
                return;

            if (!longPressFired)
            {
                onClick.Invoke();
            }
        }

        private void OnDisable()
        {
            isPointerDown = false;
        }
    }
}
