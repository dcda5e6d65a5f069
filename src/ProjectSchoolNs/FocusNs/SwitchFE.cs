/*
 * Maps horizontal left-stick events to a CommonUIHorizontalSwitch. Left calls LastElement and
 * Right calls NextElement, and each then breaks the focus cursor's unable effect. The bind setup
 * matches SliderFE: with useSubContainerHandle set, a virtual sub container's events drive the
 * axis handle instead of the base handle list.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FE/SwitchFE")]
	[FocusProxyTarget(typeof(CommonUIHorizontalSwitch))]
	public class SwitchFE : ComponentFE<CommonUIHorizontalSwitch>
	{
		[SerializeField]
		KeyConfigRef<AxisKeyConfig> keyConfig = new KeyConfigRef<AxisKeyConfig>()
		{
			KeyConfig = new AxisKeyConfig(AxisActionType.LeftAll)
			{
				DirectionType = CheckDirectionType.Horizontal,
				ActionDescriptionInfo = new ActionDescriptionInfo()
				{
					DescI18n = new I18nText("切换选项"),
					DisplayType = DisplayType.ShowDetails,
				},
			},
		};

		[SerializeField]
		bool useSubContainerHandle;

		IActionBindHandle<AxisAB> actionBindHandle;

		[SerializeField]
		CommonVirtualFocusSubContainer virtualFocusSubContainer;

		protected override void OnInitController()
		{
			// When useSubContainerHandle is true, the handle is kept out of the base list and
			// driven by the container events set up below.
			actionBindHandle = ReqActionBind<AxisAB>(!useSubContainerHandle);

			actionBindHandle.ActionBind.Init(keyConfig);
			actionBindHandle.ActionBind.SetCallback(OnTrigger);

			if (useSubContainerHandle)
			{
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
				actionBindHandles.Add(virtualFocusSubContainer.PushVirtualFocusSubContainerVFC.ActionBindHandle);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Shuts the axis handle down directly, because with useSubContainerHandle the base
			// Disable would not reach it. The null-conditional covers the case where
			// OnInitController never ran.
			actionBindHandle?.Shutdown();
		}

		void OnTrigger(AxisEventArgs eventargs)
		{
			// An exception from the switch is logged instead of leaving the input callback.
			try
			{
				switch (eventargs.DirectionType)
				{
					// Up, Down and any other direction fall through the switch with no effect.
					case DirectionType.Left:
						component.LastElement();
						FrameworkNs.Singleton<FocusManager>.Instance.FocusCursorUI.BreakUnableEffect();
						break;
					case DirectionType.Right:
						component.NextElement();
						FrameworkNs.Singleton<FocusManager>.Instance.FocusCursorUI.BreakUnableEffect();
						break;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
