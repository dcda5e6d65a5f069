/*
 * Registers this component with the focus sub-container found above it in the hierarchy while it
 * is active in play mode, and unregisters it on disable, before a parent change, and, when
 * re-registering, on a focus-device change. Registration goes through FocusUtil and is deferred.
 * The focus system then drives the explicit IFocusController Enable/Disable, which run a one-time
 * init hook, set up or shut down the stored action-bind handles, refresh key displays, register
 * global key display options and raise OnEnableStateChanged. GetActionBinds reports bindings only
 * while enabled and for device masks that overlap validMask. The generic subclass watches a child
 * component's activation through FocusActiveNotify and forwards it to
 * NotifySelectableActiveChanged.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 继承此类后会自动查找焦点，根据CanActive自动判断是否要加入焦点系统。
    /// </summary>
    public abstract class FocusController : MonoBehaviour, IFocusController, IFocusElement, IFocusControllerProvide, IActionBindHolder
    {
        [SerializeField] protected bool registerControllerOnActivation = true;

        public bool RegisterControllerOnActivation
        {
            get => registerControllerOnActivation;
            set => registerControllerOnActivation = value;
        }
        
        /// <summary>
        /// Always the inverse of registerControllerOnActivation; when that flag is false, OnEnable,
        /// OnDisable and the device-change handler do no registration at all.
        /// </summary>
        public bool ActivateWhenFocused => !registerControllerOnActivation;

        [SerializeField] protected FocusControllerActiveOptions activeOptions;

        [SerializeField] protected InputDeviceMask validMask = InputDeviceMask.Gamepad;

        public InputDeviceMask ValidMask
        {
            get => validMask;
            set => validMask = value;
        }

        public FocusControllerActiveOptions ActiveOptions => activeOptions;

        [SerializeField] protected KeyDisplayFromActionBinds keyDisplay;

        [SerializeField] protected KeyDisplayPart[] keyDisplayParts;

        [SerializeField] protected GlobalKeyDisplayOptions[] globalKeyDisplayOptions;


        #region IFocusController接口实现

        /// <summary>
        /// 该控制器对应的SubContainer的上下文
        /// </summary>
        public FocusSubContainerContext FocusSubContainerContext => focusSubContainer?.FocusSubContainerContext;

        protected IFocusSubContainer focusSubContainer;

        /// <summary>
        /// The trailing `this` uses Unity's object truth test, so a destroyed component reports
        /// false even if it was last active.
        /// </summary>
        public virtual bool CanActive => isActiveAndEnabled && this;

        protected bool isEnabled;

        public bool IsEnabled => isEnabled;

        protected bool isInited;

        public event Action OnEnableStateChanged;

        protected List<IActionBindHandle> actionBindHandles = new();

        /// <summary>
        /// With add2Handles the handle is stored, so Enable calls Setup on it, Disable calls
        /// Shutdown and GetActionBinds reports its bind; with false the caller manages it alone.
        /// Setup runs only inside Enable, so a handle stored while already enabled stays un-set-up
        /// until the next Disable/Enable cycle.
        /// </summary>
        public IActionBindHandle<T> ReqActionBind<T>(bool add2Handles = true) where T : ActionBind, new()
        {
            var actionBind = FocusManager.Instance.ReqActionBind<T>(this);
            if (!add2Handles)
            {
                return actionBind;
            }

            actionBindHandles.Add(actionBind);
            return actionBind;
        }

        protected virtual void OnEnable()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // The container is cached after the first lookup; only OnTransformParentChanged looks
            // it up again.
            if (focusSubContainer == null)
            {
                focusSubContainer = FocusUtil.GetFocusSubContainer(transform);
            }

            if (registerControllerOnActivation)
            {
                FocusUtil.DelayRegisterController(this, focusSubContainer);
                FocusManager.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
            }
        }

        protected virtual void OnDisable()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (registerControllerOnActivation)
            {
                FocusUtil.UnregisterController(this, focusSubContainer);
                FocusManager.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
            }
        }

        protected virtual void OnDestroy()
        {
        }

        private void OnFocusDeviceChanged()
        {
            if (!registerControllerOnActivation)
            {
                return;
            }
            // Re-registration: the controller is removed immediately and queued again through the
            // deferred path.
            FocusUtil.UnregisterController(this, focusSubContainer);
            FocusUtil.DelayRegisterController(this, focusSubContainer);
        }

        /// <summary>
        /// 父物体改变之前，比较麻烦，要先撤销掉当前的注册。
        /// </summary>
        protected virtual void OnBeforeTransformParentChanged()
        {
            // Must run while focusSubContainer still points at the old container, so the
            // controller is removed from the container it was registered with;
            // OnTransformParentChanged then registers it with the new one.
            if (!isActiveAndEnabled || !registerControllerOnActivation)
            {
                return;
            }
            FocusUtil.UnregisterController(this, focusSubContainer);
        }

        protected virtual void OnTransformParentChanged()
        {
            if (!isActiveAndEnabled || !registerControllerOnActivation)
            {
                return;
            }
            // The parent changed, so the container is looked up again for the new hierarchy.
            focusSubContainer = FocusUtil.GetFocusSubContainer(transform);
            FocusUtil.DelayRegisterController(this, focusSubContainer);
        }

        void IFocusController.Enable()
        {
            // isInited is never reset, so OnInitController runs once per component lifetime even
            // across repeated Disable/Enable, and it runs before the already-enabled check.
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
            // The subclass hook runs before handles are set up and before the key display refresh,
            // so bindings requested in OnInitController or OnEnableController are live when the
            // display reads them; OnAfterEnableController runs last of all.
            OnEnableController();
            if (actionBindHandles?.Count > 0)
            {
                foreach (var actionBind in actionBindHandles)
                {
                    actionBind.Setup();
                }
            }
            OnEnableStateChanged?.Invoke();

            RefreshKeyDisplay();

            // Each global key display option gets this controller; Disable unregisters the same
            // set.
            foreach (var optionse in globalKeyDisplayOptions)
            {
                optionse.Register(this);
            }

            OnAfterEnableController();
        }

        /// <summary>
        /// The main display receives the whole controller; each part receives the controller plus
        /// its own Flag, so one controller can feed several partial displays.
        /// </summary>
        protected virtual void RefreshKeyDisplay()
        {
            if (keyDisplay)
            {
                keyDisplay.SetData(this);
            }

            if (keyDisplayParts is { Length: > 0 })
            {
                for (var i = 0; i < keyDisplayParts.Length; i++)
                {
                    keyDisplayParts[i].KeyDisplayFromActionBinds.SetData(this, keyDisplayParts[i].Flag);
                }
            }
        }

        void IFocusController.Disable()
        {
            // Disable undoes Enable in roughly reverse order: key display and global options
            // first, then handle shutdown, then the subclass hook and finally the state event.
            if (!isEnabled)
            {
                return;
            }
            isEnabled = false;

            if (keyDisplay)
            {
                keyDisplay.Disable();
            }
            foreach (var optionse in globalKeyDisplayOptions)
            {
                optionse.Unregister(this);
            }

            if (actionBindHandles?.Count > 0)
            {
                foreach (var actionBind in actionBindHandles)
                {
                    actionBind.Shutdown();
                }
            }

            OnDisableController();
            OnEnableStateChanged?.Invoke();
        }

        /// <summary>
        /// 只执行一次，用于生成KeyDisplay的数据
        /// </summary>
        protected virtual void OnInitController()
        {
        }

        protected virtual void OnEnableController()
        {
        }

        protected virtual void OnAfterEnableController()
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

            // Bitwise overlap test: with validMask Gamepad and a query mask without the Gamepad
            // bit, the AND is zero and nothing is added.
            if ((validMask & inputDeviceMask) == 0)
            {
                return;
            }

            if (actionBindHandles?.Count > 0)
            {
                foreach (var actionBind in actionBindHandles)
                {
                    actionBinds.Add(actionBind.ActionBind);
                }
            }
            // Runs after the stored handles, letting subclasses contribute binds that are not held
            // as handles.
            OnGetActionBinds(actionBinds);
        }

        #endregion

        /// <summary>
        /// 给外部用的接口
        /// </summary>
        public void NotifySelectableActiveChanged()
        {
            // `!this` catches a destroyed component whose event subscription is still alive.
            if (!this)
            {
                return;
            }

            if (!isActiveAndEnabled || !Application.isPlaying)
            {
                return;
            }

            // Three outcomes: enabled but no longer able to be active unregisters at once; not
            // enabled, able and auto-registering queues a deferred registration; every other
            // combination does nothing.
            if (isEnabled && !CanActive)
            {
                FocusUtil.UnregisterController(this, focusSubContainer);
                return;
            }

            if (!isEnabled && CanActive && registerControllerOnActivation)
            {
                FocusUtil.DelayRegisterController(this, focusSubContainer);
            }
        }
    }

    /// <summary>
    /// Adds a tracked component, taken from the children when not assigned, whose GameObject
    /// activation re-evaluates this controller's registration.
    /// </summary>
    public abstract class FocusController<TComponent> : FocusController where TComponent : Component
    {
        [SerializeField, InitComponent(InitComponentAttribute.FindType.Child)]
        protected TComponent component;

        public TComponent Component
        {
            get => component;
            set
            {
                if (component == value)
                {
                    return;
                }
                // Only at play time, and only for components on another GameObject: the old
                // target's FocusActiveNotify is unsubscribed and destroyed, and the new target
                // gets one through GetOrAdd and is subscribed.
                if (Application.isPlaying)
                {
                    if (component && component.gameObject != gameObject)
                    {
                        //删除FocusActiveNotify
                        if (component.TryGetComponent<FocusActiveNotify>(out var activeChange))
                        {
                            activeChange.OnActiveStateChanged -= NotifySelectableActiveChanged;
                            Destroy(activeChange);
                        }
                    }
                }
                component = value;
                if (Application.isPlaying)
                {
                    if (component && component.gameObject != gameObject)
                    {
                        //添加FocusActiveNotify
                        var activeChange = FocusActiveNotify.GetOrAdd(component.transform);
                        activeChange.OnActiveStateChanged += NotifySelectableActiveChanged;
                    }
                }
            }
        }

        protected virtual void Awake()
        {
            if (component == null)
            {
                // GetComponentInChildren also searches this GameObject itself, in which case no
                // notifier is attached below.
                component = GetComponentInChildren<TComponent>();
            }
            if (Application.isPlaying)
            {
                if (component && component.gameObject != gameObject)
                {
                    var activeChange = FocusActiveNotify.GetOrAdd(component.transform);
                    activeChange.OnActiveStateChanged += NotifySelectableActiveChanged;
                }
            }
        }
    }
}
