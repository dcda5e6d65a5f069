/*
 * Lets a right stick change a Scrollbar's value while focused. The free-navigation bind gets a
 * localized description and shows only its key. Each trigger reads x or y depending on the bar's
 * direction, scales it by FrameSpeed, the InputManager's event delta time and the handle size, and
 * clamps the new value to 0..1.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
	[UnityEngine.AddComponentMenu("FE/ScrollbarFE")]
	public class ScrollbarFE : SelectableFE<Scrollbar>
	{
		public float FrameSpeed = 3f;

		IActionBindHandle<FreeNavAB> freeNavHandle;

		protected override void OnInitController()
		{
			freeNavHandle = ReqActionBind<FreeNavAB>();
			freeNavHandle.ActionBind.SetDescription(new ActionDescriptionInfo()
			{
				Desc = Framework.I18nMgr.GetText("修改数值"),
				DisplayType = DisplayType.OnlyKey,
			});
			freeNavHandle.ActionBind.NavActionType = AxisActionType.RightStick;
			freeNavHandle.ActionBind.SetCallback(OnTrigger);
		}

		void OnTrigger(FreeNavEventArgs eventargs)
		{
			float changedValue = 0;
			switch (selectableComponent.direction)
			{
				case Scrollbar.Direction.LeftToRight:
				case Scrollbar.Direction.RightToLeft:
					changedValue = eventargs.Value.x;
					break;
				case Scrollbar.Direction.BottomToTop:
				case Scrollbar.Direction.TopToBottom:
					changedValue = eventargs.Value.y;
					break;
			}
			// The handle size is floored at 0.2, so tiny handles still move. With x=1, FrameSpeed
			// 3 and dt 0.02, size 0.5 gives a delta of 0.03, and size 0.1 uses 0.2 and gives
			// 0.012.
			float delta = changedValue * FrameSpeed
				* Singleton<InputManager>.Instance.EventDeltaTime
				* UnityEngine.Mathf.Max(selectableComponent.size, 0.2f);

			selectableComponent.value = UnityEngine.Mathf.Clamp01(selectableComponent.value + delta);
		}
	}
}
