/*
 * Shows one class's weekly lesson plan as day blocks of lesson slot blocks, fills them from that
 * class's plan, and marks where the school day currently stands with one of two flags. OnEnable
 * subscribes to module events and shows or hides each day's last slot and the last title depending
 * on whether a default club exists, setting lastLesson before it places the flags. The slot blocks
 * are gathered lazily into one flat array, six per day, which RefreshData,
 * GetLessonSlotBlocksByDay and RefreshLessonSlotBlock read by day or by index. The flags are
 * repositioned on schedule index changes and on layout, parent and canvas group changes.
 */
using FrameworkNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class ClassLessonPlanUI : MonoBehaviour
    {
        [SerializeField]
        RectTransform transitionFlagGo;
        [SerializeField]
        RectTransform currentActiveFlagGo;
        [SerializeField]
        ClassLessonPlanBlock[] classLessonPlanBlocks;
        [SerializeField]
        GameObject[] blockTitles;

        /// <summary>
        /// Flat array of all slot blocks, day by day, built by InitLessonSlotBlocks; it stays null
        /// until first requested, and the event handlers return early while it is null.
        /// </summary>
        ClassLessonSlotBlock[] lessonSlotBlocks;

        private Class curClass;
        public Class CurClass => curClass;

        public ClassLessonSlotBlock[] LessonSlotBlocks => lessonSlotBlocks;

        /// <summary>
        ///Monday~friday,topbuttom,leftright
        /// </summary>
        public IEnumerable<LessonCell> GetAllLessonCells()
        {
            // Walks the flat array, so InitLessonSlotBlocks must already have run through
            // GetLessonSlotBlocksByDay or RefreshLessonSlotBlock.
            foreach (var item in lessonSlotBlocks)
            {
                foreach (var subitem in item.Cells)
                {
                    // Unity's bool conversion skips cells that are unassigned or destroyed.
                    if (subitem)
                    {

                        yield return subitem;
                    }
                }
            }
        }

        void OnEnable()
        {
            Module<SchoolTimeIntervalModule>.Instance.OnScheduleIndexChanged += Instance_OnScheduleIndexChanged;
            // The last title and the last slot of each day appear only when a club exists.
            // lastLesson is set here before the flags are placed below.
            if (Module<LessonModule>.Instance.DefaultClub != null)
            {
                lastLesson = 6;
                blockTitles[blockTitles.Length - 1].SetActive(true);

                foreach (var item in classLessonPlanBlocks)
                {
                    item.ClassLessonSlotBlocks[item.ClassLessonSlotBlocks.Length - 1].gameObject.SetActive(true);
                }
            }
            else
            {
                lastLesson = 5;
                blockTitles[blockTitles.Length - 1].SetActive(false);
                foreach (var item in classLessonPlanBlocks)
                {
                    item.ClassLessonSlotBlocks[item.ClassLessonSlotBlocks.Length - 1].gameObject.SetActive(false);
                }
            }
            // Runs right away so the flags match the current time as soon as the panel opens.
            Instance_OnScheduleIndexChanged();
            Module<LessonModule>.Instance.OnEndLesson += OnEndLesson;
            Module<LessonModule>.Instance.OnClassLessonPlanStateChanged += OnClassScheduleErrorChanged;
            Module<LessonModule>.Instance.OnClassLessonPreviewChanged += OnClassLessonCountChanged;
        }

        void OnDisable()
        {
            Module<LessonModule>.Instance.OnEndLesson -= OnEndLesson;
            Module<LessonModule>.Instance.OnClassLessonPlanStateChanged -= OnClassScheduleErrorChanged;
            Module<LessonModule>.Instance.OnClassLessonPreviewChanged -= OnClassLessonCountChanged;

            Module<SchoolTimeIntervalModule>.Instance.OnScheduleIndexChanged -= Instance_OnScheduleIndexChanged;
        }

        private void OnEndLesson(Lesson obj)
        {
            // Ignores ended lessons of other classes, and any event that arrives before the slot
            // array exists.
            if (lessonSlotBlocks == null || obj == null || curClass != obj.CurClass)
                return;
            foreach (var item in lessonSlotBlocks)
            {
                // Only the first two cells of each block are checked, and only those bound to the
                // ended lesson's slot layer are redrawn.
                for (int i = 0; i < 2; i++)
                {
                    var subitem = item.Cells[i];
                    if (subitem && subitem.GenericData == obj.LessonSlotLayer)
                    {
                        subitem.RefreshUI();
                    }
                }
            }
        }

        private void OnClassScheduleErrorChanged(Class obj)
        {
            // Any plan state change for the shown class redraws every slot's first two cells.
            if (lessonSlotBlocks == null || curClass != obj)
                return;
            RefreshAllLessonCell();
        }

        private void OnClassLessonCountChanged(Class obj)
        {
            if (lessonSlotBlocks == null || curClass != obj)
                return;
            RefreshAllLessonCell();
        }

        void RefreshAllLessonCell()
        {
            foreach (var item in lessonSlotBlocks)
            {
                for (int i = 0; i < 2; i++)
                {
                    var subitem = item.Cells[i];
                    if (subitem)
                    {
                        subitem.RefreshUI();
                    }
                }
            }
        }


        /// <summary>
        /// Layout, parent and canvas group changes can move the slots, so the flags are placed
        /// again.
        /// </summary>
        void OnRectTransformDimensionsChange()
        {
            Instance_OnScheduleIndexChanged();
        }
        void OnTransformParentChanged()
        {
            Instance_OnScheduleIndexChanged();
        }
        void OnCanvasGroupChanged()
        {
            Instance_OnScheduleIndexChanged();
        }

        /// <summary>
        /// Number of visible lesson slots per day, 5 or 6; OnEnable sets it from whether a default
        /// club exists.
        /// </summary>
        int lastLesson = 5;
        void Instance_OnScheduleIndexChanged()
        {
            // Unity calls the layout callbacks even while inactive; the flags are placed only when
            // the panel is active.
            if (!isActiveAndEnabled)
                return;
            int day = Module<TimeModule>.Instance.Day;
            int scheduleIndex = Module<SchoolTimeIntervalModule>.Instance.scheduleIndex;
            // The current day from TimeModule indexes the day blocks directly.
            ClassLessonPlanBlock classLessonPlanBlock = classLessonPlanBlocks[day];
            // A negative index puts the transition flag left of the first slot, offset by half the
            // slot's width plus 5.
            if (scheduleIndex < 0)
            {
                transitionFlagGo.gameObject.SetActive(true);
                currentActiveFlagGo.gameObject.SetActive(false);
                var item = classLessonPlanBlock.ClassLessonSlotBlocks[0];
                transitionFlagGo.position = item.transform.position;
                transitionFlagGo.anchoredPosition -= new Vector2(item.rectTransform().sizeDelta.x / 2 + 5, 0);
            }
            else
            {
                // Indices above 1 shift by one: 0 gives even, lesson 0, a transition before slot
                // 0; 1 gives odd, lesson 0, slot 0 active; 2 becomes 3, lesson 1, slot 1 active
                // with no transition first; 3 becomes 4, lesson 2, a transition before slot 2.
                if (scheduleIndex > 1)
                    scheduleIndex += 1;
                int lessonIndex = scheduleIndex / 2;
                // Past the last visible lesson the transition flag goes right of the last visible
                // slot.
                if (lessonIndex >= lastLesson) { 
                    transitionFlagGo.gameObject.SetActive(true);
                    currentActiveFlagGo.gameObject.SetActive(false);
                    var item = classLessonPlanBlock.ClassLessonSlotBlocks[lastLesson - 1];
                    transitionFlagGo.position = item.transform.position;
                    transitionFlagGo.anchoredPosition += new Vector2(item.rectTransform().sizeDelta.x / 2 + 5, 0);
                }
                else if (scheduleIndex % 2 == 0)
                {
                    transitionFlagGo.gameObject.SetActive(true);
                    currentActiveFlagGo.gameObject.SetActive(false);
                    var item = classLessonPlanBlock.ClassLessonSlotBlocks[lessonIndex];
                    transitionFlagGo.position = item.transform.position;
                    transitionFlagGo.anchoredPosition -= new Vector2(item.rectTransform().sizeDelta.x / 2 + 5, 0);
                }
                else
                {
                    // Odd indices mark a lesson in progress; the active flag covers that slot and
                    // takes its size.
                    transitionFlagGo.gameObject.SetActive(false);
                    currentActiveFlagGo.gameObject.SetActive(true);
                    var item = classLessonPlanBlock.ClassLessonSlotBlocks[lessonIndex];
                    currentActiveFlagGo.position = item.transform.position;
                    currentActiveFlagGo.rectTransform().sizeDelta = item.rectTransform().sizeDelta;
                }
            }
        }

        void InitLessonSlotBlocks()
        {
            // Fixed at 30 entries, five days of six slots; day d's slots start at d * 6 only while
            // each day block holds exactly six.
            lessonSlotBlocks = new ClassLessonSlotBlock[30];
            int index = 0;
            for (int i = 0; i < classLessonPlanBlocks.Length; i++) { 
                for (int j = 0; j < classLessonPlanBlocks[i].ClassLessonSlotBlocks.Length; j++) { 
                    lessonSlotBlocks[index++] = classLessonPlanBlocks[i].ClassLessonSlotBlocks[j];
                }
            }
        }

        public Span<ClassLessonSlotBlock> GetLessonSlotBlocksByDay(int day)
        {
            // Days outside 0 to 4 give an empty span.
            if (day < 0 || day > 4)
                return default;
            if (lessonSlotBlocks == null)
                InitLessonSlotBlocks();
            // For day 2 this is entries 12 through 17.
            return lessonSlotBlocks.AsSpan(day * 6, 6);
        }

        public void RefreshData(Class curClass)
        {
            this.curClass = curClass;
            // The plan is fetched once; each day then pairs its six slot blocks with that day's
            // lesson slots.
            ClassLessonPlan classLessonPlan = Module<LessonModule>.Instance.GetClassLessonPlanFromClass(curClass);
            for (int day = 0; day < 5; day++)
            {
                RefreshLessonSlotBlocks(GetLessonSlotBlocksByDay(day), classLessonPlan.GetLessonSlotsByDay(day));
            }
        }

        private void RefreshLessonSlotBlocks(Span<ClassLessonSlotBlock> classCourseSlotBlocks, Span<LessonSlot> classLessonSlots)
        {
            // The slot span is indexed by the block count, so it needs at least as many entries as
            // there are blocks.
            for (int i = 0; i < classCourseSlotBlocks.Length; i++)
            {
                LessonSlot classLessonSlotInfo = classLessonSlots[i];
                classCourseSlotBlocks[i].RefreshData(curClass, classLessonSlotInfo, true);
            }
        }

        public void RefreshLessonSlotBlock(int blockIndex)
        {
            // blockIndex indexes the flat array, so slot s of day d is d * 6 + s.
            if (lessonSlotBlocks == null)
                InitLessonSlotBlocks();
            lessonSlotBlocks[blockIndex].Refresh();
        }

    }
}
