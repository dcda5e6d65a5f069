/*
 * Focus element for one lesson-plan slot: ClassScheduleEditFC sets its type and indices, and the
 * slot supplies the tooltip for the lesson cell on its active layer.
 */
using System;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class CourseSlotFE : FocusElement, ITipsableProvider
    {
        public enum SlotType { Day, First, Normal, Last }
        [SerializeField]
        private GameObject dragGameObject;
        private ClassLessonSlotBlock classLessonSlotBlock;
        public SlotType Type { get; set; }
        public int DayIndex { get; set; }
        public int DayCourseIndex { get; set; }
        public int CourseIndex { get; set; }
        public Func<bool> CanTips;

        /// <summary>
        /// Falls back to the slot's own object when no drag object is assigned.
        /// </summary>
        public GameObject DragGameObject => dragGameObject ? dragGameObject : gameObject;
        protected override void Awake()
        {
            base.Awake();
            classLessonSlotBlock = GetComponent<ClassLessonSlotBlock>();
        }
        public bool BreakOtherComponents => true;
        /// <summary>
        /// Returns null when the block, its LessonSlot or the active layer is missing, or when
        /// CanTips returns false; a null CanTips allows tips.
        /// </summary>
        public I_Tipsable GetTipsable()
        {
            if (classLessonSlotBlock == null || classLessonSlotBlock.LessonSlot == null)
            {
                return null;
            }

            CourseNs.LessonSlot.Layer layer = classLessonSlotBlock.LessonSlot.ActiveLayer;
            if (layer == null)
            {
                return null;
            }

            if (CanTips != null && !CanTips())
            {
                return null;
            }

            return classLessonSlotBlock.Cells[layer.LayerIndex];
        }
    }
}
