/*
 * Drives input for the club character plan panel in two modes. In Select mode, the optional press
 * and delete binds are set up or shut down to match the focused ClubCharacterSlotFE.
 * EnterPlaceMode switches to Place mode and calls commonFSC.Push; the focused slot then becomes
 * the drag target for the card that called it, follows focus through OnSetFocus and is dropped on
 * the place button. activeActionBindHandles records which optional binds are live, so that
 * disabling the controller can shut all of them down and return the mode to Select.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ClubNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
    using InputNs;
    using InputNs.ActionBindNs;

    public class ClubCharacterPlanFC : FocusController
    {
        /// <summary>
        /// Select: press and delete binds follow the focused slot. Place: the focused slot is the
        /// drag target for placeComponent.
        /// </summary>
        public enum EditMode
        {
            Select,
            Place,
        }

        [UnityEngine.SerializeField] protected CommonFSC commonFSC;
        [UnityEngine.SerializeField] protected CommonFEC commonFEC;
        [UnityEngine.SerializeField] private KeyConfigRef<ButtonKeyConfig> pressKCR;
        [UnityEngine.SerializeField] private KeyConfigRef<ButtonKeyConfig> deleteKCR;
        [UnityEngine.SerializeField] private KeyConfigRef<ButtonKeyConfig> cancelKCR;
        [UnityEngine.SerializeField] private KeyConfigRef<ButtonKeyConfig> placeKCR;
        /// <summary>
        /// ResetBoard sets this back to Select on every disable, so Place lasts only until the
        /// controller is next disabled.
        /// </summary>
        EditMode editMode = EditMode.Select;

        ClubCharacterSlotFE curClubCharacterSlotFE;
        /// <summary>
        /// Holds only the optional binds that are currently set up (press, delete, place); cancel
        /// is never added, so ResetBoard leaves it alone.
        /// </summary>
        HashSet<IActionBindHandle> activeActionBindHandles = new HashSet<IActionBindHandle>();
        ClubCharacterPlanPanel clubCharacterPlanPanel;

        IActionBindHandle<ButtonAB> pressABH;
        IActionBindHandle<ButtonAB> deleteABH;
        IActionBindHandle<ButtonAB> cancelABH;
        /// <summary>
        /// Passed to the FocusDragHandle at init; OnDisableController resets its position and
        /// raycast target.
        /// </summary>
        private PointerEventData pointerEventData;

        void Awake()
        {
            pointerEventData = new PointerEventData(EventSystem.current);
        }

        protected override void OnInitController()
        {
            base.OnInitController();
            cancelABH = this.ReqActionBind<ButtonAB>(true);
            cancelABH.ActionBind.Init(cancelKCR);
            cancelABH.ActionBind.OnClick += OnClickCancel;
            pressABH = this.ReqActionBind<ButtonAB>();
            pressABH.ActionBind.Init(pressKCR);
            pressABH.ActionBind.OnClick += OnPressClick;
            deleteABH = this.ReqActionBind<ButtonAB>();
            deleteABH.ActionBind.Init(deleteKCR);
            deleteABH.ActionBind.OnClick += OnDeleteClick;
            // placeDragHandle and placeABH are declared further down, next to the place-mode
            // state.
            placeDragHandle = new FocusDragHandle(pointerEventData);
            placeABH = this.ReqActionBind<ButtonAB>();
            placeABH.ActionBind.Init(placeKCR);
            placeABH.ActionBind.OnClick += OnPlacePress;

            // Subscribing to focus changes and then running UpdateController right away makes the
            // optional binds match the slot that is already focused.
            commonFEC.OnSetFocus += OnSetFocus;
            UpdateController();
        }

        protected override void OnEnableController()
        {
            base.OnEnableController();
            // The panel lookup is cached after the first enable that finds one.
            if (clubCharacterPlanPanel == null)
            {
                clubCharacterPlanPanel = GetComponentInParent<ClubCharacterPlanPanel>();
            }

            if (clubCharacterPlanPanel)
            {
                ClubFormationPlaner target = clubCharacterPlanPanel.CurClubFormationPlaner;
                if (target)
                {
                    // Focus(0.1f) is called only when the current planner's court implements
                    // IClubTrainCourt and has CurrentFurniture set.
                    if (target.CurCourt is IClubTrainCourt clubTrainCourt && clubTrainCourt.CurrentFurniture != null)
                    {
                        var curCourtCameraTarget = clubTrainCourt.CurrentFurniture;
                        curCourtCameraTarget.Focus(0.1f);
                    }
                }
            }

            // The pooled list's scope is disposed when the using block ends, including on the
            // early return in Place mode.
            using (CollectionPool.GetCollectionScope<List<ClubFormationPlaner>>(out var allClubFormationPlaners))
            {
                var curClubFormationPlaner = clubCharacterPlanPanel.CurClubFormationPlaner;
                clubCharacterPlanPanel.GetAllClubFormationPlaner(allClubFormationPlaners);
                foreach (var clubFormationPlaner in allClubFormationPlaners)
                {
                    // Only slots on the current planner stay interactable; for example, with three
                    // planners the slots of the other two are all set non-interactable.
                    bool isSelfActive = clubFormationPlaner == curClubFormationPlaner;
                    foreach (var clubStrategyPointWidget in clubFormationPlaner.ballGamePoints.Elements)
                    {
                        if (clubStrategyPointWidget.TryGetComponent(out ClubCharacterSlotFE clubCharacterSlotFe))
                        {
                            clubCharacterSlotFe.Interactable = isSelfActive;
                        }
                    }
                }

                // 需要一个可以聚焦的元素
                if (commonFEC.CurrentFocusElement && !commonFEC.CurrentFocusElement.Interactable)
                {
                    ((IFocusElementContainerController)commonFEC).FocusFirst();
                }

                // The binds were shut down on disable, so they are set up again for the focused slot.
                UpdateController();

                // In Place mode, focus moves to the first active, enabled slot on the current
                // planner that has no Member; if there is none, focus stays where it is.
                switch (editMode)
                {
                    case EditMode.Select:
                        break;
                    case EditMode.Place:
                    {
                        // Without a current planner this behaves as Select and does nothing more.
                        if (!curClubFormationPlaner)
                        {
                            goto case EditMode.Select;
                        }

                        foreach (var clubStrategyPointWidget in curClubFormationPlaner.ballGamePoints.Elements)
                        {
                            if (clubStrategyPointWidget.isActiveAndEnabled && clubStrategyPointWidget.GenericData.Member == null)
                            {
                                if (clubStrategyPointWidget.TryGetComponent(out ClubCharacterSlotFE clubCharacterSlotFe))
                                {
                                    commonFEC.SetFocus(clubCharacterSlotFe);
                                    return;
                                }
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes curClubCharacterSlotFE from the container's focused element, then sets up or
        /// shuts down the binds for the current mode. Setup is guarded by HashSet.Add returning
        /// true, so a bind that is already live is not set up twice.
        /// </summary>
        void UpdateController()
        {
            if (commonFEC.CurrentFocusElement is ClubCharacterSlotFE clubCharacterSlotFE)
            {
                curClubCharacterSlotFE = clubCharacterSlotFE;
            }
            else
            {
                curClubCharacterSlotFE = null;
            }

            switch (editMode)
            {
                case EditMode.Select:
                {
                    if (curClubCharacterSlotFE)
                    {
                        if (activeActionBindHandles.Add(pressABH))
                        {
                            pressABH.Setup();
                        }
                    }
                    else
                    {
                        activeActionBindHandles.Remove(pressABH);
                        pressABH.Shutdown();
                    }

                    // Delete is offered only when the focused slot's widget holds a Member; for
                    // example, an empty focused slot gets press but not delete.
                    if (curClubCharacterSlotFE && curClubCharacterSlotFE.ClubStrategyPointWidget.GenericData.Member != null)
                    {
                        if (activeActionBindHandles.Add(deleteABH))
                        {
                            deleteABH.Setup();
                        }
                    }
                    else
                    {
                        if (activeActionBindHandles.Remove(deleteABH))
                        {
                            deleteABH.Shutdown();
                        }
                    }

                }
                    break;
                case EditMode.Place:
                {
                    if (curClubCharacterSlotFE)
                    {
                        // StartDrag runs on every UpdateController call while a slot is focused in
                        // Place mode, with placeComponent's GameObject as the dragged source.
                        placeDragHandle.StartDrag(placeComponent.gameObject, curClubCharacterSlotFE);

                        if (activeActionBindHandles.Add(placeABH))
                        {
                            placeABH.Setup();
                        }
                    }
                    else
                    {
                        activeActionBindHandles.Remove(placeABH);
                        placeABH.Shutdown();
                    }
                }
                    break;
            }
        }


        /// <summary>
        /// Binds are refreshed first so that curClubCharacterSlotFE is current before DragTo moves
        /// the drag onto it.
        /// </summary>
        void OnSetFocus(FocusElement focusElement)
        {
            UpdateController();
            switch (editMode)
            {
                case EditMode.Select:
                    break;
                case EditMode.Place:
                    placeDragHandle.DragTo(curClubCharacterSlotFE);
                    break;
            }
        }

        /// <summary>
        /// Drops onto the focused slot, then calls commonFSC.Pop to match the Push in
        /// EnterPlaceMode.
        /// </summary>
        void OnPlacePress()
        {
            placeDragHandle.DropTo(curClubCharacterSlotFE);
            commonFSC.Pop();
        }

        PointerEventData rightClickEventData;

        /// <summary>
        /// Deletes by sending a synthetic right-button click through ExecuteEvents to the
        /// IPointerClickHandler components on the slot widget's GameObject. UpdateController then
        /// runs so that the delete bind follows the slot's new Member state.
        /// </summary>
        void OnDeleteClick()
        {
            if (!curClubCharacterSlotFE)
            {
                return;
            }

            // Created on the first delete and reused afterwards; only its button is set before
            // each send.
            rightClickEventData ??= new PointerEventData(EventSystem.current);

            rightClickEventData.button = PointerEventData.InputButton.Right;

            // UnityEngine.EventSystems.ExecuteEvents
            ExecuteEvents.Execute<IPointerClickHandler>(curClubCharacterSlotFE.ClubStrategyPointWidget.gameObject, rightClickEventData, ExecuteEvents.pointerClickHandler);

            UpdateController();
        }

        void OnPressClick()
        {
        }


        /// <summary>
        /// Both modes call commonFSC.Pop; the mode itself goes back to Select in ResetBoard when
        /// the controller is disabled.
        /// </summary>
        void OnClickCancel()
        {
            switch (editMode)
            {
                case EditMode.Select:
                    commonFSC.Pop();
                    break;
                case EditMode.Place:
                    commonFSC.Pop();
                    break;
            }
        }

        /// <summary>
        /// Clears the shared pointer data's position and raycast target and breaks any drag in
        /// progress. ResetBoard then shuts down every tracked bind, so no optional bind is live
        /// until UpdateController runs on the next enable.
        /// </summary>
        protected override void OnDisableController()
        {
            base.OnDisableController();
            pointerEventData.position = Vector2.zero;
            pointerEventData.pointerCurrentRaycast = new RaycastResult(){gameObject = null};

            switch (editMode)
            {
                case EditMode.Place:
                    placeDragHandle.Break();
                    break;
            }

            ResetBoard();
        }

        void ResetBoard()
        {
            editMode = EditMode.Select;
            // Shuts each handle down while iterating and clears the set only afterwards, because
            // changing a HashSet inside foreach would throw.
            foreach (var handle in activeActionBindHandles)
            {
                handle.Shutdown();
            }

            activeActionBindHandles.Clear();
        }

        /// <summary>
        /// The component passed to EnterPlaceMode, such as a ClubCharacterCardFC; its GameObject is
        /// the drag source in Place mode.
        /// </summary>
        Component placeComponent;
        private FocusDragHandle placeDragHandle;
        private IActionBindHandle<ButtonAB> placeABH;

        /// <summary>
        /// Records the mode and source component before the Push, so Place mode is already set when
        /// the controller is next enabled.
        /// </summary>
        public void EnterPlaceMode(Component component, CharacterEntity characterEntity)
        {
            editMode = EditMode.Place;
            placeComponent = component;
            commonFSC.Push();
        }
    }
}
