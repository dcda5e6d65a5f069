/*
 * Keeps an ordered list of focus elements registered to this container and moves controller focus
 * among them, either from an axis binding's direction input or from next/previous calls.
 * AddElement and RemoveElement mark the list dirty, and Update later drops destroyed entries,
 * sorts the rest by hierarchy order and refocuses if the current element became unusable. Enabling
 * the controller sets a flag that Update turns into a kept, first or last focus according to
 * controllerFocusMode. SetFocus records a target that LateUpdate scrolls into view through a
 * custom callback, the nearest parent ScrollRect or the assigned one. Directional moves can wrap
 * at the list ends, and they limit the search to the viewport when the focused element lies
 * outside it.
 */
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FEC/CommonFEC")]
	public class CommonFEC : FocusElementContainer
	{
		/// <summary>
		/// Fixed ScrollRect used for scrolling and for the viewport check only while
		/// autoFindScrollRect is false.
		/// </summary>
		[SerializeField]
		[InitComponent(InitComponentAttribute.FindType.Child)]
		protected ScrollRect scrollRect;

		/// <summary>
		/// When true, SetFocus schedules a scroll in LateUpdate and TryNavigateTo checks whether
		/// the focused element still overlaps its viewport.
		/// </summary>
		[SerializeField]
		protected bool keepInScreen = true;

		/// <summary>
		/// When true, the ScrollRect is looked up from the focused element's parent and cached in
		/// usedScrollRect instead of using scrollRect.
		/// </summary>
		[SerializeField]
		protected bool autoFindScrollRect = true;

		/// <summary>
		/// When true, OnInitController narrows the axis binding's checked directions to match
		/// controllerNavMode.
		/// </summary>
		[SerializeField]
		private bool autoCheckDirectionType = true;

		/// <summary>
		/// Default axis binding listens on LeftAll and hides its action description.
		/// </summary>
		[SerializeField]
		private InputNs.PresetNs.KeyConfigRef<AxisKeyConfig> keyConfig = new() { KeyConfig = new AxisKeyConfig(AxisActionType.LeftAll) { ActionDescriptionInfo = new ActionDescriptionInfo() { DisplayType = DisplayType.Hide } } };

		/// <summary>
		/// Stays null when enableInputControl is false, because OnInitController returns before
		/// requesting it.
		/// </summary>
		protected IActionBindHandle<AxisAB> axisDirectionHandle;
		/// <summary>
		/// Created on the first sort and reused, built against this transform.
		/// </summary>
		protected FocusElementHierarchyIndexComparer focusElementHierarchyIndexComparer;
		protected ScrollRect usedScrollRect;
		/// <summary>
		/// Parent transform that usedScrollRect was resolved for; a new GetComponentInParent call
		/// happens only when the focused element's parent differs, so moving between siblings
		/// reuses the cached result.
		/// </summary>
		protected Transform lastElementParent;
		/// <summary>
		/// Registered elements; after a sort they follow hierarchy order, which FocusFirst,
		/// FocusLast and the wrap checks rely on through indices 0 and Count - 1.
		/// </summary>
		protected List<FocusElement> childs = new List<FocusElement>();
		private bool childDirty = false;
		/// <summary>
		/// Set on controller enable and consumed by the next Update; while it is set, Update skips
		/// CheckReFocus so that the focus chosen by controllerFocusMode takes priority.
		/// </summary>
		private bool enableInputControlDirty = false;

		[NonSerialized]
		public Action<FocusElement> CustomScrollFocus;

		[NonSerialized]
		public Func<Vector2, FocusElement, Func<Vector2, FocusElement, FocusElement>, FocusElement> CustomFindFocusElement;

		public ScrollRect ScrollRect
		{
			get
			{
				return scrollRect;
			}
			set
			{
				scrollRect = value;
			}
		}

		public bool KeepInScreen
		{
			get
			{
				return keepInScreen;
			}
			set
			{
				keepInScreen = value;
			}
		}

		public bool AutoFindScrollRect
		{
			get
			{
				return autoFindScrollRect;
			}
			set
			{
				autoFindScrollRect = value;
			}
		}

		/// <summary>
		/// False for an empty list or when every entry is destroyed or not interactable.
		/// </summary>
		public override bool HasInteractableElement
		{
			get
			{
				if (childs.Count > 0)
				{
					for (int i = 0; i < childs.Count; i++)
					{
						if (childs[i] != null && childs[i].IsInteractable())
						{
							return true;
						}
					}
				}
				return false;
			}
		}
		public List<FocusElement> Childs { get { return childs; } }

		/// <summary>
		/// Only prunes destroyed entries; new children are added through AddElement.
		/// </summary>
		private void OnTransformChildrenChanged()
		{
			for (int i = childs.Count - 1; i >= 0; i--)
			{
				if (!childs[i])
				{
					childs.RemoveAt(i);
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// With focus mode None there is no focus to restore on re-enable, so the remembered
			// element is dropped.
			if (controllerFocusMode == ControllerFocusMode.None)
			{
				currentFocusElement = null;
			}
		}

		public override bool SetFocus(FocusElement focusElement)
		{
			if (!base.SetFocus(focusElement))
			{
				return false;
			}
			// Scrolling is deferred to LateUpdate; several calls in one frame scroll only to the
			// last target.
			if (keepInScreen && focusElement)
			{
				focusDirty = true;
				focusTarget = focusElement;
			}
			return true;
		}

		private bool focusDirty;
		private FocusElement focusTarget;
		private void LateUpdate()
		{
			if (focusDirty)
			{
				focusDirty = false;
				if (!this.focusTarget)
				{
					return;
				}
				// The field is cleared before the scroll so that each request is handled once.
				FocusElement focusTarget = this.focusTarget;
				this.focusTarget = null;
				if (CustomScrollFocus != null)
				{
					CustomScrollFocus(focusTarget);
				}
				else if (autoFindScrollRect)
				{
					Transform t = focusTarget.transform.parent;
					// If the parent is null, the previous cache is kept as it is.
					if (t != lastElementParent && t)
					{
						usedScrollRect = t.GetComponentInParent<ScrollRect>();
						lastElementParent = t;
					}
					if (usedScrollRect)
					{
						usedScrollRect.Focus(focusTarget.FocusTransform, true, true, new Vector2(20f, 20f));
					}
				}
				else if (scrollRect)
				{
					scrollRect.Focus(focusTarget.FocusTransform, true, true, new Vector2(20f, 20f));
				}
			}
		}

		protected override void OnInitController()
		{
			// Without input control no axis binding is created, so directional input does not
			// reach OnTrigger.
			if (!enableInputControl)
			{
				return;
			}
			axisDirectionHandle = this.ReqActionBind<AxisAB>(true);
			axisDirectionHandle.ActionBind.Init(keyConfig);
			// 方向类型根据导航模式设置,用于驱动方向触发
			if (autoCheckDirectionType)
			{
				// Free and any unlisted mode check all directions; Horizontal and Vertical check
				// only their axis.
				axisDirectionHandle.ActionBind.SetCheckDirectionType(controllerNavMode switch
				{
					(ControllerNavMode.Free) => InputNs.ActionBindNs.CheckDirectionType.Full,
					(ControllerNavMode.Horizontal) => InputNs.ActionBindNs.CheckDirectionType.Horizontal,
					(ControllerNavMode.Vertical) => InputNs.ActionBindNs.CheckDirectionType.Vertical,
					_ => InputNs.ActionBindNs.CheckDirectionType.Full,
				});
			}
			axisDirectionHandle.ActionBind.SetCallback(OnTrigger);
		}
		protected override void OnEnableController()
		{
			base.OnEnableController();
			// The actual focus happens in the next Update, driven by controllerFocusMode.
			enableInputControlDirty = true;
		}
		protected override void OnDisableController()
		{
			// Cleared before the base call so that a pending post-enable focus cannot run after
			// the controller is disabled.
			enableInputControlDirty = false;
			base.OnDisableController();
		}

		protected override void AddElement(FocusElement focusElement)
		{
			if (!focusElement)
			{
				return;
			}
			// Dirty is set even for a duplicate, so the next Update still sorts and rechecks
			// focus; NotifyChildChanged runs only for a newly added element.
			childDirty = true;
			bool alreadyHave = false;
			// The backward loop lets RemoveAt drop destroyed entries without skipping the entry
			// that shifts down.
			for (int i = childs.Count - 1; i >= 0; i--)
			{
				if (!childs[i])
				{
					childs.RemoveAt(i);
					continue;
				}
				if (childs[i] == focusElement)
				{
					alreadyHave = true;
				}
			}
			if (alreadyHave)
			{
				return;
			}
			childs.Add(focusElement);
			NotifyChildChanged();
		}

		/// <summary>
		/// Acts only while enabled, when the current element is missing or not active and
		/// interactable, and when there is at least one child; the old element is unset first, then
		/// the first usable child is focused.
		/// </summary>
		private void CheckReFocus()
		{
			if (isEnabled)
			{
				if (currentFocusElement == null || !currentFocusElement.IsActiveAndInteractable())
				{
					if (childs.Count > 0)
					{
						if (currentFocusElement)
						{
							FocusElement focusElement = currentFocusElement;
							currentFocusElement = null;
							UnsetFocus(focusElement);
						}
						FocusFirst();
					}
				}
			}
		}

		/// <summary>
		/// Order matters: an unusable focus is dropped first, then list changes are sorted and
		/// checked, then the post-enable focus runs on the cleaned list.
		/// </summary>
		private void Update()
		{
			if (currentFocusElement && !currentFocusElement.IsActiveAndInteractable())
			{
				FocusElement focusElement = currentFocusElement;
				currentFocusElement = null;
				FocusManager.Instance.UnsetFocus(focusElement.gameObject);
			}
			if (childDirty)
			{
				childDirty = false;
				childs.RemoveAll(t => !t);
				if (childs.Count > 1)
				{
					SortChilds();
				}

				// When the post-enable focus is pending, the block below chooses the focus, so
				// refocusing here would be redundant.
				if (!enableInputControlDirty)
				{
					CheckReFocus();
				}
			}
			if (enableInputControlDirty)
			{
				enableInputControlDirty = false;
				// 执行开启控制后的聚焦
				switch (controllerFocusMode)
				{
					case ControllerFocusMode.None:
						break;
					case ControllerFocusMode.KeepOrFirst:
					case ControllerFocusMode.KeepLast:
						// Both keep modes try the current element and fall back to the first;
						// NavigationTo returns false for null, so a container with no previous
						// focus starts at the first element.
						if (!NavigationTo(currentFocusElement))
						{
							FocusFirst();
						}

						break;
					case ControllerFocusMode.First:
						FocusFirst();
						break;
					case ControllerFocusMode.Last:
						FocusLast();
						break;
				}
			}

		}

		/// <summary>
		/// Sorts by hierarchy index relative to this transform; a list of one or zero entries is
		/// not sorted by Update.
		/// </summary>
		protected virtual void SortChilds()
		{
			if (focusElementHierarchyIndexComparer == null)
			{
				focusElementHierarchyIndexComparer = new FocusElementHierarchyIndexComparer(transform);
			}
			childs.Sort(focusElementHierarchyIndexComparer);
		}

		/// <summary>
		/// Removes the target and any destroyed entries; if the target was not in the list, nothing
		/// is notified or unset, even when destroyed entries were swept.
		/// </summary>
		protected override void RemoveElement(FocusElement focusElement)
		{
			bool wasRemoved = false;
			for (int i = childs.Count - 1; i >= 0; i--)
			{
				if (childs[i] == focusElement)
				{
					childs.RemoveAt(i);
					wasRemoved = true;
					childDirty = true;
					continue;
				}
				if (!childs[i])
				{
					childs.RemoveAt(i);
					childDirty = true;
				}
			}
			if (!wasRemoved)
			{
				return;
			}
			if (focusElement == currentFocusElement)
			{
				currentFocusElement = null;
			}
			NotifyChildChanged();
			UnsetFocus(focusElement);
		}

		private void RemoveUnavailableElements()
		{
			// Iterates backwards so that each RemoveAt leaves the indices still to be visited
			// unchanged.
			for (int i = childs.Count - 1; i >= 0; i--)
			{
				if (!childs[i])
				{
					childs.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Returns false when no candidate exists, and also when the hierarchy fallback returns an
		/// element missing from childs, because IndexOf then yields -1.
		/// </summary>
		protected override bool FocusFirst()
		{
			FocusElement focusElement = FindFirstFocusElement();
			if (focusElement)
			{
				return NavigationTo(focusElement);
			}
			return false;
		}

		protected override bool FocusLast()
		{
			FocusElement focusElement = FindLastFocusElement();
			if (focusElement)
			{
				return NavigationTo(focusElement);
			}
			return false;
		}

		protected override bool FocusTarget(FocusElement focusElement)
		{
			return NavigationTo(focusElement);
		}

		/// <summary>
		/// Vertical maps to up and Horizontal to left, while Free does nothing; the return value is
		/// false regardless of whether a move happened.
		/// </summary>
		public override bool SelectPrevious()
		{
			switch (controllerNavMode)
			{
				case ControllerNavMode.Vertical:
					NavigateTo(Vector2.up, false);
					break;
				case ControllerNavMode.Horizontal:
					NavigateTo(Vector2.left, false);
					break;
			}
			return false;
		}

		/// <summary>
		/// Vertical maps to down and Horizontal to right; Free logs an error.
		/// </summary>
		public override bool SelectNext()
		{
			switch (controllerNavMode)
			{
				case ControllerNavMode.Vertical:
					NavigateTo(Vector2.down, false);
					break;
				case ControllerNavMode.Horizontal:
					NavigateTo(Vector2.right, false);
					break;
				default:
					Debug.LogError("free mode not supported");
					break;
			}
			return false;
		}

		/// <summary>
		/// 根据当前选中元素和方向获取下一个元素进行聚焦
		/// </summary>
		/// <param name="dir">导航方向</param>
		/// <param name="visibleOnly">是否只查找可见的元素</param>
		/// <param name="visibleRect">可见范围,只有在 visibleOnly 是true的时候才生效</param>
		/// <returns>是否聚焦到下一个元素</returns>
		public bool NavigationTo(Vector2 dir, bool visibleOnly, Rect visibleRect)
		{
			// With no current element, the EventSystem's selection is adopted when it is a
			// registered child; otherwise FocusFirst runs and false is returned even if that focus
			// succeeded.
			if (currentFocusElement == null)
			{
				// 无当前元素则尝试聚焦 EventSystem 当前选中的元素
				if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.TryGetComponent(out FocusElement focusElement))
				{
					int index = childs.IndexOf(focusElement);
					if (CheckAndActive(index))
					{
						return true;
					}
				}
				FocusFirst();
				return false;
			}

			FocusElement targetFocusElement = null;
			// 是否只使用可见的元素查找
			FocusElement.CheckVisibleOnly = visibleOnly;
			FocusElement.VisibleRect = visibleRect;
			if (CustomFindFocusElement != null)
			{
				targetFocusElement = CustomFindFocusElement(dir, currentFocusElement, DefaultFindFocusElement);
			}
			else
			{
				targetFocusElement = DefaultFindFocusElement(dir, currentFocusElement);
			}
			FocusElement.CheckVisibleOnly = false;
			return NavigationTo(targetFocusElement);
		}

		/// <summary>
		/// Falls through to null for a direction GetDirection does not map to these four, and
		/// NavigationTo then returns false.
		/// </summary>
		private FocusElement DefaultFindFocusElement(Vector2 dir, FocusElement currentFocusElement)
		{
			switch (GetDirection(dir))
			{
				case InputNs.ActionBindNs.DirectionType.Left:
					return currentFocusElement.FindFocusElementOnLeft(dir);
				case InputNs.ActionBindNs.DirectionType.Up:
					return currentFocusElement.FindFocusElementOnUp(dir);
				case InputNs.ActionBindNs.DirectionType.Right:
					return currentFocusElement.FindFocusElementOnRight(dir);
				case InputNs.ActionBindNs.DirectionType.Down:
					return currentFocusElement.FindFocusElementOnDown(dir);
			}
			return null;
		}

		private void OnTrigger(InputNs.ActionBindNs.AxisEventArgs eventargs)
		{
			NavigateTo(eventargs.Value, true);
		}

		/// <summary>
		/// If there is no current focus, this focuses the first element. Otherwise the search is
		/// limited to the viewport's world rect only when keepInScreen is on, a ScrollRect is found
		/// and the focused element's world rect does not overlap that viewport.
		/// </summary>
		public override bool TryNavigateTo(Vector2 dir)
		{
			if (currentFocusElement)
			{
				bool useRangeCheck = false;
				Rect scrollRectVisibleRect = new Rect();
				if (keepInScreen)
				{
					var _disableInteractionScrollRect = scrollRect;
					if (autoFindScrollRect)
					{
						var element = currentFocusElement.transform.parent;
						// An element without a parent clears the cache, so no ScrollRect is used.
						if (!element)
						{
							usedScrollRect = null;
							lastElementParent = null;
						}
						else if (element != lastElementParent)
						{
							usedScrollRect = element.GetComponentInParent<ScrollRect>();
							lastElementParent = element;
						}
						_disableInteractionScrollRect = usedScrollRect;
					}
					if (_disableInteractionScrollRect != null)
					{
						var guiRect = currentFocusElement.FocusTransform.GetWorldRect();
						var viewport = _disableInteractionScrollRect.viewport;
						var scrollRectRect = viewport.GetWorldRect();
						bool intersect = scrollRectRect.Overlaps(guiRect);
						if (!intersect)
						{
							useRangeCheck = true;
							scrollRectVisibleRect = scrollRectRect;
						}
					}
				}
				switch (controllerNavMode)
				{
					case ControllerNavMode.Free:
						return NavigationTo(dir, useRangeCheck, scrollRectVisibleRect);
					case ControllerNavMode.Vertical:
						{
							var direction = GetDirection(dir);
							// Wrapping: with three children and childs[2] focused, Down calls
							// FocusFirst and targets childs[0]; Up on childs[0] targets the last
							// child.
							if (loopSelection && childs.Count > 0)
							{
								if (direction == DirectionType.Up && childs[0] == currentFocusElement)
								{
									return FocusLast();
								}
								else if (direction == DirectionType.Down && childs[childs.Count - 1] == currentFocusElement)
								{
									return FocusFirst();
								}
							}
							// Input on the other axis becomes Vector2.zero.
							return NavigationTo(direction switch
							{
								DirectionType.Up => Vector2.up,
								DirectionType.Down => Vector2.down,
								_ => Vector2.zero,
							},
							useRangeCheck, scrollRectVisibleRect);
						}
					case ControllerNavMode.Horizontal:
						{
							var direction = GetDirection(dir);
							if (loopSelection && childs.Count > 0)
							{
								if (direction == DirectionType.Left && childs[0] == currentFocusElement)
								{
									return FocusLast();
								}
								else if (direction == DirectionType.Right && childs[childs.Count - 1] == currentFocusElement)
								{
									return FocusFirst();
								}
							}
							return NavigationTo(direction switch
							{
								DirectionType.Left => Vector2.left,
								DirectionType.Right => Vector2.right,
								_ => Vector2.zero,
							},
							useRangeCheck, scrollRectVisibleRect);
						}
					default:
						return false;
				}
			}
			else
			{
				return FocusFirst();
			}
		}

		protected bool NavigationTo(FocusElement focusElement)
		{
			// An element is accepted only if it is active and either interactable or allowed to
			// take focus while noninteractable, and only if it is registered in childs.
			if (focusElement != null && focusElement.IsActive())
			{
				if (focusElement.IsInteractable() || focusElement.CanFocusInNoninteractable)
				{
					int index = childs.IndexOf(focusElement);
					return CheckAndActive(index);
				}
			}
			return false;
		}

		protected bool CheckAndActive(int index)
		{
			// Rejects -1 from IndexOf, so an unregistered element is never focused.
			if (index < 0 || index >= childs.Count)
			{
				return false;
			}
			SetFocus(childs[index]);
			return true;
		}

		private FocusElement FindFirstFocusElement()
		{
			FocusElement reselectTarget = null;
			// Forward scan; destroyed entries are removed and i is decremented so that the entry
			// shifted into that slot is checked.
			for (int i = 0; i < childs.Count; i++)
			{
				var element = childs[i];
				if (!element)
				{
					childs.RemoveAt(i);
					i--;
				}
				else
				{
					if (element.IsActive())
					{
						if (element.IsInteractable() || element.CanFocusInNoninteractable)
						{
							reselectTarget = element;
							break;
						}
					}
				}
			}
			if (reselectTarget == null)
			{
				// Fallback uses a pooled list returned when the scope ends, and picks the first
				// FocusElement in the hierarchy whose container is this, without checking whether
				// it is active or interactable.
				using var scope = CollectionPool.GetCollectionScope(out List<FocusElement> focusElements);
				transform.GetComponentsInChildren(focusElements);
				foreach (var focusElement in focusElements)
				{
					if (focusElement.transform.GetFocusElementContainer() == this)
					{
						reselectTarget = focusElement;
						break;
					}
				}
			}

			return reselectTarget;
		}

		private FocusElement FindLastFocusElement()
		{
			FocusElement reselectTarget = null;
			// Backward scan; removing at i does not affect the lower indices still to be visited.
			for (int i = childs.Count - 1; i >= 0; i--)
			{
				var element = childs[i];
				if (!element)
				{
					childs.RemoveAt(i);
				}
				else
				{
					if (element.IsActive())
					{
						if (element.IsInteractable() || element.CanFocusInNoninteractable)
						{
							reselectTarget = element;
							break;
						}
					}
				}
			}
			if (reselectTarget == null)
			{
				// The fallback is the first active FocusElement found in the hierarchy, not the
				// last, and it is not filtered by container.
				reselectTarget = transform.GetComponentInChildren<FocusElement>();
			}

			return reselectTarget;
		}
	}
}
