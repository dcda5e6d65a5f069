/*
 * Base for focus elements that are also focus controllers and action-bind holders. Subclasses
 * request binds in OnInitController through ReqActionBind. The collected handles are set up in
 * IFocusController.Enable and shut down in Disable. GetActionBinds reports them only while enabled
 * and when validMask overlaps the requested device mask. With registerControllerOnActivation the
 * element registers with its focus sub container on enable and re-registers on device or parent
 * change. Otherwise ActivateWhenFocused is true. The generic subclass binds a Selectable and also
 * checks its interactable flag.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
	/// <summary>
	/// 可选择的焦点元素
	/// </summary>
	public abstract class SelectableFE : FocusElement, IFocusController, IActionBindHolder
	{
		public FocusSubContainerContext FocusSubContainerContext => focusSubContainer?.FocusSubContainerContext;

		[SerializeField]
		protected bool registerControllerOnActivation;				// 组件激活时激活？
		[SerializeField]
		protected InputDeviceMask validMask = InputDeviceMask.Gamepad;

		protected List<IActionBindHandle> actionBindHandles = new List<IActionBindHandle>();

		public InputDeviceMask ValidMask
		{
			get => validMask;
			set => validMask = value;
		}

		[SerializeField]
		protected FocusControllerActiveOptions activeOptions;
		public FocusControllerActiveOptions ActiveOptions { get => activeOptions; }

		[SerializeField]
		protected KeyDisplayFromActionBinds keyDisplay;
		public KeyDisplayFromActionBinds KeyDisplay => keyDisplay;

		public bool RegisterControllerOnActivation
		{
			get => registerControllerOnActivation;
			set => registerControllerOnActivation = value;
		}

		/// <summary>
		/// Always the inverse of RegisterControllerOnActivation, so the element is in exactly one
		/// of the two activation modes.
		/// </summary>
		public bool ActivateWhenFocused => !RegisterControllerOnActivation;
		/// <summary>
		/// The `this` check is Unity's destroyed-object test, so a destroyed element reports false.
		/// </summary>
		public virtual bool CanActive => this && isActiveAndEnabled;

		protected bool isEnabled;   // 防止OnEnable之后激活的控制器重复激活和停用
									// 直接运行激活停用不够简洁，所以保留
		public bool IsEnabled => isEnabled;


		/// <summary>
		/// Makes sure OnInitController runs once, whether Enable or OnFocusSelect reaches it first.
		/// </summary>
		protected bool isInited;
		public event System.Action OnEnableStateChanged;
		protected IFocusSubContainer focusSubContainer;

		/// <summary>
		/// 申请动作绑定
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		protected IActionBindHandle<T> ReqActionBind<T>(bool add2Handles = true)
			where T : ActionBind, new()
		{
#pragma warning disable CS0618
			var handle = FrameworkNs.Singleton<FocusManager>.Instance.ReqActionBind<T>(this);
#pragma warning restore CS0618
			if (add2Handles)
			{
				// A handle requested with add2Handles false is never set up, shut down or reported
				// by this class, so the caller must drive it (see SliderFE and SwitchFE).
				actionBindHandles.Add(handle);
			}

			return handle;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (focusSubContainer == null)
			{
				// The container is cached across enable cycles and only looked up again in
				// OnTransformParentChanged.
				focusSubContainer = FocusUtil.GetFocusSubContainer(transform);
			}

			#region 添加动作绑定处理器MB

			if (Application.isPlaying && registerControllerOnActivation)
			{
				FocusUtil.DelayRegisterController(this, focusSubContainer);

				FrameworkNs.Singleton<FocusManager>.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
			}

			#endregion
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			#region 取消注册

			if (Application.isPlaying && registerControllerOnActivation)
			{
				FocusUtil.UnregisterController(this, focusSubContainer);

				FrameworkNs.Singleton<FocusManager>.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
			}

			#endregion
		}

		void OnFocusDeviceChanged()
		{
			if (!registerControllerOnActivation)
			{
				return;
			}

			// Unregisters and registers again with the same container when the focus device
			// changes.
			FocusUtil.UnregisterController(this, focusSubContainer);
			FocusUtil.DelayRegisterController(this, focusSubContainer);
		}

		protected virtual void OnBeforeTransformParentChanged()
		{
			if (!Application.isPlaying)
			{
				return;
			}

			if (!(isActiveAndEnabled && registerControllerOnActivation))
			{
				return;
			}

			// Unregisters from the current container before the parent changes, because
			// OnTransformParentChanged then replaces focusSubContainer with the new hierarchy's
			// container.
			FocusUtil.UnregisterController(this, focusSubContainer);
		}

		protected override void OnTransformParentChanged()
		{
			base.OnTransformParentChanged();

			if (!Application.isPlaying)
			{
				return;
			}

			if (!isActiveAndEnabled)
			{
				return;
			}

			// The parent changed, so the container is looked up again for the new hierarchy.
			focusSubContainer = FocusUtil.GetFocusSubContainer(transform);

			if (!registerControllerOnActivation)
			{
				return;
			}

			FocusUtil.DelayRegisterController(this, focusSubContainer);
		}

		#region IActionBindHolder实现
		void IFocusController.Enable()
		{
			// Init comes before the isEnabled check, so the first Enable has its handles created
			// before it sets them up.
			if (!isInited)
			{
				isInited = true;
				OnInitController();
			}

			// A repeated Enable does nothing, which keeps each Setup paired with one Shutdown.
			if (isEnabled)
			{
				return;
			}

			isEnabled = true;

			if (actionBindHandles?.Count > 0)
			{
				foreach (var actionBindHandle in actionBindHandles)
				{
					actionBindHandle.Setup();
				}
			}

			OnEnableController();

			OnEnableStateChanged?.Invoke();

			// The key display is filled last, after the handles are set up and OnEnableController
			// has run.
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

			// Disable undoes Enable in the reverse order: key display, then handles, then the
			// subclass hook.
			if (keyDisplay)
			{
				keyDisplay.Disable();
			}

			if (actionBindHandles?.Count > 0)
			{
				foreach (var actionBindHandle in actionBindHandles)
				{
					actionBindHandle.Shutdown();
				}
			}
			OnDisableController();

			OnEnableStateChanged?.Invoke();
		}

		protected override void OnFocusSelect()
		{
			base.OnFocusSelect();
			if (!isInited)
			{
				isInited = true;
				OnInitController();
			}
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

			// Bitwise overlap test: with validMask Gamepad and a request for a mask without the
			// Gamepad bit, the result is 0 and nothing is reported.
			if ((validMask & inputDeviceMask) == 0)
			{
				return;
			}

			if (actionBindHandles?.Count > 0)
			{
				foreach (var handle in actionBindHandles)
				{
					actionBinds.Add(handle.ActionBind);
				}
			}

			// Subclass binds are added after the handle binds.
			OnGetActionBinds(actionBinds);
		}

		public void NotifySelectableActiveChanged()
		{
			// The notifier may sit on another GameObject and fire after this element was
			// destroyed, so Unity's destroyed-object test returns early.
			if (!this)
			{
				return;
			}

			if (!isActiveAndEnabled || !Application.isPlaying)
			{
				return;
			}

			// Enabled but no longer able to activate leads to unregistering. Not enabled but able
			// leads to registering, only in activation mode or while focused. Other state pairs
			// change nothing.
			if (isEnabled && !CanActive)
			{
				FocusUtil.UnregisterController(this, focusSubContainer);
				return;
			}
			if (!isEnabled && CanActive)
			{
				if (registerControllerOnActivation || isFocus)
				{
					FocusUtil.RegisterController(this, focusSubContainer);
				}
			}
		}


		#endregion
	}

	/// <summary>
	/// 可选择的焦点元素
	/// </summary>
	public abstract class SelectableFE<TSelectable> : SelectableFE
		where TSelectable : Selectable
	{
		[SerializeField]
		[InitComponent(InitComponentAttribute.FindType.Child)]
		protected TSelectable selectableComponent;
		public TSelectable SelectableComponent
		{
			get => selectableComponent;
			set => selectableComponent = value;
		}
		/// <summary>
		/// Requires the Selectable to exist and be interactable, unless canFocusInNoninteractable
		/// is set.
		/// </summary>
		public override bool IsInteractable()
		{
			return base.IsInteractable()
				// 根据设置返回是否可交互
				&& (canFocusInNoninteractable || (selectableComponent != null && selectableComponent.interactable));
		}

		protected override void Awake()
		{
			base.Awake();


			if (selectableComponent == null)
			{
				// Only this GameObject is searched, unlike ComponentFE, which also searches
				// children.
				selectableComponent = GetComponent<TSelectable>();
			}


			#region 添加动作绑定处理器MB

			if (Application.isPlaying
				// 是否是挂载在其他游戏物体上的
				&& selectableComponent && selectableComponent.gameObject != gameObject)
			{
				// The notifier is added only when the Selectable is on another GameObject, so
				// activating or deactivating that object re-evaluates registration.
				FocusActiveNotify.GetOrAdd(selectableComponent.transform).OnActiveStateChanged += NotifySelectableActiveChanged;
			}

			#endregion
		}
	}
}
