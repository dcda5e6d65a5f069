/*
 * Steps a UI Slider by a fixed amount on directional axis events, from LeftAll by default. With
 * autoCheckDirectionType set, the bind checks only the axis that matches the slider's direction.
 * With useSubContainerHandle set, the axis handle stays out of actionBindHandles. A virtual focus
 * sub container then sets it up and shuts it down on its active and inactive events. That
 * container's push handle joins the base list in its place. Each accepted event moves the value by
 * step in the slider's direction and breaks the focus cursor's unable effect.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
	/// <summary>
	/// Slider的适配器
	/// </summary>
	[AddComponentMenu("FE/SliderFE")]
	[FocusProxyTarget(typeof(Slider), ComponentField = "selectableComponent")]
	public class SliderFE : SelectableFE<Slider>
	{
		[SerializeField]
		float step = 0.2f;

		[SerializeField]
		KeyConfigRef<AxisKeyConfig> keyConfig = new KeyConfigRef<AxisKeyConfig>()
		{
			KeyConfig = new AxisKeyConfig(AxisActionType.LeftAll),
		};

		[SerializeField]
		bool autoCheckDirectionType = true;

		[SerializeField]
		bool useSubContainerHandle;

		[SerializeField]
		CommonVirtualFocusSubContainer virtualFocusSubContainer;

		IActionBindHandle<AxisAB> actionBindHandle;

		protected override void OnInitController()
		{
			// When useSubContainerHandle is true, the handle is not added to the base list, so the
			// base Enable and Disable leave it alone.
			actionBindHandle = ReqActionBind<AxisAB>(!useSubContainerHandle);

			actionBindHandle.ActionBind.Init(keyConfig);
			actionBindHandle.ActionBind.SetCallback(OnTrigger);

			if (autoCheckDirectionType)
			{
				switch (selectableComponent.direction)
				{
					case Slider.Direction.LeftToRight:
					case Slider.Direction.RightToLeft:
						actionBindHandle.ActionBind.SetCheckDirectionType(CheckDirectionType.Horizontal);
						break;
					case Slider.Direction.BottomToTop:
					case Slider.Direction.TopToBottom:
						actionBindHandle.ActionBind.SetCheckDirectionType(CheckDirectionType.Vertical);
						break;
				}
			}

			if (useSubContainerHandle)
			{
				// A container is created only when none was serialized.
				virtualFocusSubContainer ??= new CommonVirtualFocusSubContainer();
				virtualFocusSubContainer.Init(gameObject);
				virtualFocusSubContainer.OnContainerActive += _ =>
				{
					actionBindHandle.Setup();
				};
				virtualFocusSubContainer.OnContainerDeactive += _ =>
				{
					actionBindHandle.Shutdown();
				};
				// The push handle is what the base Enable and Disable now set up and shut down for
				// this element.
				actionBindHandles.Add(virtualFocusSubContainer.PushVirtualFocusSubContainerVFC.ActionBindHandle);
			}
		}

		void OnTrigger(AxisEventArgs eventargs)
		{
			// The sub container bind can outlive a disable, so input is ignored while disabled.
			if (!isActiveAndEnabled)
			{
				return;
			}

			// Pushing toward the slider's far end raises the value. For RightToLeft, Left adds
			// step, so with step 0.2 the value goes from 0.5 to 0.7. The step is in value units,
			// not normalized, and Slider clamps the value to its range.
			switch (selectableComponent.direction)
			{
				case Slider.Direction.LeftToRight:
					if (eventargs.DirectionType == DirectionType.Left)
					{
						selectableComponent.value -= step;
					}
					else if (eventargs.DirectionType == DirectionType.Right)
					{
						selectableComponent.value += step;
					}
					break;
				case Slider.Direction.RightToLeft:
					if (eventargs.DirectionType == DirectionType.Left)
					{
						selectableComponent.value += step;
					}
					else if (eventargs.DirectionType == DirectionType.Right)
					{
						selectableComponent.value -= step;
					}
					break;
				case Slider.Direction.BottomToTop:
					if (eventargs.DirectionType == DirectionType.Up)
					{
						selectableComponent.value += step;
					}
					else if (eventargs.DirectionType == DirectionType.Down)
					{
						selectableComponent.value -= step;
					}
					break;
				case Slider.Direction.TopToBottom:
					if (eventargs.DirectionType == DirectionType.Up)
					{
						selectableComponent.value -= step;
					}
					else if (eventargs.DirectionType == DirectionType.Down)
					{
						selectableComponent.value += step;
					}
					break;
			}

			FrameworkNs.Singleton<FocusManager>.Instance.FocusCursorUI.BreakUnableEffect();
		}
	}
}
