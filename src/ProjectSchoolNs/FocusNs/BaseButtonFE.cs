/*
 * Adds button behaviour to a selectable focus element. An optional serialized invoke handle
 * decides whether the element can be active and interactable. Each internal trigger passes a
 * pointer event carrying the click count to that handle and then raises the UnityEvent. The handle
 * is bound to this element in Awake, and the property setter swaps it, initialising the new one
 * only while the application is playing.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 按钮焦点元素
    /// </summary>
    public abstract class BaseButtonFE : SelectableFE
    {
        [SerializeReference]
        protected ButtonInvokeHandle buttonInvokeHandle;

        [SerializeField]
        protected bool DisableWhenNoninteractive;

        [SerializeField]
        protected UnityEvent onTrigger = new();

        private PointerEventData pointerEventData;

        /// <summary>
        /// With no handle only the base rule applies; with one, it must be Active, and when
        /// DisableWhenNoninteractive is set it must also report interactable.
        /// </summary>
        public override bool CanActive => base.CanActive && (buttonInvokeHandle is not { } || (buttonInvokeHandle.Active && (!DisableWhenNoninteractive || buttonInvokeHandle.IsInteractable())));

        public override bool IsInteractable()
        {
            return (buttonInvokeHandle is not { } || buttonInvokeHandle.IsInteractable()) && base.IsInteractable();
        }

        public ButtonInvokeHandle ButtonInvokeHandle
        {
            get => buttonInvokeHandle;
            set
            {
                if (buttonInvokeHandle == value)
                {
                    return;
                }
                // Release and Init run only in play mode, so assigning a handle in the editor just
                // stores the reference.
                if (Application.isPlaying)
                {
                    buttonInvokeHandle?.Release();
                }
                buttonInvokeHandle = value;
                if (Application.isPlaying)
                {
                    buttonInvokeHandle?.Init(this);
                }
            }
        }

        public UnityEvent OnTrigger => onTrigger;

        protected override void Awake()
        {
            base.Awake();
            buttonInvokeHandle?.Init(this);
        }

        protected virtual void OnInternalTrigger(ButtonEventArgs eventArgs)
        {
            // When a handle exists, the PointerEventData is created on the first trigger and then
            // reused, with only its clickCount refreshed from the event args.
            if (buttonInvokeHandle is { })
            {
                (pointerEventData ??= new(EventSystem.current)).clickCount = eventArgs.ClickCount;
                buttonInvokeHandle.Trigger(pointerEventData);
            }
            onTrigger?.Invoke();
        }

    }
}
