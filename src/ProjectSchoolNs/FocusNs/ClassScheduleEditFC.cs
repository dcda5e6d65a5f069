/*
 * Drives button-based editing of a weekly lesson plan grid made of CourseSlotFE elements, using
 * one of four modes. Select mode offers a context menu, delete and cancel. Copy and Swap are
 * entered from that menu, and Brush is entered from CourseCardFC; in those three modes a
 * FocusDragHandle follows the focused slot and drops on a button press. UpdateController runs on
 * every focus change and adds or removes the current mode's action binds through the shared
 * activeActionBindHandles set, which ResetBoard empties. Each Enter*Mode call stores the mode and
 * its source, limits which slots are interactable and pushes commonFSC.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions;
using ActionBindNs = ProjectSchoolNs.InputNs.ActionBindNs;
using PresetNs = ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.FocusNs
{
    public partial class ClassScheduleEditFC : FocusController<ClassLessonPlanUI>
    {
        /// <summary>
        /// Select is the default and the state ResetBoard returns to; each of the other three has
        /// its own drag handle and a source field set by its Enter method.
        /// </summary>
        public enum EditMode { Select = 0, Brush = 1, Copy = 2, Swap = 3 }
        [SerializeField]
        private CourseSlotFE[] courseSlotFEs;
        /// <summary>
        /// Slot last seen with focus; UpdateController only overwrites it when focus is on a
        /// CourseSlotFE, so it can differ from the current focus.
        /// </summary>
        private CourseSlotFE curCourseSlotFE;
        [SerializeField]
        private CommonFSC commonFSC;
        [SerializeField]
        private CommonFEC commonFEC;
        private EditMode editMode = EditMode.Select;

        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> pressKCR;
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> deleteKCR;
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> cancelKCR;
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> brushPressKCR;
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> copyPressKCR;
        [SerializeField]
        private PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> swapKCR;

        /// <summary>
        /// Navigation that commonFEC had at Awake, captured before any Enter*Mode method replaces
        /// it with CrossLevelNavMode.None.
        /// </summary>
        private CrossLevelNavigation defaultCrossLevelNavigation;
        private IActionBindHandle<ActionBindNs.ButtonAB> cancelABH;

        /// <summary>
        /// One pointer event shared by all three drag handles; OnDisableController clears its
        /// position and raycast.
        /// </summary>
        private PointerEventData pointerEventData;
        private IActionBindHandle<ActionBindNs.ButtonAB> pressABH;
        private IActionBindHandle<ActionBindNs.ButtonAB> deleteABH;
        private Component brushComponent;
        private FocusDragHandle brushDragHandle;
        /// <summary>
        /// True while the brush button is held, so each focus move paints the slot it reaches
        /// instead of only dragging over it.
        /// </summary>
        private bool isBrushPress = false;
        private IActionBindHandle<ActionBindNs.ButtonAB> brushPressABH;

        private CourseSlotFE copyComponent;
        private FocusDragHandle copyDragHandle;
        /// <summary>
        /// True while the copy button is held, so each focus move drops a copy on the slot it
        /// reaches.
        /// </summary>
        private bool isCopyPrsss = false;
        private IActionBindHandle<ActionBindNs.ButtonAB> copyPressABH;
        private IActionBindHandle<ActionBindNs.ButtonAB> swapABH;

        private CourseSlotFE swapComponent;
        private FocusDragHandle swapDragHandle;
        /// <summary>
        /// Slots per day in courseSlotFEs: one header plus six lessons, which is why course indices
        /// advance by daySlotCount - 1 per day.
        /// </summary>
        private const int daySlotCount = 7;
        private const int dayCount = 5;

        protected override void Awake()
        {
            base.Awake();
            defaultCrossLevelNavigation = commonFEC.CrossLevelNavigation;
            pointerEventData = new PointerEventData(EventSystem.current);
            // Example: i = 15 gives dayI 1 and dayIndex 2, so the slot is the First lesson of day
            // 2, with DayCourseIndex 0 and CourseIndex 0 + 2 * 6 = 12. i = 13 gives dayI 6, a Last
            // slot with CourseIndex 5 + 6 = 11.
            for (int i = 0; i < courseSlotFEs.Length; i++)
            {
                CourseSlotFE courseSlotFE = courseSlotFEs[i];
                int dayI = i % daySlotCount;
                int dayIndex = i / daySlotCount;
                courseSlotFE.DayIndex = dayIndex;
                courseSlotFE.CanTips = CanTips;
                // Column 0 is the day header; it gets no course indices and skips the lesson
                // typing below.
                if (dayI == 0)
                {
                    courseSlotFE.Type = CourseSlotFE.SlotType.Day;
                    courseSlotFE.DayIndex = dayIndex;
                    continue;
                }
                int dayCourseIndex = dayI - 1;
                int courseIndex = dayCourseIndex + dayIndex * (daySlotCount - 1);
                courseSlotFE.DayCourseIndex = dayCourseIndex;
                courseSlotFE.CourseIndex = courseIndex;
                // First and Last mark the first and final lesson columns, which EnterBrushMode
                // matches to Matin and Club cards.
                courseSlotFE.Type = dayI switch
                {
                    1 => CourseSlotFE.SlotType.First,
                    daySlotCount - 1 => CourseSlotFE.SlotType.Last,
                    _ => CourseSlotFE.SlotType.Normal,
                };
            }
        }

        /// <summary>
        /// Handed to every slot as its tooltip gate, so tooltips show only in Select mode and not
        /// during a drag.
        /// </summary>
        private bool CanTips()
        {
            return editMode == EditMode.Select;
        }

        /// <summary>
        /// Creates every handle here but sets none up; UpdateController adds the ones each mode
        /// needs, and the call at the end does so for the current focus.
        /// </summary>
        protected override void OnInitController()
        {
            base.OnInitController();

            cancelABH = this.ReqActionBind<ActionBindNs.ButtonAB>(false);
            cancelABH.ActionBind.Init(cancelKCR);
            cancelABH.ActionBind.OnClick += OnClickCancel;

            pressABH = this.ReqActionBind<ActionBindNs.ButtonAB>(false);
            pressABH.ActionBind.Init(pressKCR);
            pressABH.ActionBind.OnClick += OnPressClick;

            deleteABH = this.ReqActionBind<ActionBindNs.ButtonAB>(false);
            deleteABH.ActionBind.Init(deleteKCR);
            deleteABH.ActionBind.OnClick += OnDeleteClick;

            brushDragHandle = new FocusDragHandle(pointerEventData);
            brushPressABH = this.ReqActionBind<ActionBindNs.ButtonAB>(false);
            brushPressABH.ActionBind.Init(brushPressKCR);
            // Brush holds depend on the handler being a ClickIH; otherwise neither event is
            // hooked, isBrushPress stays false and the brush only drags.
            if (brushPressABH.ActionBind.Handler is ActionBindNs.BaseButtonAB.ClickIH handler)
            {
                handler.OnPerformed += OnBrushPressPerformed;
                handler.OnCanceled += OnBrushPressCanceled;
            }

            copyDragHandle = new FocusDragHandle(pointerEventData);
            copyPressABH = this.ReqActionBind<ActionBindNs.ButtonAB>(false);
            copyPressABH.ActionBind.Init(copyPressKCR);
            if (copyPressABH.ActionBind.Handler is ActionBindNs.BaseButtonAB.ClickIH copyHandler)
            {
                copyHandler.OnPerformed += OnCopyPressPerformed;
                copyHandler.OnCanceled += OnCopyPressCanceled;
            }

            swapDragHandle = new FocusDragHandle(pointerEventData);
            swapABH = this.ReqActionBind<ActionBindNs.ButtonAB>(false);
            swapABH.ActionBind.Init(swapKCR);
            swapABH.ActionBind.OnClick += OnSwapPress;

            // Every focus change in commonFEC goes through OnSetFocus, which refreshes binds and
            // moves any drag.
            commonFEC.OnSetFocus += OnSetFocus;
            UpdateController();
        }

        /// <summary>
        /// Drops the swap source on the focused slot, then returns to Select mode with focus there.
        /// One swap ends the mode, whereas Copy stays open for more drops.
        /// </summary>
        private void OnSwapPress()
        {
            swapDragHandle.DropTo(curCourseSlotFE);
            EnterSelectMode(curCourseSlotFE);
        }
        private void OnCopyPressCanceled()
        {
            isCopyPrsss = false;
        }

        /// <summary>
        /// Drops one copy at once; while the button stays held, OnSetFocus drops again on each slot
        /// reached.
        /// </summary>
        private void OnCopyPressPerformed()
        {
            isCopyPrsss = true;
            copyDragHandle.OnceDropTo(curCourseSlotFE);
        }
        /// <summary>
        /// In Select or Brush mode, cancel pops commonFSC. In Copy or Swap mode, it abandons the
        /// drag and returns to Select mode with focus on the source slot.
        /// </summary>
        private void OnClickCancel()
        {
            switch (editMode)
            {
                case EditMode.Select:
                    commonFSC.Pop();
                    break;
                case EditMode.Brush:
                    commonFSC.Pop();
                    break;
                case EditMode.Copy:
                    copyDragHandle.Break();
                    EnterSelectMode(copyComponent);
                    break;
                case EditMode.Swap:
                    swapDragHandle.Break();
                    EnterSelectMode(swapComponent);
                    break;
            }
        }

        /// <summary>
        /// Clears the shared pointer and breaks whichever drag the mode left open. ResetBoard then
        /// shuts all binds and returns to Select, and base runs last.
        /// </summary>
        protected override void OnDisableController()
        {
            pointerEventData.position = Vector2.zero;
            pointerEventData.pointerCurrentRaycast = new RaycastResult() { gameObject = null };
            switch (editMode)
            {
                case EditMode.Brush:
                    isBrushPress = false;
                    brushDragHandle.Break();
                    break;
                case EditMode.Copy:
                    isCopyPrsss = false;
                    copyDragHandle.Break();
                    break;
                case EditMode.Swap:
                    swapDragHandle.Break();
                    break;
                case EditMode.Select:
                    break;
            }
            ResetBoard();
            base.OnDisableController();
        }
        /// <summary>
        /// Builds a context menu for the focused slot and opens it only when at least one entry was
        /// added.
        /// </summary>
        private void OnPressClick()
        {
            if (curCourseSlotFE == null)
            {
                return;
            }

            List<CommonUIMenu.CommonUIMenuElement> elements = new List<CommonUIMenu.CommonUIMenuElement>();
            switch (curCourseSlotFE.Type)
            {
                // Day headers offer copying or moving the whole day.
                case CourseSlotFE.SlotType.Day:
                    // These callbacks read the curCourseSlotFE field when an entry is chosen, not
                    // the slot that was focused when the menu was built.
                    elements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetSprite("I_icon_Copy_00"), Framework.I18nMgr.GetText("复制整日课程"), () =>
                    {
                        EnterCopyMode(curCourseSlotFE);
                    }));
                    elements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetSprite("I_icon_Move_00"), Framework.I18nMgr.GetText("移动整日课程"), () =>
                    {
                        EnterSwapMode(curCourseSlotFE);
                    }));
                    break;
                case CourseSlotFE.SlotType.First:
                case CourseSlotFE.SlotType.Normal:
                case CourseSlotFE.SlotType.Last:
                    ClassLessonSlotBlock lessonSlotBlock = component.LessonSlotBlocks[curCourseSlotFE.CourseIndex];
                    LessonSlot.Layer layer = lessonSlotBlock.LessonSlot.ActiveLayer;
                    // Lessons without a set active layer get no entries, so no menu opens for
                    // them.
                    if (layer.IsSet)
                    {
                        elements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetSprite("I_icon_Copy_00"), Framework.I18nMgr.GetText("复制"), () =>
                        {
                            EnterCopyMode(curCourseSlotFE);
                        }));
                        elements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetSprite("I_icon_Move_00"), Framework.I18nMgr.GetText("移动"), () =>
                        {
                            EnterSwapMode(curCourseSlotFE);
                        }));
                        LessonCell cell = lessonSlotBlock.Cells[layer.LayerIndex];
                        // The explicit null test together with Unity's bool conversion also skips
                        // a cell whose object has been destroyed.
                        if (cell != null && cell)
                        {
                            // Teacher switching is offered only while the teacher slot and its
                            // panel are active and interactable; facility switching below follows
                            // the same rule.
                            if (cell.teacherSlot && cell.teacherSlot.isActiveAndEnabled && cell.teacherSlot.CharacterSlotPanel && cell.teacherSlot.CharacterSlotPanel.interactable)
                            {
                                elements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetSprite("I_icon_Teacher_small"), Framework.I18nMgr.GetText("切换教师"), () =>
                                {
                                    // Defers the click two frames, then checks again that the cell
                                    // and its teacher slot still exist before invoking the panel's
                                    // button.
                                    Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
                                    {
                                        if (cell && cell.teacherSlot)
                                        {
                                            cell.teacherSlot.CharacterSlotPanel.onClick.Invoke();
                                        }
                                    });
                                }));
                            }
                            if (cell.facilitySlot && cell.facilitySlot.isActiveAndEnabled && cell.facilitySlot.facilitySelectBtn && cell.facilitySlot.facilitySelectBtn.interactable)
                            {
                                elements.Add(new CommonUIMenu.CommonUIMenuElement(SpriteTable.GetSprite("I_icon_Facility_small_00"), Framework.I18nMgr.GetText("切换设施"), () =>
                                {
                                    Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
                                    {
                                        if (cell && cell.facilitySlot)
                                        {
                                            cell.facilitySlot.facilitySelectBtn.onClick.Invoke();
                                        }
                                    });
                                }));
                            }
                        }
                    }
                    break;
            }

            if (elements.Count > 0)
            {
                CommonUIMenu.NewMenu(curCourseSlotFE.rectTransform(), "", elements);
            }
        }

        /// <summary>
        /// Does nothing with no focus or on a day header. After the block clears the lesson,
        /// UpdateController re-evaluates the delete bind, which is dropped once the active layer is
        /// no longer set.
        /// </summary>
        private void OnDeleteClick()
        {
            if (!curCourseSlotFE || curCourseSlotFE.Type == CourseSlotFE.SlotType.Day)
            {
                return;
            }
            component.LessonSlotBlocks[curCourseSlotFE.CourseIndex].OnRightClickCharacterElement();
            UpdateController();
        }

        /// <summary>
        /// Drops the brush on the current slot at once; further drops follow focus moves while the
        /// button is held.
        /// </summary>
        private void OnBrushPressPerformed()
        {
            isBrushPress = true;
            brushDragHandle.OnceDropTo(curCourseSlotFE);
        }
        private void OnBrushPressCanceled()
        {
            isBrushPress = false;
        }

        /// <summary>
        /// Runs on each focus change: UpdateController refreshes binds and the drag start, then the
        /// active drag moves to the new slot, or drops there when the brush or copy button is held.
        /// Swap only drags here and drops through swapABH.
        /// </summary>
        private void OnSetFocus(FocusElement focusElement)
        {
            UpdateController();
            switch (editMode)
            {
                case EditMode.Brush:
                    if (isBrushPress)
                    {
                        brushDragHandle.OnceDropTo(curCourseSlotFE);
                        break;
                    }
                    brushDragHandle.DragTo(curCourseSlotFE);
                    break;
                case EditMode.Copy:
                    if (isCopyPrsss)
                    {
                        copyDragHandle.OnceDropTo(curCourseSlotFE);
                        break;
                    }
                    copyDragHandle.DragTo(curCourseSlotFE);
                    break;
                case EditMode.Swap:
                    swapDragHandle.DragTo(curCourseSlotFE);
                    break;
            }
        }

        private void UpdateController()
        {
            // Returns early, leaving binds and curCourseSlotFE unchanged, when focus is not on a
            // course slot.
            if (commonFEC.CurrentFocusElement is not CourseSlotFE courseSlotFE)
            {
                return;
            }
            curCourseSlotFE = courseSlotFE;
            ClassLessonSlotBlock lessonSlotBlock = component.LessonSlotBlocks[curCourseSlotFE.CourseIndex];
            switch (editMode)
            {
                case EditMode.Select:
                    // HashSet.Add returns false for a handle that is already active, so Setup runs
                    // once per activation; Remove guards Shutdown in the same way.
                    if (activeActionBindHandles.Add(pressABH))
                    {
                        pressABH.Setup();
                    }
                    if (activeActionBindHandles.Add(cancelABH))
                    {
                        cancelABH.Setup();
                    }
                    // Delete is bound only while the focused lesson's active layer is set.
                    if (lessonSlotBlock.LessonSlot.ActiveLayer.IsSet)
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

                    break;
                case EditMode.Brush:
                    // Called on every focus change in Brush mode, with the brush source as the
                    // dragged object.
                    brushDragHandle.StartDrag(brushComponent.gameObject, curCourseSlotFE);

                    if (activeActionBindHandles.Add(cancelABH))
                    {
                        cancelABH.Setup();
                    }
                    if (activeActionBindHandles.Add(brushPressABH))
                    {
                        brushPressABH.Setup();
                    }
                    if (lessonSlotBlock.LessonSlot.ActiveLayer.IsSet)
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
                    break;
                case EditMode.Copy:
                    // Marks the drag as a copy in InputModule; Swap mode clears the same flag.
                    Module<InputModule>.Instance.IsPressCopy = true;
                    copyDragHandle.StartDrag(copyComponent.DragGameObject, curCourseSlotFE);
                    if (activeActionBindHandles.Add(cancelABH))
                    {
                        cancelABH.Setup();
                    }
                    if (activeActionBindHandles.Add(copyPressABH))
                    {
                        copyPressABH.Setup();
                    }
                    break;
                case EditMode.Swap:
                    Module<InputModule>.Instance.IsPressCopy = false;
                    swapDragHandle.StartDrag(swapComponent.DragGameObject, curCourseSlotFE);
                    if (activeActionBindHandles.Add(cancelABH))
                    {
                        cancelABH.Setup();
                    }
                    if (activeActionBindHandles.Add(swapABH))
                    {
                        swapABH.Setup();
                    }
                    break;
            }
        }

        /// <summary>
        /// Shuts down every bound handle before clearing the set, so none stays set up after a mode
        /// change or on disable.
        /// </summary>
        private void ResetBoard()
        {
            editMode = EditMode.Select;
            foreach (var handle in activeActionBindHandles)
            {
                handle.Shutdown();
            }

            activeActionBindHandles.Clear();
        }

        /// <summary>
        /// ResetBoard drops the previous mode's binds before commonFSC is pushed and the given
        /// slot, either the source after a cancel or the drop target after a swap, gets focus.
        /// </summary>
        public void EnterSelectMode(CourseSlotFE component)
        {
            editMode = EditMode.Select;
            ResetBoard();
            commonFSC.Push();
            commonFEC.SetFocus(component);
        }
        /// <summary>
        /// Only slots of the source's Type stay interactable, so a day header copies only onto day
        /// headers and a lesson only onto lessons of the same kind (First, Normal or Last).
        /// Cross-level navigation is switched off while copying.
        /// </summary>
        public void EnterCopyMode(CourseSlotFE component)
        {
            editMode = EditMode.Copy;
            copyComponent = component;
            commonFEC.CrossLevelNavigation = new()
            {
                CrossLevelNavMode = CrossLevelNavMode.None
            };

            for (int i = 0; i < courseSlotFEs.Length; i++)
            {
                CourseSlotFE courseSlotFE = courseSlotFEs[i];
                courseSlotFE.Interactable = courseSlotFE.Type == component.Type;
            }
            commonFSC.Push();
        }

        /// <summary>
        /// Same restriction as EnterCopyMode: only slots of the source's Type stay interactable
        /// while swapping.
        /// </summary>
        public void EnterSwapMode(CourseSlotFE component)
        {
            editMode = EditMode.Swap;
            swapComponent = component;
            commonFEC.CrossLevelNavigation = new()
            {
                CrossLevelNavMode = CrossLevelNavMode.None
            };

            for (int i = 0; i < courseSlotFEs.Length; i++)
            {
                CourseSlotFE courseSlotFE = courseSlotFEs[i];
                courseSlotFE.Interactable = courseSlotFE.Type == component.Type;
            }
            commonFSC.Push();
        }

        /// <summary>
        /// Entered from CourseCardFC with the card's component as drag source. Day headers are
        /// locked, column 1 accepts Matin cards, the last column accepts Club cards and the rest
        /// accept Normal cards; for example, a Club card leaves only indices 6, 13, 20 and so on
        /// interactable.
        /// </summary>
        public void EnterBrushMode(Component component, CourseCard courseCard)
        {
            editMode = EditMode.Brush;
            brushComponent = component;
            commonFEC.CrossLevelNavigation = new()
            {
                CrossLevelNavMode = CrossLevelNavMode.None
            };

            for (int i = 0; i < courseSlotFEs.Length; i++)
            {
                CourseSlotFE courseSlotFE = courseSlotFEs[i];
                int dayI = i % daySlotCount;
                switch (dayI)
                {
                    case 0:
                        courseSlotFE.Interactable = false;
                        break;
                    case 1:
                        courseSlotFE.Interactable = courseCard.SlotType == ClassLessonSlotMask.Matin;
                        break;
                    case daySlotCount - 1:
                        courseSlotFE.Interactable = courseCard.SlotType == ClassLessonSlotMask.Club;
                        break;
                    default:
                        courseSlotFE.Interactable = courseCard.SlotType == ClassLessonSlotMask.Normal;
                        break;

                }
            }

            commonFSC.Push();
        }

        /// <summary>
        /// Handles that are currently set up; mode changes decide Setup and Shutdown from
        /// membership in this set.
        /// </summary>
        private HashSet<IActionBindHandle> activeActionBindHandles = new();
    }
}
