/*
 * Maps a two-direction navigate input onto two button handles. A positive press triggers
 * positiveButtonInvokeHandle and a negative press triggers negativeButtonInvokeHandle, each with a
 * fresh pointer event for the current EventSystem. OnInitController requests the navigate binding,
 * sets its key config and callback, and installs CanUseFunc so the binding can ask whether each
 * direction is usable. After a trigger, the binding is told its state changed.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/NavigateFC")]
    public class NavigateFC : FocusController
    {
        [SerializeField]
        private KeyConfigRef<NavigateKeyConfig> keyConfig = new()
        {
            KeyConfig = new NavigateKeyConfig(NavigateKeyType.Nav1)
        };
        
        /// <summary>
        /// SerializeReference lets each slot hold any ButtonInvokeHandle subtype, or stay null.
        /// </summary>
        [SerializeReference]
        protected ButtonInvokeHandle negativeButtonInvokeHandle;
        
        [SerializeReference]
        protected ButtonInvokeHandle positiveButtonInvokeHandle;
        
        protected IActionBindHandle<NavigateAB> actionBindHandle;
        
        public ButtonInvokeHandle NegativeButtonInvokeHandle
        {
            get => negativeButtonInvokeHandle;
            set => negativeButtonInvokeHandle = value;
        }

        public ButtonInvokeHandle PositiveButtonInvokeHandle
        {
            get => positiveButtonInvokeHandle;
            set => positiveButtonInvokeHandle = value;
        }

        public KeyConfigRef<NavigateKeyConfig> KeyConfig
        {
            get => keyConfig;
            set => keyConfig = value;
        }

        protected override void OnInitController()
        {
            actionBindHandle = ReqActionBind<NavigateAB>();
            actionBindHandle.ActionBind.Init(keyConfig);
            actionBindHandle.ActionBind.SetCallback(OnInternalTrigger);

            actionBindHandle.ActionBind.CanUseFunc = CanUseFunc;
        }

        /// <summary>
        /// Each direction is usable only while its handle is assigned, active and interactable; a null
        /// handle makes that direction unusable, matching the trigger path.
        /// </summary>
        private bool CanUseFunc(bool isPositive)
        {
            if (!isPositive)
            {
                return negativeButtonInvokeHandle != null && negativeButtonInvokeHandle.Active && negativeButtonInvokeHandle.IsInteractable();
            }
            
            return positiveButtonInvokeHandle != null && positiveButtonInvokeHandle.Active && positiveButtonInvokeHandle.IsInteractable();
        }

        protected override void OnEnableController()
        {
            // Marks the binding interactable again every time the controller is enabled.
            actionBindHandle.ActionBind.SetInteractable(true);
        }

        /// <summary>
        /// A direction whose handle is null is ignored; for example, a positive press with only the
        /// negative handle set does nothing and sends no state notification.
        /// </summary>
        protected virtual void OnInternalTrigger(NavigateEventArgs eventArgs)
        {
            if (eventArgs.IsPositive)
            {
                if (positiveButtonInvokeHandle != null)
                {
                    var pointerEventData = new PointerEventData(EventSystem.current);

                    positiveButtonInvokeHandle.Trigger(pointerEventData);
                    // The click may change the handle's Active or interactable state, which
                    // CanUseFunc reads, so the binding is notified after triggering.
                    actionBindHandle.ActionBind.NotifyStateChanged();
                }
            }
            else
            {
                if (negativeButtonInvokeHandle != null)
                {
                    var pointerEventData = new PointerEventData(EventSystem.current);

                    negativeButtonInvokeHandle.Trigger(pointerEventData);
                    actionBindHandle.ActionBind.NotifyStateChanged();
                }
            }
        }
    }
}
