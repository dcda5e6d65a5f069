/*
 * Drives a UI ScrollRect from an analog stick, by default the right stick. On init it requests a
 * free-navigation bind and configures it from keyConfig. With autoDirection set, it narrows the
 * checked direction to the axes the ScrollRect allows. Each trigger limits the stick vector,
 * zeroes axes that cannot move further, and sends the result as a synthetic scroll event, so the
 * ScrollRect's own scroll handling moves the content. The hidden scrollRect field is read only
 * after deserialization, to fill component when component is empty.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
	/// <summary>
	/// <para/> ScrollRect的适配器
	/// </summary>
	[AddComponentMenu("FC/ScrollRectFC")]
	[FocusProxyTarget(typeof(ScrollRect))]
	public class ScrollRectFC : FocusController<ScrollRect>, ISerializationCallbackReceiver
	{
		[SerializeField, HideInInspector]
		ScrollRect scrollRect;

		[SerializeField]
		Vector2 scale = Vector2.one * 35f;

		[SerializeField]
		bool autoDirection = true;

		[SerializeField]
		KeyConfigRef<AxisKeyConfig> keyConfig = new KeyConfigRef<AxisKeyConfig>()
		{
			KeyConfig = new AxisKeyConfig(AxisActionType.RightStick, CheckDirectionType.Full, DisplayType.Hide),
		};

		IActionBindHandle<FreeNavAB> freeNavHandle;
		PointerEventData pointerEventData;

		protected override void OnInitController()
		{
			freeNavHandle = ReqActionBind<FreeNavAB>();

			freeNavHandle.ActionBind.Init(keyConfig);
			
			// If the ScrollRect allows neither axis, the direction type from keyConfig is kept.
			if (autoDirection && component != null)
			{
				if (component.vertical && component.horizontal)
				{
					freeNavHandle.ActionBind.CheckDirectionType = CheckDirectionType.Full;
				}
				else if(component.vertical)
				{
					freeNavHandle.ActionBind.CheckDirectionType = CheckDirectionType.Vertical;
				}
				else if (component.horizontal)
				{
					freeNavHandle.ActionBind.CheckDirectionType = CheckDirectionType.Horizontal;
				}
			}

			freeNavHandle.ActionBind.SetDescription(new ActionDescriptionInfo
			{
				DisplayType = DisplayType.Hide,
			});
			freeNavHandle.ActionBind.SetCallback(OnTrigger);
		}

		private void OnTrigger(FreeNavEventArgs eventargs)
		{
			// Lengths of 1 or more are cut to unit length and shorter vectors are kept, so a
			// diagonal is no faster than a straight push: (1,1) becomes about (0.707,0.707), while
			// (0.3,0) stays.
			eventargs.Value = eventargs.Value.magnitude >= 1 ? eventargs.Value.normalized : eventargs.Value;

			var viewportRect = component.viewport.rect;
			var contentRect = component.content.rect;
			// 是否水平可滚动
			bool horizontal_canScroll = component.horizontal && viewportRect.width < contentRect.width;
			bool vertical_canScroll = component.vertical && viewportRect.height < contentRect.height;

			// Example: the content is already at horizontalNormalizedPosition 1 and the stick
			// pushes x=0.5 right, so x becomes 0. Pushing left at the same spot is still passed
			// on.
			if (!horizontal_canScroll
				|| eventargs.Value.x > 0 && component.horizontalNormalizedPosition >= 1
				|| eventargs.Value.x < 0 && component.horizontalNormalizedPosition <= 0)
			{
				// 横向不可滚动或者没数据可滚动，清零，避免SetDirty
				eventargs.Value.x = 0;
			}

			if (!vertical_canScroll
				|| eventargs.Value.y > 0 && component.verticalNormalizedPosition >= 1
				|| eventargs.Value.y < 0 && component.verticalNormalizedPosition <= 0)
			{
				// 纵向不可滚动或者没数据可滚动，清零，避免SetDirty
				eventargs.Value.y = 0;
			}

			// 因为scrollDelta.x为正数是向左移动，而为了满足直觉——推摇杆向右应该向右移动，所以直接取相反数
			eventargs.Value.x = -eventargs.Value.x;

			// 通过触发Scroll事件滚动
			pointerEventData ??= new PointerEventData(EventSystem.current);

			// The event object is created once with the current EventSystem and reused, so Reset
			// clears its state before each send.
			pointerEventData.Reset();
			// The delta is multiplied by unscaled delta time, so it ignores Time.timeScale: y=1,
			// scale 35 and a 0.02 s frame give 0.7.
			pointerEventData.scrollDelta = eventargs.Value * scale * Time.unscaledDeltaTime;
			if (component is MiddleScrollRect middleScrollRect)
			{
				// MiddleScrollRect会屏蔽掉中键滚轮事件，这里临时设置成允许
				bool allow = middleScrollRect.AllowScrollWheel;
				middleScrollRect.AllowScrollWheel = true;
				ExecuteEvents.Execute(component.gameObject, pointerEventData, ExecuteEvents.scrollHandler);
				// The previous flag is put back right after the synchronous Execute, so the wheel
				// stays allowed only for this one event.
				middleScrollRect.AllowScrollWheel = allow;
			}
			else
			{
				ExecuteEvents.Execute(component.gameObject, pointerEventData, ExecuteEvents.scrollHandler);
			}
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{

		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			if(!component)
			{
				// Fills component from the hidden scrollRect field when component is unset after
				// loading.
				component = scrollRect;
			}
		}
	}
}
