/*
 * Holds the focused element of one focus sub-container and moves focus either inside the container
 * through TryNavigateTo or across levels into a neighbouring container. NavigateTo first tries
 * in-container navigation. If that fails and crossing levels is allowed, it searches along the
 * input direction for an element whose container passes CheckCanCrossLevelNavigate, then passes it
 * to CrossLevelNavigate. A cross-level move takes FocusManager's focus-change lock, pops the
 * current sub-container when the target is at the same or a shallower depth, pushes the target's
 * sub-container, and only then selects the target, with two-frame delays between steps;
 * SelectCrossLevelTarget releases the lock. SetFocus records the new element and, by select mode,
 * hands it to FocusManager or sends pointer enter, exit or click events to it.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UtilitiesNs;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// Subclasses store the elements and implement FocusFirst, FocusLast, FocusTarget, SelectNext
    /// and SelectPrevious. This base class holds the navigation and select settings and does the
    /// cross-level moves and focus dispatch.
    /// </summary>
    public abstract class FocusElementContainer : FocusController, IFocusElementContainer, IFocusElement, IFocusContainerElement, IFocusElementContainerController, IOverwriteFocusCursorMode
    {
        /// <summary>
        /// Raised at the end of SetFocus with the element that was passed in, which may be null. It
        /// is not raised when Focus mode returns early because the container is disabled. It is
        /// cleared in OnDestroy.
        /// </summary>
        public event Action<FocusElement> OnSetFocus;

        [UnityEngine.SerializeField]
        protected ControllerFocusMode controllerFocusMode;
        /// <summary>
        /// 控制器聚焦模式
        /// </summary>
        public ControllerFocusMode ControllerFocusMode
        {
            get => controllerFocusMode;
            set => controllerFocusMode = value;
        }

        [UnityEngine.SerializeField]
        protected ControllerSelectMode controllerSelectMode;
        /// <summary>
        /// 控制器选中模式
        /// </summary>
        public ControllerSelectMode ControllerSelectMode
        {
            get => controllerSelectMode;
            set => controllerSelectMode = value;
        }

        [UnityEngine.SerializeField]
        protected ControllerNavMode controllerNavMode;
        /// <summary>
        /// 控制器导航模式
        /// </summary>
        public ControllerNavMode ControllerNavMode
        {
            get => controllerNavMode;
            set => controllerNavMode = value;
        }

        [UnityEngine.SerializeField]
        protected CrossLevelNavigation crossLevelNavigation;
        /// <summary>
        /// 跨层级的导航设置
        /// </summary>
        public ref CrossLevelNavigation CrossLevelNavigation => ref crossLevelNavigation;

        /// <summary>
        /// 跨层级导航设置
        /// </summary>
        public CrossLevelNavigateOptions CrossLevelNavigateOptions
        {
            get
            {
                // Built on first access from the sub-container and the navigation settings, then
                // cached until OnDestroy releases it. NavigateTo creates it the same way if it is
                // still null.
                return crossLevelNavigateOptions ?? (crossLevelNavigateOptions = new CrossLevelNavigateOptions(focusSubContainer, crossLevelNavigation));
            }
        }

        protected virtual bool SupportNavMode => true;
        protected virtual bool SupportCrossLevelNavMode => true;

        /// <summary>
        /// Gives true only when navigation is supported and the nav mode is not None.
        /// </summary>
        protected virtual bool SupportLoopSelection => SupportNavMode && controllerNavMode != ControllerNavMode.None;
        /// <summary>
        /// 允许循环选中
        /// </summary>
        public bool LoopSelection
        {
            get => loopSelection;
            set => loopSelection = value;
        }

        [UnityEngine.SerializeField]
        protected bool loopSelection;
        /// <summary>
        /// 当前聚焦元素
        /// </summary>
        public FocusElement CurrentFocusElement => currentFocusElement;
        /// <summary>
        /// SetFocus assigns this before it checks the select mode. So in Focus mode the element
        /// changes even when SetFocus returns false because the container is disabled.
        /// </summary>
        protected FocusElement currentFocusElement;
        protected CrossLevelNavigateOptions crossLevelNavigateOptions;
        /// <summary>
        /// Built once, on the first cross-level search, and reused so later searches do not
        /// allocate a new closure. It ignores its vector argument and filters only by the element.
        /// </summary>
        protected Func<Vector3, FocusElement, bool> canNavigateFunc;
        /// <summary>
        /// 是启用控制
        /// </summary>
        public bool EnableInputControl
        {
            get => enableInputControl;
            set => enableInputControl = value;
        }

        [UnityEngine.SerializeField]
        protected bool enableInputControl = true;

        public event Action OnChildChanged;

        protected void NotifyChildChanged()
        {
            OnChildChanged?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Drops all subscribers and releases the cached options, so nothing outside is reached
            // through this destroyed component.
            OnChildChanged = null;
            OnSetFocus = null;
            crossLevelNavigateOptions?.Release();
            crossLevelNavigateOptions = null;
            currentFocusElement = null;
        }

        /// <summary>
        /// 导航选中
        /// </summary>
        public bool NavigateTo(Vector2 dir, bool allowCrossLevel = false)
        {
            // The lock is held while a cross-level move is pending across frames. Refusing here
            // stops a second input from starting another pop and push before the first completes.
            if (Singleton<FocusManager>.Instance.FocusChangeLock.IsLocked)
            {
                return false;
            }

            // The base TryNavigateTo always returns false, so in-container navigation exists only
            // in subclasses that override it.
            if (TryNavigateTo(dir))
            {
                return true;
            }

            // 跨层级
            if (!allowCrossLevel || !SupportCrossLevelNavMode || crossLevelNavigation.CrossLevelNavMode == CrossLevelNavMode.None)
            {
                return false;
            }

            // 初始化
            if (crossLevelNavigateOptions == null)
            {
                crossLevelNavigateOptions = new CrossLevelNavigateOptions(focusSubContainer, crossLevelNavigation);
            }

            // 是否允许跨层级导航
            if (!crossLevelNavigateOptions.AllowNavigate)
            {
                // UnableToFocus reports the failure to FocusManager only in the Focus and
                // Focus_Click select modes; other modes just return false.
                UnableToFocus(dir);
                return false;
            }

            // 导航起点
            Transform from;
            // The start point falls back in this order: NavTransform, FocusTransform, the
            // element's own transform, and the container's transform when nothing is focused.
            // Unity's bool conversion also treats destroyed objects as missing.
            if (!currentFocusElement)
            {
                from = transform;
            }
            else
            {
                if (!currentFocusElement.NavTransform)
                {
                    from = currentFocusElement.FocusTransform ? currentFocusElement.FocusTransform : currentFocusElement.transform;
                }
                else
                {
                    from = currentFocusElement.NavTransform;
                }
            }

            // 寻找起点相对应加持于跨层级规则上的交点元素
            if (canNavigateFunc == null)
            {
                canNavigateFunc = (v, element) =>
                {
                    return CheckCanCrossLevelNavigate(element);
                };
            }

            // The 2D direction becomes a Vector3 with z = 0 and is rotated by the start
            // transform's rotation, so it is read in that transform's local frame. For example,
            // (1, 0) under a 90° rotation about z becomes (0, 1, 0).
            var element = FocusElement.FindFocusElement(from, false, canNavigateFunc, from.rotation * dir);

            // 开始跨层级导航
            if (element == null)
            {
                UnableToFocus(dir);
                return false;
            }

            // 跨层级选中
            if (CrossLevelNavigate(element))
            {
                return true;
            }

            // 选中失败
            UnableToFocus(dir);
            return false;
        }

        /// <summary>
        /// 检查目标元素是否能跨层级导航
        /// </summary>
        protected virtual bool CheckCanCrossLevelNavigate(FocusElement check)
        {
            // Rejections, in order: no sub-container, destroyed objects, a different root
            // container, a target that is not a FocusElementContainer, the container itself, input
            // control off, no cross-level support, a depth gap above one, and options that forbid
            // navigation.
            var targetFocusElementContainer = check?.FocusElementContainer;
            var targetSubContainer = targetFocusElementContainer?.FocusSubContainer;
            if (targetSubContainer == null)
            {
                return false;
            }

            if (targetSubContainer.IsNull() || targetFocusElementContainer.IsNull())
            {
                return false;
            }

            var navigateOptions = CrossLevelNavigateOptions;
            if (targetSubContainer.Root != navigateOptions.Root)
            {
                return false;
            }

            FocusElementContainer targetContainer = targetFocusElementContainer as FocusElementContainer;
            if (targetContainer == null)
            {
                return false;
            }

            // The Unity bool check catches a destroyed component that the `as` cast above still
            // returned.
            if (!targetContainer || this == targetContainer)
            {
                return false;
            }

            if (!targetContainer.EnableInputControl)
            {
                return false;
            }

            if (!targetContainer.SupportCrossLevelNavMode)
            {
                return false;
            }

            int depth = focusSubContainer.Depth;
            // Only adjacent or equal depths pass. From depth 2, targets at depths 1, 2 and 3 are
            // allowed, and depth 4 is rejected.
            if (Mathf.Abs(targetSubContainer.Depth - depth) > 1)
            {
                return false;
            }

            var navigateOptions2 = targetContainer.CrossLevelNavigateOptions;
            if (!navigateOptions2.AllowNavigate)
            {
                return false;
            }

            // When the two containers use different option holders, both holders must allow
            // navigation and the source holder must accept the target. This container's own
            // options are checked as well in either case.
            if (!ReferenceEquals(navigateOptions.CrossLevelNavigateOptionsHolder, navigateOptions2.CrossLevelNavigateOptionsHolder))
            {
                if (navigateOptions.CrossLevelNavigateOptionsHolder?.CrossLevelNavigateOptions is not { AllowNavigate: true } leftOpt)
                {
                    return false;
                }

                if (navigateOptions2.CrossLevelNavigateOptionsHolder?.CrossLevelNavigateOptions is not { AllowNavigate: true } rightOpt)
                {
                    return false;
                }

                if (!leftOpt.Check(targetContainer))
                {
                    return false;
                }
            }

            if (!navigateOptions.Check(targetContainer))
            {
                return false;
            }

            return true;
        }

        protected override void RefreshKeyDisplay()
        {
            // With input control off, the key display is left as it is.
            if (!enableInputControl)
            {
                return;
            }

            base.RefreshKeyDisplay();
        }

        /// <summary>
        /// 尝试方向选中
        /// </summary>
        public virtual bool TryNavigateTo(Vector2 dir)
        {
            return false;
        }

        /// <summary>
        /// 跨层级导航
        /// </summary>
        /// <param name="toElement">至元素</param>
        public virtual bool CrossLevelNavigate(FocusElement toElement)
        {
            // These early returns happen before the lock is taken, so a rejected target leaves
            // navigation unlocked.
            if (!toElement)
            {
                return false;
            }

            if (toElement.FocusElementContainer == null || toElement.FocusElementContainer.FocusSubContainer == null)
            {
                return false;
            }

            // Released only in SelectCrossLevelTarget, after the delayed pop and push steps have
            // run.
            Singleton<FocusManager>.Instance.FocusChangeLock.Lock(this);

            int currentDepth = focusSubContainer.Depth;
            int toDepth = toElement.FocusElementContainer.FocusSubContainer.Depth;
            // For example, from depth 2 to a target at depth 2 or 1, the current sub-container is
            // popped first. From depth 1 to depth 2, the target is pushed directly. The pop
            // happens only when the current sub-container is a concrete FocusSubContainer.
            bool depthEquals = currentDepth >= toDepth; // 深度相同为同级别 大于则为从深到浅 这两种情况需要先pop一级
            if (depthEquals && focusSubContainer is FocusSubContainer sub)
            {
                // Pop && Push 过程延迟 延迟目的 Pop之后过程中元素的改变会使寻找元素过程发生变化
                Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () => PushCrossLevelTarget(toElement), TimerScope.Global);

                // The delayed push is scheduled before Pop runs, so it fires two frames after this
                // pop.
                sub.Pop();
            }
            else
            {
                PushCrossLevelTarget(toElement);
            }

            return true;
        }

        private void PushCrossLevelTarget(FocusElement toElement)
        {
            // When the target has a concrete sub-container, selection waits two frames after its
            // Push. With a pop before it, input to selection takes four frames. Without one,
            // selection happens immediately.
            if (toElement.FocusElementContainer.FocusSubContainer is FocusSubContainer targetSub)
            {
                Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () => SelectCrossLevelTarget(toElement), TimerScope.Global);
                targetSub.Push();
                return;
            }

            SelectCrossLevelTarget(toElement);
        }

        private void SelectCrossLevelTarget(FocusElement toElement)
        {
            // The lock is released first, before any selection is made, whatever the select mode
            // turns out to be.
            Singleton<FocusManager>.Instance.FocusChangeLock.Unlock(this);
            FocusElementContainer focusElementContainer = toElement.FocusElementContainer as FocusElementContainer;
            if (focusElementContainer != null)
            {
                // The target container's own select mode decides what receives focus. Modes not
                // listed here leave focus unchanged, apart from the unlock above.
                switch (focusElementContainer.crossLevelNavigation.CrossLevelNavSelectMode)
                {
                    case CrossLevelNavSelectMode.Auto:
                        focusElementContainer.SetFocus(toElement);
                        return;
                    // 导航它的第一个
                    case CrossLevelNavSelectMode.First:
                        focusElementContainer.FocusFirst();
                        return;
                    case CrossLevelNavSelectMode.Last:
                        focusElementContainer.FocusLast();
                        return;
                    case CrossLevelNavSelectMode.Custom:
                        bool found = false;
                        var customFocusList = focusElementContainer.crossLevelNavigation.CustomFocusElements;
                        // The first entry that is non-null, active and interactable wins. If the
                        // list is empty or nothing qualifies, the found element is used.
                        if (customFocusList is { Length: > 0 })
                        {
                            foreach (var customFe in customFocusList)
                            {
                                if (customFe == null)
                                    continue;
                                if (customFe.IsActiveAndInteractable())
                                {
                                    focusElementContainer.SetFocus(customFe);
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            focusElementContainer.SetFocus(toElement);
                        }

                        return;
                }
            }
        }

        /// <summary>
        /// 设置聚焦元素
        /// </summary>
        public virtual bool SetFocus(FocusElement focusElement)
        {
            // The previous element is kept so the Select modes can send it a pointer exit.
            FocusElement old = currentFocusElement;
            currentFocusElement = focusElement;
            switch (controllerSelectMode)
            {
                case ControllerSelectMode.Focus:
                {
                    if (!isEnabled)
                    {
                        return false;
                    }

                    ToFocus(focusElement);
                    break;
                }
                case ControllerSelectMode.Select:
                {
                    // The Select modes build a fresh PointerEventData on EventSystem.current for
                    // each call. The exit goes to the old element before the enter goes to the new
                    // one.
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                    if (old != null)
                    {
                        ExecuteEvents.Execute(old.gameObject, pointerEventData, ExecuteEvents.pointerExitHandler);
                    }

                    if (currentFocusElement != null)
                    {
                        ExecuteEvents.Execute(currentFocusElement.gameObject, pointerEventData, ExecuteEvents.pointerEnterHandler);
                    }

                    break;
                }
                case ControllerSelectMode.Click:
                {
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                    if (currentFocusElement != null)
                    {
                        ExecuteEvents.Execute(currentFocusElement.gameObject, pointerEventData, ExecuteEvents.pointerClickHandler);
                    }

                    break;
                }
                case ControllerSelectMode.Focus_Click:
                {
                    // Unlike Focus mode, a disabled container still sends the click; only the
                    // FocusManager focus is skipped.
                    if (isEnabled) ToFocus(focusElement);
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                    if (currentFocusElement != null)
                    {
                        ExecuteEvents.Execute(currentFocusElement.gameObject, pointerEventData, ExecuteEvents.pointerClickHandler);
                    }

                    break;
                }
                case ControllerSelectMode.Select_Click:
                {
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                    if (old != null)
                    {
                        ExecuteEvents.Execute(old.gameObject, pointerEventData, ExecuteEvents.pointerExitHandler);
                    }

                    if (currentFocusElement != null)
                    {
                        ExecuteEvents.Execute(currentFocusElement.gameObject, pointerEventData, ExecuteEvents.pointerEnterHandler);
                    }

                    if (currentFocusElement != null)
                    {
                        ExecuteEvents.Execute(currentFocusElement.gameObject, pointerEventData, ExecuteEvents.pointerClickHandler);
                    }

                    break;
                }
            }

            OnSetFocus?.Invoke(focusElement);
            return true;
        }

        /// <summary>
        /// Only the Focus modes clear focus in FocusManager; the pointer-event modes do nothing
        /// here.
        /// </summary>
        protected void UnsetFocus(FocusElement focusElement)
        {
            if (!focusElement)
            {
                return;
            }

            switch (controllerSelectMode)
            {
                case ControllerSelectMode.Focus:
                    Singleton<FocusManager>.Instance.UnsetFocus(focusElement.gameObject);
                    break;
                case ControllerSelectMode.Focus_Click:
                    Singleton<FocusManager>.Instance.UnsetFocus(focusElement.gameObject);
                    break;
            }
        }

        /// <summary>
        /// 聚焦元素
        /// </summary>
        public void ToFocus(FocusElement focusElement)
        {
            // Does nothing when no FocusManager instance exists.
            if (Singleton<FocusManager>.HasInstance)
            {
                Singleton<FocusManager>.Instance.SetFocus(focusSubContainer, this, focusElement);
            }
        }

        public void UnableToFocus(Vector2 dir)
        {
            switch (controllerSelectMode)
            {
                case ControllerSelectMode.Focus:
                    if (Singleton<FocusManager>.HasInstance)
                    {
                        Singleton<FocusManager>.Instance.UnableToFocus(focusSubContainer, this, dir);
                    }

                    break;
                case ControllerSelectMode.Focus_Click:
                    if (Singleton<FocusManager>.HasInstance)
                    {
                        Singleton<FocusManager>.Instance.UnableToFocus(focusSubContainer, this, dir);
                    }

                    break;
            }
        }

        #region IFocusSubContainer

        public IFocusSubContainer FocusSubContainer => focusSubContainer;

        #endregion

        #region IFocusElementContainer

        void IFocusElementContainer.AddElement(FocusElement focusElement)
        {
            AddElement(focusElement);
        }

        void IFocusElementContainer.RemoveElement(FocusElement focusElement)
        {
            RemoveElement(focusElement);
        }

        protected abstract void AddElement(FocusElement focusElement);
        protected abstract void RemoveElement(FocusElement focusElement);

        #endregion

        #region IController

        public abstract bool HasInteractableElement { get; }

        protected abstract bool FocusFirst();
        protected abstract bool FocusLast();
        protected abstract bool FocusTarget(FocusElement focusElement);

        bool IFocusElementContainerController.FocusFirst()
        {
            return FocusFirst();
        }

        bool IFocusElementContainerController.FocusLast()
        {
            return FocusLast();
        }

        /// <summary>
        /// Tries the subclass's in-container focus first. If that fails, it falls back to a
        /// cross-level move to the element's container.
        /// </summary>
        bool IFocusElementContainerController.FocusTarget(FocusElement focusElement)
        {
            if (FocusTarget(focusElement))
                return true;

            if (CrossLevelNavigate(focusElement))
                return true;

            return false;
        }

        public abstract bool SelectPrevious();

        public abstract bool SelectNext();

        #endregion

        #region 方法

        /// <summary>
        /// A zero vector gives None. Ties go to the horizontal axis: (1, 1) gives Right and (-1, 1)
        /// gives Left, while (0.2, -0.5) gives Down because |y| is greater.
        /// </summary>
        public static ProjectSchoolNs.InputNs.ActionBindNs.DirectionType GetDirection(Vector2 value)
        {
            if (Mathf.Approximately(value.x, value.y) && Mathf.Approximately(value.x, 0))
            {
                return ProjectSchoolNs.InputNs.ActionBindNs.DirectionType.None;
            }

            float absValueX = Mathf.Abs(value.x);
            float absValueY = Mathf.Abs(value.y);

            if (absValueX >= absValueY)
            {
                if (value.x > 0)
                {
                    return ProjectSchoolNs.InputNs.ActionBindNs.DirectionType.Right;
                }
                else
                {
                    return ProjectSchoolNs.InputNs.ActionBindNs.DirectionType.Left;
                }
            }
            else
            {
                if (value.y > 0)
                {
                    return ProjectSchoolNs.InputNs.ActionBindNs.DirectionType.Up;
                }
                else
                {
                    return ProjectSchoolNs.InputNs.ActionBindNs.DirectionType.Down;
                }
            }
        }

        #endregion

        /// <summary>
        /// 覆写的焦点方式
        /// </summary>
        public bool OverwriteCursorMode
        {
            get => overwriteCursorMode;
            set => overwriteCursorMode = value;
        }

        [SerializeField]
        protected bool overwriteCursorMode;

        /// <summary>
        /// 焦点方式
        /// </summary>
        public FocusCursorMode CursorMode
        {
            get => cursorMode;
            set => cursorMode = value;
        }

        [SerializeField]
        protected FocusCursorMode cursorMode;

        /// <summary>
        /// The interface reports whether this container overrides the focus cursor mode, and which
        /// mode it uses.
        /// </summary>
        bool IOverwriteFocusCursorMode.Overwrite => overwriteCursorMode;
        FocusCursorMode IOverwriteFocusCursorMode.FocusCursorMode => cursorMode;
    }
}
