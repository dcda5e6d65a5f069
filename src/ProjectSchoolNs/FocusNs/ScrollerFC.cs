/*
 * Sends right-stick input, vertical by default, to a FancyScrollView Scroller as synthetic scroll
 * events. Each trigger scales the stick value by scale, the InputManager's event delta time and a
 * factor from SmoothValue. The factor is reset at the start and end of each gesture. The hidden
 * scroller field is the target when component is unset.
 */
using FancyScrollView;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
	/// <summary>
	/// FancyScrollView的Scroller适配器
	/// </summary>
	[AddComponentMenu("FC/ScrollerFC")]
	[FocusProxyTarget(typeof(Scroller))]
	public class ScrollerFC : FocusController<Scroller>
	{
		[SerializeField, HideInInspector]
		Scroller scroller;   // 适配Scroller

		[SerializeField]
		Vector2 scale = Vector2.one * 20;

		[SerializeField]
		SmoothValue smoothValue = new SmoothValue(1, 3, 1, 2);

		[SerializeField]
		KeyConfigRef<AxisKeyConfig> keyConfig = new KeyConfigRef<AxisKeyConfig>
		{
			KeyConfig = new AxisKeyConfig()
			{
				AxisActionType = AxisActionType.RightStick,
				DirectionType = CheckDirectionType.Vertical,
				ActionDescriptionInfo = new ActionDescriptionInfo()
				{
					DisplayType = DisplayType.Hide
				}
			}
		};

		IActionBindHandle<FreeNavAB> freeNavHandle;

		protected override void OnInitController()
		{
			freeNavHandle = ReqActionBind<FreeNavAB>();
			freeNavHandle.ActionBind.Init(keyConfig);
			freeNavHandle.ActionBind.SetCallback(OnTrigger);
		}

		private void OnTrigger(FreeNavEventArgs eventargs)
		{
			if (eventargs.Type == FreeNavEventArgs.EventType.End
				|| eventargs.Type == FreeNavEventArgs.EventType.Start)
			{
				// Resetting on both Start and End means each new push begins from SmoothValue's
				// initial state, not from the speed of the last gesture.
				smoothValue.Reset();
			}

			var newEventData = new PointerEventData(EventSystem.current);
			float deltaTime = Singleton<InputManager>.Instance.EventDeltaTime;
			// Delta = value × scale × deltaTime × the factor from SmoothValue.Update, which is
			// advanced by the same deltaTime on every trigger.
			newEventData.scrollDelta = eventargs.Value * scale * (deltaTime * smoothValue.Update(deltaTime));
			// A new PointerEventData is made per trigger, and the event goes to the hidden
			// scroller field when component is unset.
			ExecuteEvents.Execute(
				component ? component.gameObject : scroller.gameObject,
				newEventData,
				ExecuteEvents.scrollHandler
			);
		}
	}
}
