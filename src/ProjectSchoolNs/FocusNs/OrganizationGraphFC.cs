/*
 * Drives the organization graph with buttons in two modes, Select and Drag. In Select mode the
 * focused node gets select and drag bindings, plus function and fold bindings when its UI shows
 * them. Drag mode starts a FocusDragHandle drag on the chosen node and spawns placeholder nodes
 * among the parent organization's children, so focus can move across insertion slots. While
 * dragging, LateUpdate and OnSetFocus retarget the handle. Place drops the node and cancel breaks
 * the drag; both return to Select and refocus the dragged node one frame later. The
 * activeActionBindHandles set records which bindings are live, so ResetBoard can shut them all
 * down.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
    [FocusProxyTarget(typeof(OrganizationGraphFEC))]
    public sealed class OrganizationGraphFC : FocusController<UI_OrganizationGraph>
    {
        /// <summary>
        /// Element container whose focus changes drive this controller; its scroll and direction
        /// lookups are replaced in OnInitController.
        /// </summary>
        [SerializeField] private OrganizationGraphFEC fec;
        [SerializeField] private Transform focusElementParent;
        /// <summary>
        /// Prefab for the drag-mode placeholders; they are created under focusElementParent and
        /// then moved into the graph next to each sibling.
        /// </summary>
        [SerializeField] private OrganizationNodeFE focusElementPrefab;
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> selectKCR;
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> dragKCR;
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> functionKCR;
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> foldKCR;
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> placeKCR;
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> cancelKCR;
        /// <summary>
        /// Disabled while a drag is active and re-enabled by ResetBoard.
        /// </summary>
        [SerializeField] private Behaviour defaultBackBehaviour;

        public enum EditMode
        {
            Select,
            Drag
        }

        /// <summary>
        /// Starts as Select, the enum default, and is set to Drag only in EnterDragMode.
        /// </summary>
        private EditMode editMode;
        /// <summary>
        /// Set in UpdateController from the focused element, and only when that element is an
        /// OrganizationNodeFE; otherwise it keeps the last node.
        /// </summary>
        private OrganizationNodeFE currentSelect;
        /// <summary>
        /// Node being dragged; place and cancel refocus it, and only OnDisableController clears it.
        /// </summary>
        private OrganizationNodeFE dragComponent;
        private FocusDragHandle dragHandle;
        /// <summary>
        /// Created on the first drag, so it stays null, and the ?. calls do nothing, until then.
        /// </summary>
        private SimpleElementContainer<OrganizationNodeFE> focusElementContainer;

        private IActionBindHandle<ButtonAB> selectABH;
        private IActionBindHandle<ButtonAB> dragABH;
        private IActionBindHandle<ButtonAB> functionABH;
        private IActionBindHandle<ButtonAB> foldABH;
        private IActionBindHandle<ButtonAB> placeABH;
        private IActionBindHandle<ButtonAB> cancelABH;

        /// <summary>
        /// Shared with dragHandle, which OnInitController builds from it, so it must exist before
        /// OnInitController runs.
        /// </summary>
        private PointerEventData pointerEventData;

        /// <summary>
        /// Add returns true only for a handle not yet in the set, so each Setup runs once until
        /// Remove or ResetBoard takes the handle out again.
        /// </summary>
        private HashSet<IActionBindHandle> activeActionBindHandles = new HashSet<IActionBindHandle>();
        
        public EditMode Mode => editMode;

        protected override void Awake()
        {
            base.Awake();

            pointerEventData = new PointerEventData(EventSystem.current);
        }

        protected override void OnInitController()
        {
            base.OnInitController();

            selectABH = ReqActionBind<ButtonAB>(false);
            selectABH.ActionBind.Init(selectKCR);
            selectABH.ActionBind.OnClick += OnClickSelect;

            dragABH = ReqActionBind<ButtonAB>(false);
            dragABH.ActionBind.Init(dragKCR);
            dragABH.ActionBind.OnClick += OnClickDrag;

            functionABH = ReqActionBind<ButtonAB>(false);
            functionABH.ActionBind.Init(functionKCR);
            functionABH.ActionBind.OnClick += OnClickFunction;


            foldABH = ReqActionBind<ButtonAB>(false);
            foldABH.ActionBind.Init(foldKCR);
            foldABH.ActionBind.OnClick += OnClickFold;

            placeABH = ReqActionBind<ButtonAB>(false);
            placeABH.ActionBind.Init(placeKCR);
            placeABH.ActionBind.OnClick += OnClickPlace;

            cancelABH = ReqActionBind<ButtonAB>(false);
            cancelABH.ActionBind.Init(cancelKCR);
            cancelABH.ActionBind.OnClick += OnClickCancel;

            // Focus changes now reach OnSetFocus, and the container's scrolling and directional
            // lookup go through ScrollTo and FindFocusElement.
            fec.OnSetFocus += OnSetFocus;
            fec.CustomScrollFocus = ScrollTo;
            fec.CustomFindFocusElement = FindFocusElement;
            dragHandle = new FocusDragHandle(pointerEventData);
        }

        private void OnClickDrag()
        {
            // currentSelect may be null or the root; EnterDragMode then returns without doing
            // anything.
            EnterDragMode(currentSelect);
        }

        protected override void OnEnableController()
        {
            base.OnEnableController();
            // Hides any placeholders left from an earlier drag when the controller is enabled
            // again.
            focusElementContainer?.HideAll();
        }

        /// <summary>
        /// Every frame in Drag mode, the drag handle is retargeted at the focused slot, using the
        /// same rules as OnSetFocus.
        /// </summary>
        private void LateUpdate()
        {
            switch (editMode)
            {
                case EditMode.Drag:
                    if (dragComponent && currentSelect)
                    {
                        // A focused placeholder targets its Parent's Child_HorizontalScroll
                        // sub-container, the row that holds the siblings.
                        if (currentSelect.IsDragModeElement)
                        {
                            if (component.TryGetNodeContainer(currentSelect.Parent, out NodeContainer nodeContainer))
                            {
                                // The enum is used as an index into subNodeContainer; the ?.
                                // passes a null target to DragTo when the lookup gives null.
                                dragHandle.DragTo(nodeContainer.subNodeContainer.GetValueSafe((int)UI_NodeSubNodeType.Child_HorizontalScroll)?.gameObject, currentSelect.DragPos);
                            }
                        }
                        else
                        {
                            // A node that cannot have children, and that has a Parent, targets its
                            // parent's row instead of its own content.
                            if (!currentSelect.OrganizationNodeUI.organization.CanHaveChild() &&
                                currentSelect.Parent)
                            {
                                if (component.TryGetNodeContainer(currentSelect.Parent, out NodeContainer nodeContainer))
                                {
                                    dragHandle.DragTo(nodeContainer.subNodeContainer
                                        .GetValueSafe((int)UI_NodeSubNodeType.Child_HorizontalScroll)?.gameObject, currentSelect.DragPos);
                                    // This break leaves the switch, so the node's own Content
                                    // fallback below is skipped.
                                    break;
                                }
                            }

                            // Otherwise the node's own Content sub-container is the target, so the
                            // dragged node would go under it as a child.
                            if (component.TryGetNodeContainer(currentSelect.OrganizationNodeUI.organization, out NodeContainer nodeContainer2))
                            {
                                dragHandle.DragTo(nodeContainer2.subNodeContainer
                                    .GetValueSafe((int)UI_NodeSubNodeType.Content)?.gameObject, currentSelect.DragPos);
                            }
                        }
                    }

                    break;
            }
        }

        private void OnClickCancel()
        {
            // Abandons the drag, then returns to Select with focus on the node that was being
            // dragged.
            dragHandle.Break();
            EnterSelectMode(dragComponent);
        }

        private void OnClickPlace()
        {
            // The drop target follows LateUpdate's first and last rules (placeholder goes to the
            // parent's row, node to its own Content), but without the no-children case; a missing
            // container breaks the drag instead of dropping.
            if (currentSelect.IsDragModeElement)
            {
                if (component.TryGetNodeContainer(currentSelect.Parent, out NodeContainer nodeContainer))
                {
                    dragHandle.DropTo(nodeContainer.subNodeContainer.GetValueSafe((int)UI_NodeSubNodeType.Child_HorizontalScroll)?.gameObject, currentSelect.DragPos);
                }
                else
                {
                    dragHandle.Break();
                }
            }
            else
            {
                if (component.TryGetNodeContainer(currentSelect.OrganizationNodeUI.organization, out NodeContainer nodeContainer))
                {
                    dragHandle.DropTo(nodeContainer.subNodeContainer.GetValueSafe((int)UI_NodeSubNodeType.Content)?.gameObject, currentSelect.DragPos);
                }
                else
                {
                    dragHandle.Break();
                }
            }
            
            // Runs after both the drop and the break, so the controller always leaves Drag mode
            // here.
            EnterSelectMode(dragComponent);
        }

        /// <summary>
        /// The parameter is named component and hides the field of that name, so in the delayed
        /// call component means the node to refocus.
        /// </summary>
        private void EnterSelectMode(OrganizationNodeFE component)
        {
            editMode = EditMode.Select;
            // ResetBoard shuts down every binding, and UpdateController then sets up only the
            // Select-mode ones for the current focus.
            ResetBoard();
            UpdateController();

            // Focus moves one frame later; the !fec check skips it if the container has been
            // destroyed by then.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
            {
                if (!fec)
                {
                    return;
                }

                fec.SetFocus(component);
            });
        }

        private void EnterDragMode(OrganizationNodeFE organizationNodeFe)
        {
            // Nodes with no UI, and the root, cannot be dragged.
            if (!organizationNodeFe || !organizationNodeFe.OrganizationNodeUI)
            {
                return;
            }

            if (organizationNodeFe.IsRoot)
            {
                return;
            }

            // ResetBoard forces Select mode and re-enables the back behaviour, so it must run
            // before Drag is set and the back behaviour is disabled.
            ResetBoard();

            editMode = EditMode.Drag;
            dragComponent = organizationNodeFe;
            dragHandle.StartDrag(organizationNodeFe.gameObject, organizationNodeFe.DragPos);

            defaultBackBehaviour.enabled = false;

            // Sets up the place, cancel and fold bindings and builds the placeholders for the
            // focused node.
            UpdateController();

            // One frame later, focus moves to the element on the dragged organization's
            // originPlaceholder.currentNode; here component is the graph field.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
            {
                if (!component || !organizationNodeFe)
                {
                    return;
                }

                if (component.TryGetNodeContainer(organizationNodeFe.OrganizationNodeUI.organization, out var container))
                {
                    fec.SetFocus(container.originPlaceholder.currentNode.GetComponent<FocusElement>());
                }
            });
        }

        /// <summary>
        /// Up moves to the parent organization's node: a placeholder's Parent, or the node's
        /// organization.parent. Left, LeftUp and DownLeft use the default lookup, and every other
        /// direction returns null.
        /// </summary>
        private FocusElement FindFocusElement(Vector2 dir, FocusElement cur, Func<Vector2, FocusElement, FocusElement> defaultCall)
        {
            if (cur is not OrganizationNodeFE organizationNodeFE)
            {
                return null;
            }

            switch (FocusElementContainer.GetDirection(dir))
            {
                case DirectionType.Up:
                {
                    OrganizationBase parentOrganization = organizationNodeFE.IsDragModeElement ?
                        organizationNodeFE.Parent :
                        organizationNodeFE.OrganizationNodeUI.organization.parent;

                    if (parentOrganization == null)
                    {
                        return null;
                    }

                    // A missing container or FocusElement breaks out of the switch to the final
                    // return of null.
                    if (!component.TryGetNodeContainer(parentOrganization as Organization, out var container))
                    {
                        break;
                    }

                    if (!container.currentNode.TryGetComponent<FocusElement>(out var nextElement))
                    {
                        break;
                    }

                    return nextElement;
                }
                case DirectionType.Left:
                case DirectionType.LeftUp:
                case DirectionType.DownLeft:
                {
                    return defaultCall(dir, cur);
                }
            }

            return null;
        }

        protected override void OnDisableController()
        {
            // Clears the pointer position and raycast target shared with dragHandle before any
            // drag is broken.
            pointerEventData.position = Vector2.zero;
            pointerEventData.pointerCurrentRaycast = new RaycastResult { gameObject = null };

            switch (editMode)
            {
                // A drag still active on disable is broken and its node forgotten, so re-enabling
                // starts with no drag.
                case EditMode.Drag:

                    dragHandle.Break();
                    dragComponent = null;
                    break;
            }

            ResetBoard();
            base.OnDisableController();
        }

        private void OnSetFocus(FocusElement obj)
        {
            // Runs first so that currentSelect is the newly focused element before the drag handle
            // is retargeted.
            UpdateController();

            switch (editMode)
            {
                case EditMode.Drag:
                    if (dragComponent)
                    {
                        // Same retargeting rules as LateUpdate: a placeholder targets its Parent's
                        // row, a node that cannot have children targets its parent's row, and any
                        // other node targets its own Content.
                        if (currentSelect.IsDragModeElement)
                        {
                            if (component.TryGetNodeContainer(currentSelect.Parent, out NodeContainer nodeContainer))
                            {
                                dragHandle.DragTo(nodeContainer.subNodeContainer.GetValueSafe((int)UI_NodeSubNodeType.Child_HorizontalScroll)?.gameObject, currentSelect.DragPos);
                            }
                        }
                        else
                        {
                            if (!currentSelect.OrganizationNodeUI.organization.CanHaveChild() &&
                                currentSelect.Parent)
                            {
                                if (component.TryGetNodeContainer(currentSelect.Parent, out NodeContainer nodeContainer))
                                {
                                    dragHandle.DragTo(nodeContainer.subNodeContainer
                                        .GetValueSafe((int)UI_NodeSubNodeType.Child_HorizontalScroll)?.gameObject, currentSelect.DragPos);
                                    break;
                                }
                            }
                            
                            if (component.TryGetNodeContainer(currentSelect.OrganizationNodeUI.organization, out NodeContainer nodeContainer2))
                            {
                                dragHandle.DragTo(nodeContainer2.subNodeContainer.GetValueSafe((int)UI_NodeSubNodeType.Content)?.gameObject, currentSelect.DragPos);
                            }
                        }
                    }
                    break;
            }
        }

        private void UpdateController()
        {
            // Focus on anything but an OrganizationNodeFE leaves currentSelect and every binding
            // unchanged.
            if (fec.CurrentFocusElement is not OrganizationNodeFE organizationNodeFe)
            {
                return;
            }

            currentSelect = organizationNodeFe;

            switch (editMode)
            {
                case EditMode.Select:
                {
                    // Select mode shows no placeholders; select and drag are always available.
                    focusElementContainer?.HideAll();

                    if (activeActionBindHandles.Add(selectABH))
                    {
                        selectABH.Setup();
                    }

                    if (activeActionBindHandles.Add(dragABH))
                    {
                        dragABH.Setup();
                    }

                    // The function binding is live only while the node's ManagementCoreRoot exists
                    // and is active; otherwise it is removed and shut down if present.
                    if (organizationNodeFe.OrganizationNodeUI.ManagementCoreRoot &&
                        organizationNodeFe.OrganizationNodeUI.ManagementCoreRoot.activeSelf)
                    {
                        if (activeActionBindHandles.Add(functionABH))
                        {
                            functionABH.Setup();
                        }
                    }
                    else if (activeActionBindHandles.Remove(functionABH))
                    {
                        functionABH.Shutdown();
                    }

                    // The fold binding follows whether the node has a foldToggle, in both modes.
                    if (organizationNodeFe.OrganizationNodeUI.foldToggle)
                    {
                        if (activeActionBindHandles.Add(foldABH))
                        {
                            foldABH.Setup();
                        }
                    }
                    else if (activeActionBindHandles.Remove(foldABH))
                    {
                        foldABH.Shutdown();
                    }

                    break;
                }
                case EditMode.Drag:
                {
                    // Rebuilds the placeholders for the new focus before the place and cancel
                    // bindings are set up.
                    UpdateDragModeFocusElements();

                    if (activeActionBindHandles.Add(placeABH))
                    {
                        placeABH.Setup();
                    }

                    if (activeActionBindHandles.Add(cancelABH))
                    {
                        cancelABH.Setup();
                    }

                    if (organizationNodeFe.OrganizationNodeUI.foldToggle)
                    {
                        if (activeActionBindHandles.Add(foldABH))
                        {
                            foldABH.Setup();
                        }
                    }
                    else if (activeActionBindHandles.Remove(foldABH))
                    {
                        foldABH.Shutdown();
                    }

                    break;
                }
            }
        }

        private void UpdateDragModeFocusElements()
        {
            // With nothing focused, all placeholders are hidden.
            if (!currentSelect)
            {
                focusElementContainer?.HideAll();
                return;
            }

            // Moving between placeholders keeps the current set, so they are not rebuilt on each
            // step.
            if (currentSelect.IsDragModeElement)
            {
                return;
            }

            if (focusElementContainer == null)
            {
                focusElementContainer = new SimpleElementContainer<OrganizationNodeFE>(focusElementPrefab, focusElementParent);
            }

            // The scope hands out elements through TakeOne; the early returns below still leave
            // the using block, so the scope is disposed.
            using (var scope = focusElementContainer.InitVisibleElementByScope())
            {
                // A root organization has no parent, so no placeholders are placed.
                var parentOrganizationObj = currentSelect.OrganizationNodeUI.organization.parent as Organization;
                if (parentOrganizationObj == null)
                {
                    return;
                }

                if (!component.TryGetNodeContainer(parentOrganizationObj, out var container))
                {
                    return;
                }


                // Each sibling with a container gets one placeholder. For example, children A, B
                // and C give three placeholders, one in front of each.
                foreach (var child in parentOrganizationObj.childs)
                {
                    if (!component.TryGetNodeContainer(child, out var childContainer))
                    {
                        continue;
                    }

                    var el = scope.TakeOne();
                    el.FC = this;
                    el.Parent = parentOrganizationObj;

                    // After SetParent the placeholder is the last child; moving it to the
                    // sibling's index shifts the sibling up by one, so the placeholder sits just
                    // before it.
                    el.transform.SetParent(childContainer.transform.parent);
                    var parentIndex = childContainer.transform.GetSiblingIndex();
                    el.transform.SetSiblingIndex(parentIndex);
                    el.IsDragModeElement = true;
                }
            }
        }

        private void ScrollTo(FocusElement obj)
        {
            if (obj is not OrganizationNodeFE organizationNodeFE)
            {
                return;
            }

            if (organizationNodeFE.IsDragModeElement)
            {
                // Shifts the content by the offset between the target and the scroll rect's
                // position. For example, a target at x 500 with the rect at x 300 moves the layout
                // by −200, bringing the target onto the rect's position.
                var dis = organizationNodeFE.transform.position - component.scrollRect.transform.position;
                component.childSizeLayout.transform.position -= dis;
            }
            else
            {
                if (!organizationNodeFE.OrganizationNodeUI)
                {
                    return;
                }

                // Real nodes are positioned by their container's NodeRoot, and only when the graph
                // block is a NodeContainer.
                if (!component.TryGetGraphBlock(organizationNodeFE.OrganizationNodeUI.organization, out var block) ||
                    block is not NodeContainer container)
                {
                    return;
                }

                var dis = container.NodeRoot.position - component.scrollRect.transform.position;
                component.childSizeLayout.transform.position -= dis;
            }

            // Clamping the normalized positions to 0–1 keeps the content from being scrolled past
            // its edges after the shift.
            component.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(component.scrollRect.horizontalNormalizedPosition);
            component.scrollRect.verticalNormalizedPosition = Mathf.Clamp01(component.scrollRect.verticalNormalizedPosition);
        }

        private void OnClickSelect()
        {
            if (!currentSelect || !currentSelect.OrganizationNodeUI)
            {
                return;
            }

            currentSelect.OrganizationNodeUI.ClickNode();
        }

        private void OnClickFunction()
        {
            if (!currentSelect || !currentSelect.OrganizationNodeUI)
            {
                return;
            }

            // ForcePush comes before HighLightItem(0).
            PushObjectInspectorFC.ForcePush();
            currentSelect.OrganizationNodeUI.HighLightItem(0);
        }

        private void OnClickFold()
        {
            if (!currentSelect || !currentSelect.OrganizationNodeUI)
            {
                return;
            }

            if (currentSelect.OrganizationNodeUI.foldToggle != null)
            {
                // Flips the toggle's isOn, which folds or unfolds the node.
                currentSelect.OrganizationNodeUI.foldToggle.isOn = !currentSelect.OrganizationNodeUI.foldToggle.isOn;
            }
        }

        private void ResetBoard()
        {
            editMode = EditMode.Select;

            // Every live handle is shut down first and the set is cleared afterwards, so the set
            // is not changed while it is being enumerated.
            foreach (var actionBindHandle in activeActionBindHandles)
            {
                actionBindHandle.Shutdown();
            }

            activeActionBindHandles.Clear();
            defaultBackBehaviour.enabled = true;
        }
    }
}
