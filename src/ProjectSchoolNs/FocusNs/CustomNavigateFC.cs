/*
 * Binds two button actions, negative and positive, and forwards each press as a left-click pointer
 * event to an optional invoke handle. OnInitController must run before OnEnableController, because
 * OnEnableController uses the binding handles that OnInitController creates to sync each binding's
 * interactable state with its invoke handle.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FC/CustomNavigateFC")]
	public class CustomNavigateFC : FocusController
	{
		[SerializeField]
		protected ButtonKeyConfig negativeButtonKeyConfig = new();
		[SerializeField]
		protected ButtonKeyConfig positiveButtonKeyConfig = new();

		/// <summary>
		/// Serialized by reference so that each instance can hold any ButtonInvokeHandle subtype;
		/// null leaves the matching press without effect.
		/// </summary>
		[SerializeReference]
		protected ButtonInvokeHandle negativeButtonInvokeHandle;
		[SerializeReference]
		protected ButtonInvokeHandle positiveButtonInvokeHandle;

		protected IActionBindHandle<ButtonAB> negativeActionBindHandle;
		protected IActionBindHandle<ButtonAB> positiveActionBindHandle;

		public ButtonKeyConfig NegativeButtonKeyConfig { get => negativeButtonKeyConfig; set => negativeButtonKeyConfig = value; }
		public ButtonKeyConfig PositiveButtonKeyConfig { get => positiveButtonKeyConfig; set => positiveButtonKeyConfig = value; }

		protected override void OnInitController()
		{
			negativeActionBindHandle = this.ReqActionBind<ButtonAB>(true);
			negativeActionBindHandle.ActionBind.Init(negativeButtonKeyConfig);
			negativeActionBindHandle.ActionBind.SetCallback(OnInternalTriggerNegative);

			positiveActionBindHandle = this.ReqActionBind<ButtonAB>(true);
			positiveActionBindHandle.ActionBind.Init(positiveButtonKeyConfig);
			positiveActionBindHandle.ActionBind.SetCallback(OnInternalTriggerPositive);
		}

		protected override void OnEnableController()
		{
			// A binding without a handle is interactable; with a handle, it takes the handle's
			// state at the moment of enabling and is not updated afterwards.
			negativeActionBindHandle.ActionBind.SetInteractable(negativeButtonInvokeHandle?.IsInteractable() ?? true);
			positiveActionBindHandle.ActionBind.SetInteractable(positiveButtonInvokeHandle?.IsInteractable() ?? true);
		}

		/// <summary>
		/// Virtual so that subclasses can replace the press behavior; the button event arguments
		/// are not passed on to the handle.
		/// </summary>
		protected virtual void OnInternalTriggerNegative(ButtonEventArgs eventArgs)
		{
			if (negativeButtonInvokeHandle != null)
			{
				var pointerEventData = new PointerEventData(EventSystem.current)
				{
					button = PointerEventData.InputButton.Left
				};
				negativeButtonInvokeHandle.Trigger(pointerEventData);
			}
		}

		protected virtual void OnInternalTriggerPositive(ButtonEventArgs eventArgs)
		{
			if (positiveButtonInvokeHandle != null)
			{
				var pointerEventData = new PointerEventData(EventSystem.current)
				{
					button = PointerEventData.InputButton.Left
				};
				positiveButtonInvokeHandle.Trigger(pointerEventData);
			}
		}
	}
}
