/*
 * A focus controller that is a plain serializable object rather than a component. Init ties it to
 * a focus container and sub-container, Setup registers it and Shutdown removes it. It owns a list
 * of action bind handles requested from the FocusManager singleton. Enabling runs the one-time
 * init hook if needed, then the enable hook, sets up every handle and refreshes the key display,
 * and disabling undoes this in reverse. While enabled, it reports its bindings only to input
 * queries whose device mask overlaps ValidMask.
 */
using Sirenix.OdinInspector;
using System;
using ProjectSchoolNs.InputNs;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 虚拟焦点控制器
    ///     提供输入功能及其响应
    /// </summary>
    [Serializable]
    public class VirtualFocusController : IFocusController, IActionBindHolder
    {
        [SerializeField]
        protected KeyDisplayFromActionBinds keyDisplay;

        protected bool isEnabled;

        /// <summary>
        /// Guards OnInitController so that subclasses create their bindings once, whether Init or
        /// Enable comes first.
        /// </summary>
        protected bool isInited;

        protected List<IActionBindHandle> actionBindHandles = new();

        protected IFocusSubContainer focusSubContainer;

        protected IFocusContainer focusContainer;

        public InputDeviceMask ValidMask { get; set; } = InputDeviceMask.Gamepad;

        public FocusSubContainerContext FocusSubContainerContext => focusSubContainer?.FocusSubContainerContext;

        public FocusControllerActiveOptions ActiveOptions => null;

        public KeyDisplayFromActionBinds KeyDisplay
        {
            get => keyDisplay;
            set => keyDisplay = value;
        }

        public virtual bool ActivateWhenFocused => false;

        public virtual bool CanActive => true;

        public bool IsEnabled => isEnabled;

        public event Action OnEnableStateChanged;

        /// <summary>
        /// The GameObject overloads resolve the container from the transform, and the overloads
        /// without a sub-container use the container itself as the sub-container.
        /// </summary>
        public void Init(GameObject go, InputDeviceMask validMask)
        {
            var focusContainer = FocusUtil.GetFocusContainer(go.transform);
            Init(focusContainer, focusContainer, validMask);
        }

        public void Init(GameObject go, IFocusSubContainer focusSubContainer, InputDeviceMask validMask)
        {
            var focusContainer = FocusUtil.GetFocusContainer(go.transform);
            Init(focusContainer, focusSubContainer, validMask);
        }

        public void Init(IFocusContainer focusContainer, InputDeviceMask validMask)
        {
            Init(focusContainer, focusContainer, validMask);
        }

        public void Init(IFocusContainer focusContainer, IFocusSubContainer focusSubContainer, InputDeviceMask validMask)
        {
            this.focusContainer = focusContainer;
            this.focusSubContainer = focusSubContainer;
            // Later Init calls rebind the container, sub-container and mask, but OnInitController
            // does not run again, so bindings made there keep their first configuration.
            ValidMask = validMask;
            if (!isInited)
            {
                isInited = true;
                OnInitController();
            }
        }

        public void Setup()
        {
            FocusUtil.RegisterController(this, focusSubContainer);
        }

        public void Shutdown()
        {
            FocusUtil.UnregisterController(this, focusSubContainer);
        }

        /// <summary>
        /// With add2Handles false the caller owns the handle: it is not set up, shut down or
        /// reported along with this controller's bindings.
        /// </summary>
        public IActionBindHandle<T> ReqActionBind<T>(bool add2Handles = true) where T : ActionBind, new()
        {
            var handle = Singleton<FocusManager>.Instance.ReqActionBind<T>(this);
            if (!add2Handles)
            {
                return handle;
            }
            actionBindHandles.Add(handle);
            return handle;
        }

        void IFocusController.Enable()
        {
            // Init is run here too, so a controller enabled without an Init call still creates its
            // bindings.
            if (!isInited)
            {
                isInited = true;
                OnInitController();
            }
            if (isEnabled)
            {
                return;
            }
            isEnabled = true;
            // OnEnableController runs before the handles are set up, and OnDisableController runs
            // after they are shut down, so both hooks see the bindings inactive.
            OnEnableController();
            if (actionBindHandles != null && actionBindHandles.Count > 0)
            {
                foreach (var handle in actionBindHandles)
                {
                    handle.Setup();
                }
            }
            OnEnableStateChanged?.Invoke();
            if (keyDisplay)
            {
                keyDisplay.SetData(this);
            }
        }

        void IFocusController.Disable()
        {
            if (!isEnabled)
            {
                return;
            }
            isEnabled = false;
            if (keyDisplay)
            {
                keyDisplay.Disable();
            }
            if (actionBindHandles != null && actionBindHandles.Count > 0)
            {
                foreach (var handle in actionBindHandles)
                {
                    handle.Shutdown();
                }
            }
            OnDisableController();
            OnEnableStateChanged?.Invoke();
        }

        protected virtual void OnInitController()
        {
        }

        protected virtual void OnEnableController()
        {
        }

        protected virtual void OnDisableController()
        {
        }

        protected virtual void OnGetActionBinds(ICollection<ActionBind> actionBinds)
        {
        }

        void IActionBindHolder.GetActionBinds(ICollection<ActionBind> actionBinds, InputDeviceMask inputDeviceMask)
        {
            if (!isEnabled)
            {
                return;
            }
            // A query mask that shares no bit with ValidMask adds nothing. Under the default mask,
            // that means any query without the Gamepad bit.
            if ((ValidMask & inputDeviceMask) == 0)
            {
                return;
            }
            if (actionBindHandles != null && actionBindHandles.Count > 0)
            {
                foreach (var handle in actionBindHandles)
                {
                    actionBinds.Add(handle.ActionBind);
                }
            }
            OnGetActionBinds(actionBinds);
        }

    }
}
