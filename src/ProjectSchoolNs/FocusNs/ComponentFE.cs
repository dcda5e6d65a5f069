/*
 * Binds a focus element to any Unity component of type TComponent, taken from children in Awake
 * when none is assigned. If that component sits on another GameObject at runtime, a
 * FocusActiveNotify there forwards its active-state changes to NotifySelectableActiveChanged. The
 * Component setter moves that subscription from the old target to the new one. IsInteractable also
 * needs a bound component unless canFocusInNoninteractable is set.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
	/// <summary>
	/// 需要绑定组件的焦点元素
	/// </summary>
	public abstract class ComponentFE<TComponent> : SelectableFE
		where TComponent : Component
	{
		[SerializeField]
		[InitComponent(InitComponentAttribute.FindType.Child)]
		protected TComponent component;
		public TComponent Component
		{
			get => component;
			set
			{
				// Returning on the same reference keeps the notifier from being torn down and
				// added again.
				if (component == value)
				{
					return;
				}

				// Only a notifier on a different GameObject is removed, so one on this element's
				// own object stays in place.
				if (Application.isPlaying
					&& component && component.gameObject != gameObject
					&& component.TryGetComponent(out FocusActiveNotify focusActiveNotify))
				{
					focusActiveNotify.OnActiveStateChanged -= NotifySelectableActiveChanged;
					Destroy(focusActiveNotify);
				}

				component = value;

				if (Application.isPlaying
					// 是否是挂载在其他游戏物体上的
					&& component && component.gameObject != gameObject)
				{
					FocusActiveNotify.GetOrAdd(component.transform).OnActiveStateChanged += NotifySelectableActiveChanged;
				}
			}
		}
		public override bool IsInteractable()
		{
			return base.IsInteractable()
				// 根据设置返回是否可交互
				&& (canFocusInNoninteractable || component != null);
		}

		protected override void Awake()
		{
			base.Awake();


			if (component == null)
			{
				// The search runs only when nothing was serialized or assigned, and it covers
				// children as well as this object.
				component = GetComponentInChildren<TComponent>();
			}

			#region 添加动作绑定处理器MB

			if (Application.isPlaying
				// 是否是挂载在其他游戏物体上的
				&& component && component.gameObject != gameObject)
			{
				FocusActiveNotify.GetOrAdd(component.transform).OnActiveStateChanged += NotifySelectableActiveChanged;
			}

			#endregion
		}
	}
}
