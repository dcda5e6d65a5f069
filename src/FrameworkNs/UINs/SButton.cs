using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// A button: a click or submit while it is active and interactable calls OnPress, which
    /// raises OnClick; while it is not interactable the click raises OnNonInteractiveClick.
    /// </summary>
    public class SButton : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent OnClick = new ButtonClickedEvent();

        /// <summary>
        /// Raised by a click while the button is not interactable.
        /// </summary>
        public ButtonClickedEvent OnNonInteractiveClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (!IsActive())
            {
                return;
            }
            if (IsInteractable())
            {
                OnPress();
            }
            else
            {
                OnNonInteractiveClick?.Invoke();
            }
        }

        protected virtual void OnPress()
        {
            OnClick?.Invoke();
        }
    }
}
