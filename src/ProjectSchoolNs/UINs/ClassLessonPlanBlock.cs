/*
 * Represents one row of lesson slots that can be dragged onto another row. Dropping a row swaps
 * the two rows slot by slot, or copies it when the copy input is held. A copy reassigns the best
 * teacher and facility for each set layer and sends a course-configuration notice. While any row
 * is being dragged, every other row listens to the drag handler's begin and end events. A row that
 * is not the source shows its welcome border and turns off raycasts on its cells; the source row
 * lights its copy effect instead. The dragged image is a clone created by CreateDragUI, marked
 * IsDragUI and pointing back to the source through DragObject.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;
using Zennerix.CommonUI;
using UnityEngine.UI;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs {
    public class ClassLessonPlanBlock : MonoBehaviour, IDragableUI, IPutableComponent, ICommonUIElementSlot {

        /// <summary>
        /// Indexed in parallel with the slot blocks of any other row during PutData, so rows are
        /// expected to have the same number of slot blocks.
        /// </summary>
        [SerializeField]
        private ClassLessonSlotBlock[] lessonSlotBlocks;

        [SerializeField] private GameObject welcomBound;

        [SerializeField] private Image btnFx;

        /// <summary>
        /// Set only on a drag clone, where it points back to the row it was cloned from; null on a
        /// normal row.
        /// </summary>
        public ClassLessonPlanBlock DragObject { get; private set; }

        public ClassLessonSlotBlock[] ClassLessonSlotBlocks => lessonSlotBlocks;

        /// <summary>
        /// True only on the clone made by CreateDragUI. Such a clone ignores drag events from the
        /// handler.
        /// </summary>
        public bool IsDragUI { get; private set; }

        /// <summary>
        /// Gives each slot block a back-reference to its row; empty array entries are skipped.
        /// </summary>
        void Awake() {
            foreach (ClassLessonSlotBlock lessonSlotBlock in lessonSlotBlocks) {
                if (lessonSlotBlock) {
                    lessonSlotBlock.row = this;
                }
            }
        }

        void Update() {
            // Each frame, the copy effect mirrors whether the copy input is held. The drag event
            // handlers also change it in between.
            btnFx.gameObject.SetActive(Module<InputModule>.Instance.IsPressCopy);
        }

        private void OnEnable() {
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement += OnOtherElementBeginDrage;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement += OnOtherElementEndDrage;
        }

        /// <summary>
        /// The handler singleton may already be gone during shutdown, so unsubscribing is skipped
        /// when it is missing.
        /// </summary>
        private void OnDisable() {
            if (!SingletonMonoBehaviour<CommonUIDragHander>.Instance)
                return;

            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onBeginDragElement -= OnOtherElementBeginDrage;
            SingletonMonoBehaviour<CommonUIDragHander>.Instance.onEndDragElement -= OnOtherElementEndDrage;
        }

        void OnOtherElementEndDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> element) {
            if (IsDragUI) {
                return;
            }
            btnFx.gameObject.SetActive(false);
            // Only rows that showed the welcome border on drag start need to restore it and
            // re-enable cell raycasts.
            if (!welcomBound.activeSelf) {
                return;
            }

            welcomBound.SetActive(false);
            for (int i = 0; i < lessonSlotBlocks.Length; i++) {
                lessonSlotBlocks[i].SetCellsRaycasts(true);
            }
        }

        void OnOtherElementBeginDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> element) {
            if (IsDragUI) {
                return;
            }
            bool isOtherPlanBlock = false;
            // If the dragged item is this row's own clone, only the copy effect is lit. Any other
            // row being dragged marks this row as a drop target and stops the scan.
            foreach (var putableComponent in element) {
                if (putableComponent.GetDataObject() is ClassLessonPlanBlock block) {
                    if (block.DragObject == this) {
                        btnFx.gameObject.SetActive(true);
                    } else {
                        isOtherPlanBlock = true;
                        break;
                    }
                }
            }

            if (!isOtherPlanBlock) {
                return;
            }

            btnFx.gameObject.SetActive(false);
            welcomBound.SetActive(true);
            for (int i = 0; i < lessonSlotBlocks.Length; i++) {
                // Cell raycasts are turned off so the pointer reaches the row itself rather than
                // the single slots inside it.
                lessonSlotBlocks[i].SetCellsRaycasts(false);
            }
        }

        public object GetDataObject() {
            return this;
        }

        public GameObject GetUIPanel() {
            return gameObject;
        }

        #region IDragableUI

        public bool CanDrag => true;

        public IDragableUI CreateDragUI() {
            // SingleCharacterSlotUI refresh is turned off while the clone is built and filled, and
            // turned back on when the scope ends, including when an exception occurs.
            using (new ActionScope(() => SingleCharacterSlotUI.DisableRefresh = true,
            () => SingleCharacterSlotUI.DisableRefresh = false)) {
                var root = ObjectTable.GetUIDataInstance("CoursesAllLessonDragRoot", UILayer.MiddleUI);
                var clone = Instantiate(this, root.transform);
                clone.DragObject = this;
                clone.IsDragUI = true;
                for (int i = 0; i < clone.ClassLessonSlotBlocks.Length; i++) {
                    // The clone's slot blocks show the same class and lesson slot data as the
                    // source's blocks at the same index. The effect is lit once per block but ends
                    // in the same state.
                    clone.ClassLessonSlotBlocks[i].RefreshData(ClassLessonSlotBlocks[i].LessonSlot.CurClass, ClassLessonSlotBlocks[i].LessonSlot, true);
                    clone.btnFx.gameObject.SetActive(true);
                }
                return clone;
            }
        }

        #endregion


        #region IPutableComponent

        public bool ShowBroadcastWhenCanNotPut => false;

        /// <summary>
        /// Returns (true, "") when the first row-type content is a different row, and (false, "")
        /// when it is this same row or when no content is a row. The self case deliberately sends
        /// no broadcast.
        /// </summary>
        public (bool, string) GetPutable(IReadOnlyList<IPutableComponent> contents) {
            foreach (IPutableComponent content in contents) {
                if (content.GetDataObject() is ClassLessonPlanBlock block) {
                    if (block == this) {
                        //自我交互不广播
                        return (false, "");
                    }

                    return (true, "");
                }
            }
            return (false, "");
        }

        /// <summary>
        /// Drops from a non-row or from this same row are ignored.
        /// </summary>
        public void PutData(IPutableComponent contents) {
            if (!(contents.GetDataObject() is ClassLessonPlanBlock block))
                return;

            if (block == this)
                return;

            // The copy input is read once, so every slot in the drop uses the same mode.
            bool isPressCopy = Module<InputModule>.Instance.IsPressCopy;
            for (int i = 0; i < block.ClassLessonSlotBlocks.Length; i++) {

                var slotInfo = ClassLessonSlotBlocks[i];
                var dragBlock = block.ClassLessonSlotBlocks[i];
                if (isPressCopy) {
                    // A copy overwrites this row's slot and then re-resolves each set layer. The
                    // best teacher is chosen for teacher-led courses, other classes' slots are
                    // checked for class-dean courses, and the best facility is chosen for facility
                    // courses.
                    dragBlock.LessonSlot.CopyTo(slotInfo.LessonSlot);
                    foreach (LessonSlot.Layer layer in slotInfo.LessonSlot.Layers) {
                        if (layer.IsSet) {
                            Course curCourse = layer.GetCourse();
                            if (curCourse != null) {
                                if (curCourse.courseTeacherType == CourseTeacherType.teacher) {
                                    CharacterEntity teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(layer);
                                    layer.SetTeacher(teacher);
                                } else if (curCourse.courseTeacherType == CourseTeacherType.classDean) {
                                    Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(layer);
                                }

                                if (curCourse.placeType == CoursePlaceType.facility) {
                                    MapFacility mapFacility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(layer, curCourse);
                                    layer.SetFacility(mapFacility);
                                }
                            }
                        }
                    }

                    // The notification uses the dragged row's active layer category and slot
                    // number.
                    if (dragBlock.LessonSlot.ActiveLayer.IsCategory)
                        Module<LessonModule>.Instance.NotifyOnConfigCourse(dragBlock.LessonSlot.ActiveLayer.CategoryType, dragBlock.LessonSlot.SlotNumber);
                } else {
                    // Without the copy input, the two rows exchange their slot contents.
                    dragBlock.LessonSlot.SwapTo(slotInfo.LessonSlot);
                }
            }
        }
        #endregion
    }
}
