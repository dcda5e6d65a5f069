/*
 * Manages gamepad-style focus for the UI. Containers are registered into six priority layers.
 * RefreshActiveFocusContainers picks the winning set, deactivates dropped containers at once and
 * queues new ones. On each frame OnUpdate activates the queued containers, then, while a dirty
 * flag is set, enables or disables each container's focus controllers by device mask and by the
 * current entry of the container's sub-container stack. Device changes come in through the
 * InputDeviceType setter and are held back while deviceChangeLock is locked. Init must run first:
 * it fills the layer array and creates the cursor UI and display config that the device and focus
 * paths use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Sirenix.Utilities;
using Sirenix.OdinInspector;
using UnityEngine.InputSystem.UI;
using Application = UnityEngine.Device.Application;
using Component = UnityEngine.Component;
using Object = UnityEngine.Object;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// Created through the Singleton base and set up by the manager system calling InitAsync; until
    /// then the layer array holds nulls and IsEnableGamePad is false.
    /// </summary>
    public class FocusManager : Singleton<FocusManager>, IManager
    {
        #region 字段

        #region 目标

        /// <summary>
        /// Holds the most recently requested focus target, recorded even when not in focus mode, so
        /// ForceSetInputDeviceType can re-apply it after switching to a gamepad.
        /// </summary>
        private FocusTargetContext waitFocusTarget = new();
        /// <summary>
        /// Holds the target that was actually applied by OnSetFocus; its parts are null whenever
        /// focus mode was off at the time of the request.
        /// </summary>
        private FocusTargetContext currentFocusTarget = new();
        private FocusCursorUI focusCursorUI;

        #endregion

        #region Container

        /// <summary>
        /// Indexed by (int)FocusContainerLayerType; each slot is created in Init, and
        /// RefreshActiveFocusContainers scans from the highest index down.
        /// </summary>
        private FocusContainerLayer[] focusContainerLayers = new FocusContainerLayer[6];

        /// <summary>
        /// activeFocusContainers holds containers already passed to Active.
        /// newActiveFocusContainers holds winners of the last refresh that are not yet active;
        /// OnUpdate drains it.
        /// </summary>
        private List<IFocusContainer> activeFocusContainers = new();
        private readonly List<IFocusContainer> newActiveFocusContainers = new();
        /// <summary>
        /// Keyed by owner rather than by container, so one owner can hold only one registration
        /// until it unregisters.
        /// </summary>
        private HashSet<object> uniqueFocusContainers = new();

        #endregion

        #region Device

        /// <summary>
        /// realInputDeviceType is the last requested device. cacheInputDeviceType is the applied
        /// one and lags behind while deviceChangeLock is held.
        /// </summary>
        private ProjectSchoolNs.InputNs.InputDeviceType realInputDeviceType;
        private ProjectSchoolNs.InputNs.InputDeviceType cacheInputDeviceType;
        /// <summary>
        /// When false, RefreshActiveFocusState returns at once, so device changes reported by
        /// InputManager are ignored.
        /// </summary>
        private bool autoChangeInputDevice = true;

        #endregion

        #region Lock

        /// <summary>
        /// While deviceChangeLock is locked, device changes are only recorded in
        /// realInputDeviceType and are applied when it unlocks.
        /// </summary>
        private LogicLock deviceChangeLock = new();
        /// <summary>
        /// While locked, container register, unregister, push and pop calls return without effect.
        /// </summary>
        private LogicLock containerPPLock = new(); //是否允许注册新的FocusContainer
        /// <summary>
        /// While locked, sub-controller register and unregister calls return without effect.
        /// </summary>
        private LogicLock controllerPPLock = new();
        /// <summary>
        /// While locked, SetFocus, UnsetFocus and TryUnsetFocus do nothing, and waitFocusTarget is
        /// not updated either.
        /// </summary>
        private LogicLock focusChangeLock = new();

        #endregion
        
        #region 显示器

        /// <summary>
        /// Supplies the per-frame OnUpdate callback that drives pending container activation and
        /// controller refresh.
        /// </summary>
        private MonoProxy monoProxy;
        public event Action OnFocusModeChanged;
        public event Action OnFocusDeviceChanged;
        public event Action OnActiveContextChanged;
        
        #endregion

        #endregion

        #region 属性

        /// <summary>
        /// Set true by RefreshActiveFocusState; while false, every registration, push/pop and focus
        /// call on this manager returns immediately.
        /// </summary>
        public bool IsEnableGamePad { get; private set; }
        public FocusCursorUI FocusCursorUI => focusCursorUI;
        public GameObject CurrentFocusGameObject => currentFocusTarget.FocusGameObject;

        #region Device

        public ILogicLock DeviceChangeLock => deviceChangeLock;
        public ILogicLock ContainerPPLock => containerPPLock;
        public ILogicLock ControllerPPLock => controllerPPLock;
        public ILogicLock FocusChangeLock => focusChangeLock;

        public bool AutoChangeInputDevice
        {
            get => autoChangeInputDevice;
            set => autoChangeInputDevice = value;
        }

        /// <summary>
        /// Exposes the applied device type.
        /// </summary>
        public ProjectSchoolNs.InputNs.InputDeviceType InputDeviceType
        {
            get => cacheInputDeviceType;
            // The setter always records the request but applies it only when it differs from the
            // applied type and the lock is free. Example: with the lock held, switching from
            // KeyboardMouse to a gamepad leaves cacheInputDeviceType unchanged until
            // OnDeviceLockChanged re-runs this setter.
            set
            {
                realInputDeviceType = value;
                if (cacheInputDeviceType == realInputDeviceType) return;
                if (deviceChangeLock.IsLocked) return;
                ForceSetInputDeviceType(realInputDeviceType);
            }
        }

        /// <summary>
        /// Returned by reference, so callers read the stored struct directly. It is rebuilt in
        /// ForceSetInputDeviceType from the device enum's name used as a binding group.
        /// </summary>
        public ref InputBinding InputBindingMask => ref inputBindingMask;
        private InputBinding inputBindingMask = default;

        public bool IsFocusMode => isFocusMode;
        /// <summary>
        /// True only while the applied device counts as a gamepad. While false, focus requests
        /// clear the current target instead of applying it.
        /// </summary>
        private bool isFocusMode;

        /// <summary>
        /// ActiveFocusControllers是否需要刷新
        /// </summary>
        private bool controllerListDirty;

        /// <summary>
        /// ActiveFocusControllers是否因为输入设备改变而需要重新激活
        /// </summary>
        private bool controllerReactiveDirty;

        #region DisplayNameConfig

        public InputActionDisplayConfigMap InputActionDisplayConfigMap => inputActionDisplayConfigMap;
        private InputActionDisplayConfigMap inputActionDisplayConfigMap;
        public InputActionDisplayConfig InputActionDisplayConfig => inputActionDisplayConfig;
        private InputActionDisplayConfig inputActionDisplayConfig;

        #endregion

        #endregion

        #endregion

        #region InactiveControllerList

        /// <summary>
        /// Incremented at the start of every controller update and whenever a container enters or
        /// leaves activeFocusContainers. The update loops compare against it and stop if an Enable
        /// or Disable callback caused a newer pass.
        /// </summary>
        private ulong activeControllerVersion;
        #region UpdateFocusControllers

        /// <summary>
        /// 更新焦点控制器列表
        /// </summary>
        /// <param name="reactive">是否先停用全部已激活的控制器再重新激活</param>
        public void UpdateActiveFocusControllers(bool reactive)
        {
            // The dirty flags are cleared before any work, so callbacks that set them again during
            // this pass schedule another pass on the next frame instead of being lost.
            var version = ++activeControllerVersion;
            controllerListDirty = false;
            controllerReactiveDirty = false;

            // With no active containers, nothing is disabled here, even when reactive is true.
            if (activeFocusContainers.Count <= 0) return;

            // A controller is eligible only if its ValidMask shares at least one bit with this
            // mask for the applied device.
            var validMask = cacheInputDeviceType.ToMask();

            foreach (var focusContainer in activeFocusContainers)
            {
                if (activeControllerVersion != version) return;

                var context = focusContainer.FocusContainerContext;
                // In the reactive case every active controller is disabled first, and the eligible
                // ones are re-enabled below. Iterating a pooled snapshot lets the set be modified,
                // and the Remove check skips controllers that a callback already removed.
                if (reactive && context.ActiveControllers.Count > 0)
                {
                    using var _ = context.ActiveControllers.ToPoolListScope(out var focusControllers);
                    foreach (var focusController in focusControllers)
                    {
                        if (!context.ActiveControllers.Remove(focusController)) continue;

                        try
                        {
                            focusController.Disable();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }

                // Stops here if a Disable callback started a newer update.
                if (activeControllerVersion != version) return;

                var focusSubContainerContext = context.CurrentFocusSubContainerContext;
                // A container without a current sub-container is skipped, and its controllers are
                // left as they are.
                if (focusSubContainerContext == null)
                {
                    Debug.LogError("Focus container context has no current focus sub container context.");
                    continue;
                }

                // The candidate list is rebuilt from scratch on every pass.
                context.Controllers.Clear();

                CollectActiveFocusControllers(context, context.Controllers);

                // The pooled list is used first as a snapshot of the candidates and then as the
                // list of stale active controllers. Enable and Disable callbacks therefore never
                // iterate a collection that this loop changes.
                using var scope = CollectionPool.GetCollectionScope<List<IFocusController>>(out var removed);
                foreach (var focusController in context.Controllers) removed.Add(focusController);
                foreach (var focusController in removed)
                {
                    if (activeControllerVersion != version) return;
                    // HashSet-style Add and Remove results guard the calls, so a controller is
                    // never enabled twice or disabled while inactive.
                    if (focusController.CanActive && (focusController.ValidMask & validMask) != 0)
                    {
                        if (context.ActiveControllers.Add(focusController))
                        {
                            try
                            {
                                focusController.Enable();
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }

                        }
                    }
                    else
                    {
                        if (context.ActiveControllers.Remove(focusController))
                        {
                            try
                            {
                                focusController.Disable();
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }

                    // If a callback switched this container's sub-container, the whole pass stops.
                    // ChangeActiveFocusSubContainer has already disabled everything and marked the
                    // list dirty for the next frame.
                    if (!ReferenceEquals(context.CurrentFocusSubContainerContext, focusSubContainerContext)) return;
                }

                // Second phase: controllers that are still active but were not collected this time
                // are disabled.
                removed.Clear();
                foreach (var focusController in context.ActiveControllers)
                    if (!context.Controllers.Contains(focusController))
                        removed.Add(focusController);
                foreach (var focusController in removed)
                {
                    if (activeControllerVersion != version) return;
                    if (context.ActiveControllers.Remove(focusController))
                    {
                        try
                        {
                            focusController.Disable();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }

                if (activeControllerVersion != version) return;
            }
        }

        #region 聚集当前需要激活的控制器
        /// <summary>
        /// Collection order: first the container-level FocusControllers (OnSetFocus adds these for
        /// focused elements), then the current sub-container's own controllers. Next come
        /// controllers from lower stack entries that opt in through EnableInSubContainer and pass
        /// Check with their depth, and finally opted-in root controllers. If the current
        /// sub-container is the root of another container, that container's controllers are
        /// gathered instead.
        /// </summary>
        private void CollectActiveFocusControllers(FocusContainerContext focusContainerContext,
            ICollection<IFocusController> collection)
        {
            {
                foreach (var t in focusContainerContext.FocusControllers)
                    if (t != null)
                        collection.Add(t);
            }
            
            var focusSubContainerContext = focusContainerContext.CurrentFocusSubContainerContext;

            if (focusSubContainerContext is {IsRoot: true} &&
                !ReferenceEquals(focusSubContainerContext,
                    focusContainerContext.RootFocusSubContainerContext))
            {
                // Recursion happens when the current sub-container is itself a root sub-container
                // that does not belong to this container; it gathers the owning container's set.
                CollectActiveFocusControllers(
                    focusSubContainerContext.FocusSubContainer.Root.FocusContainerContext, collection);
            }
            else
            {
                // A missing current sub-container falls back to the root, so the root's
                // controllers are still collected.
                if (focusSubContainerContext == null) focusSubContainerContext = focusContainerContext.RootFocusSubContainerContext;

                {
                    foreach (var t in focusSubContainerContext.FocusControllers)
                        if (t != null)
                            collection.Add(t);
                }

                // Starts below the top of the stack, which normally is the current entry. Example:
                // with 3 entries, i=1 is checked with depth 1 and i=0 with depth 2.
                for (var i = focusContainerContext.FocusSubContainerContexts.Count - 2; i >= 0; i--)
                {
                    var subContainerContext = focusContainerContext.FocusSubContainerContexts[i];
                    // Skips the current entry here because its controllers were already added
                    // unconditionally above.
                    if (ReferenceEquals(subContainerContext, focusSubContainerContext)) continue;

                    foreach (var t in subContainerContext.FocusControllers)
                    {
                        if (t == null) continue;
                        var activeOptions = t.ActiveOptions;
                        if (activeOptions is not { EnableInSubContainer: true }) continue;
                        if (!activeOptions.Check(
                                focusSubContainerContext.Go,
                                focusContainerContext.FocusSubContainerContexts.Count - (i + 1)))
                            continue;

                        collection.Add(t);
                    }
                }
            }
            
            // When the current sub-container is the root, its controllers were already added
            // above.
            if(ReferenceEquals(focusContainerContext.RootFocusSubContainerContext,focusSubContainerContext)) return;
            
            foreach (var t in focusContainerContext.RootFocusSubContainerContext.FocusControllers)
            {
                if (t == null) continue;
                var activeOptions = t.ActiveOptions;
                if (activeOptions is not { EnableInSubContainer: true }) continue;
                // Root controllers are checked with the full stack depth. Example: with 3 stacked
                // entries the depth passed is 3.
                if (!activeOptions.Check(
                        focusSubContainerContext.Go,
                        focusContainerContext.FocusSubContainerContexts.Count))
                    continue;

                collection.Add(t);
            }
        }
        #endregion

        #endregion

        #endregion

        #region 设置焦点

        #region InputDevice

        /// <summary>
        /// Copies InputManager's device type through the InputDeviceType setter, so the equality
        /// and lock rules still apply. It also turns on IsEnableGamePad, which unblocks the
        /// registration and focus calls.
        /// </summary>
        public void RefreshActiveFocusState()
        {
            if (!autoChangeInputDevice) return;
            
            IsEnableGamePad = true;
            
            if (IsEnableGamePad)
            {
                var inputDeviceType = InputManager.Instance.InputDeviceType;
                InputDeviceType = inputDeviceType;
            }
            else
            {
                InputDeviceType = ProjectSchoolNs.InputNs.InputDeviceType.KeyboardMouse;
            }
        }

        #endregion

        #region Cursor

        /// <summary>
        /// A null or destroyed FocusElement turns into a null GameObject, which clears the focus
        /// object but keeps the container parts.
        /// </summary>
        public void SetFocus(IFocusSubContainer focusContainer, FocusElementContainer focusElementContainer, FocusElement focusElement) 
            => InternalSetFocus(focusContainer, focusElementContainer, focusElement ? focusElement.gameObject : null);

        /// <summary>
        /// Only the direction is used; it is forwarded to the cursor UI, if the cursor UI exists.
        /// </summary>
        public void UnableToFocus(IFocusSubContainer focusContainer, FocusElementContainer focusElementContainer, Vector2 dir)
        {
            if (!focusCursorUI) return;
            focusCursorUI.UnableToFocus(dir);
        }

        /// <summary>
        /// The request is always recorded in waitFocusTarget, but it is applied only in focus mode.
        /// Outside focus mode OnSetFocus gets all nulls, which tears down the current target and
        /// hides the cursor.
        /// </summary>
        private void InternalSetFocus(IFocusSubContainer focusContainer, FocusElementContainer focusElementContainer, GameObject focusGameObject)
        {
            if (!IsEnableGamePad) return;
            if (focusChangeLock.IsLocked) return;
            waitFocusTarget.Set(focusContainer, focusElementContainer, focusGameObject);
            OnSetFocus(isFocusMode ? focusContainer : null, isFocusMode ? focusElementContainer : null, isFocusMode ? focusGameObject : null);
        }

        /// <summary>
        /// Acts only when the given object is the one last requested; it keeps the container parts
        /// and clears the focused object.
        /// </summary>
        public void UnsetFocus(GameObject focusGameObject)
        {
            if (!IsEnableGamePad) return;
            if (focusChangeLock.IsLocked) return;
            if (waitFocusTarget.FocusGameObject != focusGameObject) return;
            OnSetFocus(isFocusMode ? waitFocusTarget.FocusContainer : null, isFocusMode ? waitFocusTarget.FocusElementContainer : null, null);
        }

        /// <summary>
        /// Acts only when the applied target matches the requested one. It gives up if any
        /// controller found on the focused object's elements is still enabled, so focus is kept
        /// while one of them is in use.
        /// </summary>
        public void TryUnsetFocus()
        {
            if (!IsEnableGamePad) return;
            if (focusChangeLock.IsLocked) return;
            if (waitFocusTarget.FocusGameObject != currentFocusTarget.FocusGameObject) return;

            using var _ = CollectionPool.GetCollectionScope<List<IFocusController>>(out var focusControllers);
            using var _1 = CollectionPool.GetCollectionScope<List<FocusElement>>(out var result);
            if (currentFocusTarget.FocusGameObject != null)
            {
                FocusUtil.GetFocusElements(currentFocusTarget.FocusGameObject, result);
                foreach (var fe in result)
                {
                    FocusUtil.GetFocusControllers(fe, focusControllers, true);
                }
            
                foreach (var focusController in focusControllers)
                {
                    if (focusController.IsEnabled) return;
                }
            }
            
            OnSetFocus(isFocusMode ? waitFocusTarget.FocusContainer : null,
                isFocusMode ? waitFocusTarget.FocusElementContainer : null, null);
        }

        /// <summary>
        /// When the lock is released, a device request that arrived while locked is applied by
        /// re-running the setter.
        /// </summary>
        private void OnDeviceLockChanged(bool isLock)
        {
            if (!isLock)
            {
                if (realInputDeviceType != cacheInputDeviceType) InputDeviceType = realInputDeviceType;
            }
        }

        private void OnInputDeviceChanged()
        {
            RefreshActiveFocusState();
        }

        /// <summary>
        /// The order matters. The cached type is set first, so the mask, display items and focus
        /// mode all read the new device. The reactive flag makes the next update disable and
        /// re-enable every controller. Re-applying waitFocusTarget then either restores the saved
        /// target (gamepad) or clears it (non-gamepad).
        /// </summary>
        private void ForceSetInputDeviceType(ProjectSchoolNs.InputNs.InputDeviceType value)
        {
            cacheInputDeviceType = value;
            
            controllerListDirty = true;
            controllerReactiveDirty = true;
            
            inputBindingMask = InputBinding.MaskByGroup(cacheInputDeviceType.ToString());
            inputActionDisplayConfigMap.RefreshInputActionDisplayItems(cacheInputDeviceType);

            var isFocusModeOld = isFocusMode;
            isFocusMode = cacheInputDeviceType.IsGamepad();
            if(isFocusModeOld != isFocusMode) OnFocusModeChanged?.Invoke();

            var eventSystem = EventSystem.current;

            // Clears the EventSystem's selection before the focus target is re-applied.
            eventSystem.SetSelectedGameObject(null);
            InternalSetFocus(waitFocusTarget.FocusContainer, waitFocusTarget.FocusElementContainer, waitFocusTarget.FocusGameObject);
            OnFocusDeviceChanged?.Invoke();
        }

        /// <summary>
        /// The old target is torn down first: its elements lose IsFocused, their controllers are
        /// disabled and removed from their container's set, and exit is triggered. The new target
        /// is then stored. Its elements' controllers are added to their container's
        /// FocusControllers and the list is marked dirty, so they are enabled on the next update
        /// rather than here.
        /// </summary>
        private void OnSetFocus(IFocusSubContainer focusContainer, FocusElementContainer focusElementContainer, GameObject focusGameObject)
        {
            using var _ = CollectionPool.GetCollectionScope<List<IFocusController>>(out var focusControllers);
            using var _1 = CollectionPool.GetCollectionScope<List<FocusElement>>(out var focusElementList);
            
            if (currentFocusTarget.FocusGameObject != null)
            {
                FocusUtil.GetFocusElements(currentFocusTarget.FocusGameObject, focusElementList);
                foreach (var fe in focusElementList)
                {
                    fe.IsFocused = false;
                    FocusUtil.GetFocusControllers(fe, focusControllers, true);
                }
            
                foreach (var focusController in focusControllers)
                {
                    DisableFocusController(focusController);
                }
            
                currentFocusTarget.TriggerExit();
            }
        
            currentFocusTarget.Set(focusContainer, focusElementContainer, focusGameObject);
            
            if (currentFocusTarget.FocusGameObject != null)
            {
                focusControllers.Clear();
                focusElementList.Clear();
                FocusUtil.GetFocusElements(currentFocusTarget.FocusGameObject, focusElementList);
                // Area is the cursor mode unless the root element overrides it.
                var focusCursorMode = FocusCursorMode.Area;
                
                foreach (var fe in focusElementList)
                {
                    if (fe.Interactable)
                    {
                        // Only the first interactable element becomes RootFocusElement and decides
                        // the cursor mode. The override is taken from, in order: the element's own
                        // component, the element's container as an interface, then a component on
                        // the container's GameObject. Only an override whose Overwrite flag is
                        // true counts.
                        if (currentFocusTarget.RootFocusElement == null)
                        {
                            currentFocusTarget.RootFocusElement = fe;
                            if (fe.TryGetComponent(out IOverwriteFocusCursorMode overwriteCursorMode) && overwriteCursorMode.Overwrite)
                            {
                                focusCursorMode = overwriteCursorMode.FocusCursorMode;
                            }
                            else if (fe.FocusElementContainer is IOverwriteFocusCursorMode overwriteContainerCursorMode &&
                                     overwriteContainerCursorMode.Overwrite)
                            {
                                focusCursorMode = overwriteContainerCursorMode.FocusCursorMode;
                            }
                            else if (fe.FocusElementContainer is MonoBehaviour behaviour &&
                                     behaviour.TryGetComponent(out IOverwriteFocusCursorMode containerBehaviourOverwriteCursorMode) && 
                                     containerBehaviourOverwriteCursorMode.Overwrite)
                            {
                                focusCursorMode = containerBehaviourOverwriteCursorMode.FocusCursorMode;
                            }
                        }
                    }
                
                    FocusUtil.GetFocusControllers(fe, focusControllers, true);
                }

                foreach (var fc in focusControllers)
                {
                    if (fc == null) continue;
                    var focusSubContainerContext = fc.FocusSubContainerContext;
                    if (focusSubContainerContext == null) continue;
                    var focusContainerContext = focusSubContainerContext.Root;
                    if (focusContainerContext == null) continue;
                    // Controllers whose sub-container has no Root are skipped, because they have
                    // no container set to be enabled from.
                    focusContainerContext.FocusControllers.Add(fc);
                    controllerListDirty = true;
                }
            
                currentFocusTarget.TriggerEnter();
                foreach (var fe in focusElementList) fe.IsFocused = true;
                focusCursorUI.SetMode(focusCursorMode);
            }
            else
            {
                focusCursorUI.SetMode(FocusCursorMode.None);
            }

            if (focusCursorUI) focusCursorUI.SetFocus(currentFocusTarget);
        }

        /// <summary>
        /// 禁用
        /// </summary>
        private void DisableFocusController(IFocusController focusController)
        {
            // Returns silently unless the controller's sub-container has a Root context. It always
            // drops the controller from the container's focus list, but calls Disable only if the
            // controller was active.
            if (focusController is not {FocusSubContainerContext: FocusSubContainerContext
                        {
                            Root: FocusContainerContext focusContainerContext
                        }
                        focusSubContainerContext})
                return;
            focusContainerContext.FocusControllers.Remove(focusController);
            if (!focusContainerContext.ActiveControllers.Remove(focusController)) return;
            try
            {
                focusController.Disable();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        #endregion

        #endregion

        #region Container

        /// <summary>
        /// Incremented on each refresh; a Deactive callback that triggers a nested refresh makes
        /// the outer pass stop.
        /// </summary>
        private ulong refreshVersion;
        /// <summary>
        /// 刷新当前有效的焦点容器
        /// </summary>
        private void RefreshActiveFocusContainers()
        {
            var version = ++refreshVersion;
            newActiveFocusContainers.Clear();

            var isOverlay = false;

            // isOverlay carries across layers: once a block container is found, overlay containers
            // on that layer are no longer added.
            for (int layerI = focusContainerLayers.Length - 1; layerI >= 0; layerI--)
            {
                var hasBaseContainer = false;
                var focusContainerLayer = focusContainerLayers[layerI];

                var blockFcs = focusContainerLayer.BlockFocusContainers;
                var middleFcs = focusContainerLayer.MiddleFocusContainerArray;
                var overlayFcs = focusContainerLayer.OverlayFocusContainers;
                var bottomFcs = focusContainerLayer.BottomFocusContainers;

                //Block文件夹
                if (blockFcs.Count > 0)
                {
                    // Only the last live block container is taken; destroyed entries met from the
                    // end are pruned on the way.
                    for (var i = blockFcs.Count - 1; i >= 0; i--)
                    {
                        var fc = blockFcs[i];
                        if (fc.IsNull())
                        {
                            blockFcs.RemoveAt(i);
                            continue;
                        }

                        newActiveFocusContainers.Add(fc);
                        isOverlay = hasBaseContainer = true;
                        break;
                    }
                }

                //Middle文件夹
                for (var j = middleFcs.Length - 1; j >= 0; j--)
                {
                    var middleFcArray = middleFcs[j];
                    if (hasBaseContainer) break;
                    if (middleFcArray.Count <= 0) continue;
                    for (var i = middleFcArray.Count - 1; i >= 0; i--)
                    {
                        var fc = middleFcArray[i];
                        if (fc.IsNull())
                        {
                            middleFcArray.RemoveAt(i);
                            continue;
                        }

                        newActiveFocusContainers.Add(fc);
                        hasBaseContainer = true;
                        break;
                    }
                }
                
                //Bottom文件夹
                if (!hasBaseContainer && bottomFcs.Count > 0)
                {
                    // Index is stepped back after RemoveAt, so the entry that shifted into place
                    // is not skipped.
                    for (var i = 0; i < bottomFcs.Count; i++)
                    {
                        var fc = bottomFcs[i];
                        if (fc.IsNull())
                        {
                            bottomFcs.RemoveAt(i);
                            i = i - 1;
                            continue;
                        }

                        newActiveFocusContainers.Add(fc);
                        hasBaseContainer = true;
                    }
                }

                //Overlay文件夹
                if (!isOverlay && overlayFcs.Count > 0)
                {
                    for (var i = 0; i < overlayFcs.Count; i++)
                    {
                        var fc = overlayFcs[i];
                        if (fc.IsNull())
                        {
                            overlayFcs.RemoveAt(i);
                            i = i - 1;
                            continue;
                        }

                        newActiveFocusContainers.Add(fc);
                    }
                }

                if (hasBaseContainer) break;
            }

            //清除已销毁的焦点容器
            for (var i = activeFocusContainers.Count - 1; i >= 0; i--)
                if (activeFocusContainers[i].IsNull())
                    activeFocusContainers.RemoveAt(i);

            //如果没有变动则跳过无效激活/非激活
            if (newActiveFocusContainers.Count == activeFocusContainers.Count)
            {
                var same = true;
                foreach (var fc in newActiveFocusContainers)
                {
                    if (activeFocusContainers.Contains(fc)) continue;
                    same = false;
                    break;
                }

                if (same)
                {
                    newActiveFocusContainers.Clear();
                    return;
                }
            }

            //刷新焦点容器列表，去除不生效的焦点
            for (var i = 0; i < activeFocusContainers.Count; i++)
            {
                var fc = activeFocusContainers[i];
                if (newActiveFocusContainers.Contains(fc))
                {
                    newActiveFocusContainers.Remove(fc);
                    continue;
                }

                // Deactive runs user callbacks that may register or unregister containers; if that
                // started a newer refresh, this pass stops to avoid working on a stale list.
                Deactive(fc);
                if (version != refreshVersion) return;

                activeFocusContainers.RemoveAt(i);
                // Bumping the controller version aborts a controller update that is still
                // iterating this container.
                activeControllerVersion++;
                i--;
            }
        }

        /// <summary>
        /// 刷新焦点容器列表
        /// </summary>
        private void UpdateActiveFocusContainers()
        {
            // Activates the containers chosen by the last refresh.
            if (newActiveFocusContainers.Count <= 0) return;

            // The increment clause leaves i at 0, so each step takes the first pending container
            // and removes it. The loop ends when the list is empty, including when a callback from
            // Active emptied it.
            for (var i = 0; i < newActiveFocusContainers.Count; i--, i++)
            {
                var fc = newActiveFocusContainers[i];
                activeFocusContainers.Add(fc);
                activeControllerVersion++;

                //激活焦点容器
                Active(fc);
                newActiveFocusContainers.RemoveAt(i); //刷新不生效焦点容器列表
            }

            //检查当前选中元素是否应该失去焦点
            if (currentFocusTarget.FocusGameObject &&
                currentFocusTarget.FocusElementContainer &&
                !currentFocusTarget.FocusElementContainer.IsEnabled)
                UnsetFocus(currentFocusTarget.FocusGameObject);
        }
        
        /// <summary>
        /// 注册焦点容器
        /// </summary>
        public void RegisterFocusContainer(FocusContainerLayerType layerType, FocusContainerSubLayerType subLayerType, IFocusContainer focusContainer, object owner)
        {
            // Registering the same owner twice is ignored until it unregisters. Destroyed entries
            // met in the sub-layer list are pruned, and the container is added only if not already
            // present.
            if(!IsEnableGamePad||containerPPLock.IsLocked) return;
            if (owner == null || focusContainer.IsNull()) return;
            if (!uniqueFocusContainers.Add(owner)) return;

            var focusContainers = focusContainerLayers[(int)layerType].GetFocusContainers(subLayerType);
            var isExist = false;

            for (var i = 0; i < focusContainers.Count; i++)
            {
                var fc = focusContainers[i];
                if (fc.IsNull())
                {
                    focusContainers.RemoveAt(i);
                    //Destroy的物体变为null的情况可能是父物体销毁引起
                    if (fc != null) uniqueFocusContainers.Remove(owner);
                    i = i - 1;
                    continue;
                }
     
                if (ReferenceEquals(fc, focusContainer)) isExist = true;
            }

            if (!isExist) focusContainers.Add(focusContainer);
            RefreshActiveFocusContainers();
        }

        /// <summary>
        /// 取消焦点容器的注册
        /// </summary>
        public void UnregisterFocusContainer(FocusContainerLayerType layerType, FocusContainerSubLayerType subLayerType,
            IFocusContainer focusContainer, object owner)
        {
            // Empties the container's sub-container stack and removes its entries plus any
            // destroyed ones from the sub-layer list. The refresh runs only if something was
            // removed.
            if(!IsEnableGamePad||containerPPLock.IsLocked) return;
            if (owner == null || focusContainer.IsNull()) return;

            focusContainer.FocusContainerContext.FocusSubContainerContexts.Clear();

            var exist = false;
            var fcs = focusContainerLayers[(int)layerType].GetFocusContainers(subLayerType);
            for (var i = 0; i < fcs.Count; i++)
            {
                var fc = fcs[i];
                if (!fc.IsNull() && !ReferenceEquals(focusContainer, fc)) continue;

                exist = true;
                fcs.RemoveAt(i);
                if (fc != null) uniqueFocusContainers.Remove(owner);
                i = i - 1;
            }

            if (exist) RefreshActiveFocusContainers();
        }
        #endregion

        #region Controller

        /// <summary>
        /// Controllers flagged ActivateWhenFocused are not added to the sub-container's list here.
        /// Others only mark the list dirty when their sub-container is the current one in an
        /// attached container and the controller can be active.
        /// </summary>
        public void RegisterSubFocusController(IFocusSubContainer focusSubContainer, IFocusController focusController)
        {
            if(!IsEnableGamePad||controllerPPLock.IsLocked) return;
            if (focusController.IsNull()) return;

            var focusSubContainerContext = focusSubContainer.FocusSubContainerContext;
            var focusContainerContext = focusSubContainerContext.Root;

            if (!focusController.ActivateWhenFocused)
                focusSubContainerContext.FocusControllers.Add(focusController);

            if (focusContainerContext == null) return;
            if (!ReferenceEquals(focusContainerContext.CurrentFocusSubContainerContext, focusSubContainerContext)) return;

            if (!focusController.CanActive) return;
            controllerListDirty = true;
        }

        /// <summary>
        /// Always removes the controller from its sub-container. Only when that sub-container is
        /// current is the controller disabled, and focus is tried to be released if it sits on the
        /// focused object.
        /// </summary>
        public void UnregisterSubFocusController(IFocusSubContainer focusSubContainer, IFocusController focusController)
        {
            if(!IsEnableGamePad||controllerPPLock.IsLocked) return;
            if (focusController == null) return;

            var focusSubContainerContext = focusSubContainer.FocusSubContainerContext;
            focusSubContainerContext.FocusControllers.Remove(focusController);

            var focusContainerContext = focusSubContainer.FocusSubContainerContext.Root;
            if (focusContainerContext == null || !ReferenceEquals(focusContainerContext.CurrentFocusSubContainerContext, focusSubContainerContext))
                return;
            DisableFocusController(focusController);
            if (focusController is Component com && com && com.gameObject == currentFocusTarget.FocusGameObject) TryUnsetFocus();
        }
        #endregion

        #region StartFocus

        /// <summary>
        /// 压入子容器
        /// </summary>
        public void PushFocusSubContainer(IFocusContainer focusContainer, IFocusSubContainer focusSubContainer)
        {
            if(!IsEnableGamePad||containerPPLock.IsLocked) return;
            if (focusContainer == null || focusSubContainer == null) return;
            var focusContainerContext = focusContainer.FocusContainerContext;
            var focusSubContainerContext = focusSubContainer.FocusSubContainerContext;

            var exist = false;
            for (var i = 0; i < focusContainerContext.FocusSubContainerContexts.Count; i++)
            {
                if (!ReferenceEquals(focusContainerContext.FocusSubContainerContexts[i], focusSubContainerContext))
                    continue;

                exist = true;
                break;
            }

            if (!exist)
            {
                focusContainerContext.FocusSubContainerContexts.Add(focusSubContainerContext);
                focusSubContainerContext.Root = focusContainerContext;
            }

            ChangeActiveFocusSubContainer(focusContainerContext, focusSubContainerContext, true);
        }

        /// <summary>
        /// Pops the given entry and everything above it, then returns to the entry below it, or to
        /// the root.
        /// </summary>
        public void PopFocusSubContainer(IFocusContainer focusContainer, IFocusSubContainer focusSubContainer)
        {
            if(!IsEnableGamePad||containerPPLock.IsLocked) return;
            if (focusContainer == null || focusSubContainer == null) return;
            
            var focusContainerContext = focusContainer.FocusContainerContext;
            var focusSubContainerContext = focusSubContainer.FocusSubContainerContext;

            var index = focusContainerContext.FocusSubContainerContexts.IndexOf(focusSubContainerContext);
            if (index < 0) return;

            // Example: stack [A, B, C, D] and pop B (index 1): the previous entry is A. Switching
            // to null deactivates the current entry, C is notified in the loop, B..D are removed,
            // and A becomes current.
            var prevIndex = index - 1;
            FocusSubContainerContext prevFocusSubContainerContext;

            if (prevIndex >= 0 && prevIndex < focusContainerContext.FocusSubContainerContexts.Count)
                prevFocusSubContainerContext = focusContainerContext.FocusSubContainerContexts[prevIndex];
            else
                prevFocusSubContainerContext = focusContainerContext.RootFocusSubContainerContext;

            // Detaching first disables the container's controllers and notifies the current entry
            // before the stack is cut.
            ChangeActiveFocusSubContainer(focusContainerContext, null, false);

            // Starts below the top entry and stops above index, so the popped entry and the top
            // entry are not notified by this loop.
            for (var i = focusContainerContext.FocusSubContainerContexts.Count - 2; i > index; i--)
                focusContainerContext.FocusSubContainerContexts[i]?.FocusSubContainer?.OnContainerDeactive(false);

            focusContainerContext.FocusSubContainerContexts.RemoveRange(index,
                focusContainerContext.FocusSubContainerContexts.Count - index);

            ChangeActiveFocusSubContainer(focusContainerContext, prevFocusSubContainerContext, false);
        }
        #endregion

        #region Construct

        #region Init
        /// <summary>
        /// Runs the whole setup synchronously and finishes in the same step.
        /// </summary>
        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        void IManager.Dispose()
        {
        }

        /// <summary>
        /// The layers must exist before any registration, and the cursor UI and display config map
        /// must exist before RefreshActiveFocusState. That call can reach ForceSetInputDeviceType,
        /// which uses both.
        /// </summary>
        private void Init()
        {
            for (int i = 0; i < focusContainerLayers.Length; i++) focusContainerLayers[i] = new FocusContainerLayer();
            ReInstanceUI();

            inputActionDisplayConfig = Framework.ConfigMgr.GetConfig<InputActionDisplayConfig>();
            inputActionDisplayConfigMap =
                new InputActionDisplayConfigMap(InputManager.Instance.PlayerInputControl, inputActionDisplayConfig);

            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += OnUpdate;
            deviceChangeLock.LockStateChanged += OnDeviceLockChanged;
            InputManager.Instance.OnInputDeviceChanged += OnInputDeviceChanged;

            RefreshActiveFocusState();
            // If the reported device equals the default cached value, the setter returns early and
            // ForceSetInputDeviceType never runs, so display items are refreshed here explicitly.
            inputActionDisplayConfigMap.RefreshInputActionDisplayItems(cacheInputDeviceType);
        }

        /// <summary>
        /// 重新实例FocusCursor
        /// </summary>
        private void ReInstanceUI()
        {
            // Loads and instantiates the cursor prefab and takes the FocusCursorUI from its
            // children. The instance is kept across scene loads and starts out showing the current
            // target.
            if (focusCursorUI != null)
            {
                Object.Destroy(focusCursorUI);
            }

            focusCursorUI = null;

            var go = Object.Instantiate(Framework.AssetMgr.LoadAsset<GameObject>("LoadAsset/UI/Focus/FocusCursorUI"));
            focusCursorUI = go.GetComponentInChildren<FocusCursorUI>();
            Object.DontDestroyOnLoad(go);

            focusCursorUI.SetFocus(currentFocusTarget);
        }
        #endregion
        #endregion

        #region Private Method

        /// <summary>
        /// Guarded by IsActive, so repeated calls are ignored. It recollects the root
        /// sub-container's controllers from the hierarchy and drops destroyed stack entries. The
        /// current entry becomes the top of the stack, or the root when the stack is empty.
        /// </summary>
        private void Active(IFocusContainer focusContainer)
        {
            var context = focusContainer.FocusContainerContext;

            //防止重复激活
            if (context.IsActive) return;
            context.IsActive = true;

            CollectFocusControllers(context.RootFocusSubContainerContext);

            for (var i = context.FocusSubContainerContexts.Count - 1; i >= 0; i--)
                if (context.FocusSubContainerContexts[i].FocusSubContainer.IsNull())
                    context.FocusSubContainerContexts.RemoveAt(i);

            var newContext = context.RootFocusSubContainerContext;
            if (context.FocusSubContainerContexts.Count > 0) newContext = context.FocusSubContainerContexts[^1];

            if (!ReferenceEquals(context.CurrentFocusSubContainerContext, newContext))
            {
                context.CurrentFocusSubContainerContext = newContext;
                OnActiveContextChanged?.Invoke();
            }

            // Controllers are not enabled here; the dirty flag leaves that to the next
            // UpdateActiveFocusControllers.
            controllerListDirty = true;
        }

        /// <summary>
        /// Clears the current sub-container, and the stack too if DeactiveClearSubContext is set;
        /// those entries are kept aside for notification. It then disables every active controller,
        /// empties the controller sets and notifies the removed entries from the top down. Focus is
        /// released if the requested focus object hosts one of the disabled controllers.
        /// </summary>
        private void Deactive(IFocusContainer focusContainer)
        {
            var context = focusContainer.FocusContainerContext;

            //防止重复停用
            if (!context.IsActive) return;
            context.IsActive = false;

            var isCurrentFocusController = false;

            context.CurrentFocusSubContainerContext = null;

            using var _ = CollectionPool.GetCollectionScope<List<FocusSubContainerContext>>(
                out var oldFocusSubContainerContexts);

            if (focusContainer.DeactiveClearSubContext)
            {
                //子容器上下文暂存，销毁子容器上下文
                oldFocusSubContainerContexts.AddRange(context.FocusSubContainerContexts);
                context.FocusSubContainerContexts.Clear();
            }

            foreach (var focusController in context.ActiveControllers)
            {
                if (focusController == null) continue;
                try
                {
                    focusController.Disable();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // If a Disable callback reactivated this container, the teardown stops here and
                // leaves the sets untouched.
                if (context.IsActive) return;

                if (isCurrentFocusController || !waitFocusTarget.FocusGameObject) continue;
                if (focusController is not Component component || !component ||
                    component.gameObject != waitFocusTarget.FocusGameObject) continue;
                isCurrentFocusController = true;
            }

            context.Controllers.Clear();
            context.FocusControllers.Clear();
            context.ActiveControllers.Clear();

            //停用子上下文
            for (var i = oldFocusSubContainerContexts.Count - 1; i >= 0; i--)
            {
                var subIsland = oldFocusSubContainerContexts[i];
                if (subIsland == null || subIsland.FocusSubContainer.IsNull()) continue;

                try
                {
                    subIsland.FocusSubContainer.OnContainerDeactive(false);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            OnActiveContextChanged?.Invoke();
            if (isCurrentFocusController) UnsetFocus(waitFocusTarget.FocusGameObject);
        }

        /// <summary>
        /// Does nothing when the sub-container is unchanged. Otherwise it disables and clears all
        /// of the container's controllers and tells the old entry whether it is being covered
        /// (toStack). The new entry gets OnContainerActive(false) when pushed and
        /// OnContainerActive(true) when returned to by a pop; its controllers are enabled on the
        /// next update.
        /// </summary>
        private void ChangeActiveFocusSubContainer(FocusContainerContext focusContainerContext,
            FocusSubContainerContext newSubContainerContext, bool toStack, bool notifyChanged = true)
        {
            var oldFocusSubContainerContext = focusContainerContext.CurrentFocusSubContainerContext;
            if (ReferenceEquals(oldFocusSubContainerContext, newSubContainerContext)) return;

            // The new current entry is set before the callbacks run, so code called from Disable
            // sees the new state.
            focusContainerContext.CurrentFocusSubContainerContext = newSubContainerContext;

            var isCurrentFocusController = false;

            foreach (var focusController in focusContainerContext.ActiveControllers)
            {
                try
                {
                    focusController.Disable();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (isCurrentFocusController || !waitFocusTarget.FocusGameObject) continue;
                if (focusController is not Component component || !component ||
                    component.gameObject != waitFocusTarget.FocusGameObject) continue;
                isCurrentFocusController = true;
            }

            focusContainerContext.Controllers.Clear();
            focusContainerContext.FocusControllers.Clear();
            focusContainerContext.ActiveControllers.Clear();

            oldFocusSubContainerContext?.FocusSubContainer?.OnContainerDeactive(toStack);

            if (isCurrentFocusController)
                UnsetFocus(waitFocusTarget.FocusGameObject);

            // Set again because the old entry's deactivation callback or UnsetFocus may have
            // changed the current entry.
            focusContainerContext.CurrentFocusSubContainerContext = newSubContainerContext;

            if (notifyChanged) OnActiveContextChanged?.Invoke();

            if (newSubContainerContext == null) return;
            newSubContainerContext.FocusSubContainer.OnContainerActive(!toStack);
            controllerListDirty = true;
        }

        /// <summary>
        /// 激活焦点子容器前重新收集一次聚焦控制器
        /// </summary>
        private void CollectFocusControllers(FocusSubContainerContext focusSubContainerContext)
        {
            if (focusSubContainerContext.FocusSubContainer is not Component component) return;
            focusSubContainerContext.FocusControllers.RemoveWhere((t)=>t.IsNull());
            FocusUtil.GetFocusControllersInChilden(focusSubContainerContext.FocusSubContainer, component,
                focusSubContainerContext.FocusControllers, false);
        }

        #endregion

        #region Update
        
        /// <summary>
        /// Pending containers are activated first, so the dirty flag they set is handled in the
        /// same frame. A device change uses the reactive flag, which forces disable-then-enable of
        /// every controller.
        /// </summary>
        private void OnUpdate()
        {
            UpdateActiveFocusContainers();
            if (controllerListDirty || controllerReactiveDirty)
                UpdateActiveFocusControllers(controllerReactiveDirty);
        }

        #endregion

        #region ActionBind

        /// <summary>
        /// Each call returns a new handle bound to the player input control; it takes effect only
        /// after Setup registers it with InputManager, and Shutdown undoes that.
        /// </summary>
        public IActionBindHandle<TActionBind> ReqActionBind<TActionBind>(
            object owner, in string flag = null) where TActionBind : ActionBind,new()
        {
            var handle = new ActionBindHandle<TActionBind>();
            handle.Init(owner, flag,InputManager.Instance.PlayerInputControl);
            return handle;
        }

        private class ActionBindHandle<TActionBind> : IActionBindHandle<TActionBind>
            where TActionBind : ActionBind,new()

        {
            public object Holder { get => holder; }
            /// <summary>
            /// False without a bind. A bind with no description is allowed on every device;
            /// otherwise its DeviceMask must share a bit with the applied device's mask, so a
            /// gamepad-only bind reports false while on keyboard and mouse.
            /// </summary>
            public bool CanEnable => actionBind != null && (actionBind.ActionDescriptionInfo == null || (actionBind.ActionDescriptionInfo.DeviceMask & Singleton<FocusManager>.Instance.cacheInputDeviceType.ToMask()) != 0);
            public TActionBind ActionBind => actionBind;
            
            private TActionBind actionBind;
            private object holder;

            public void Init(object holder, string flag, PlayerInputControl playerInputControl)
            {
                this.holder = holder;
                actionBind = new TActionBind
                {
                    Flag = flag
                };
                actionBind.SetInputControl(playerInputControl);
            }
            
            #region IActionBindSetup

            public void Setup() => Singleton<InputManager>.Instance.SetupActionBindHandle(this);

            public void Shutdown() => Singleton<InputManager>.Instance.ShutdownActionBindHandle(this);

            #endregion
        }
        #endregion
    }
}
