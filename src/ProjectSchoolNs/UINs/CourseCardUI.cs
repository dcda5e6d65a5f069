/*
 * Describes and shows the choices offered when filling a lesson slot. A CourseCard stands for a
 * whole category or for one concrete course. ConfigCourse writes the card into a slot layer,
 * handles the teacher, picks a facility when needed, refreshes the class plan and then tries to
 * start the lesson. CourseCardUI shows a set of cards as pooled LessonBigCell elements and passes
 * clicks on through OnClickCourseCard.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CourseNs;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CourseCard
    {
        public ClassLessonSlotMask SlotType;
        public bool IsCategory;
        public CategoryType CategoryType;
        public Course Course;

        public int Count;

        /// <summary>
        /// Category cards always target normal slots and carry no Course.
        /// </summary>
        public CourseCard(CategoryType catgory)
        {
            this.IsCategory = true;
            this.CategoryType = catgory;
            this.SlotType = ClassLessonSlotMask.Normal;
        }

        public CourseCard(Course course)
        {
            this.IsCategory = false;
            this.CategoryType = course.categoryType;
            this.Course = course;
            // Matin courses map to Matin slots, Activities courses to Club slots, and every other
            // course type to Normal slots.
            SlotType = course.courseType == CourseType.Matin ? ClassLessonSlotMask.Matin : ClassLessonSlotMask.Normal;

            if (course.courseType == CourseType.Activities)
            {
                SlotType = ClassLessonSlotMask.Club;
            }
        }

        public void ConfigCourse(LessonSlot lessonSlot)
        {
            // Category cards and ordinary courses go to the basic layer; only courses flagged
            // OverlayCourse use the overlay layer. Course is not read for category cards, where it
            // is null.
            var lessonSlotLayer = IsCategory ? lessonSlot.BasicLayer : (Course.OverlayCourse ? lessonSlot.OverlayLayer : lessonSlot.BasicLayer);
            ConfigCourse(lessonSlotLayer);
        }

        public void ConfigCourse(LessonSlot.Layer lessonSlotLayer)
        {
            if (IsCategory)
            {
                lessonSlotLayer.SetCategory(CategoryType);
            }
            else
            {
                lessonSlotLayer.SetCourse(Course);
            }
            // Teacher-taught lessons get the best teacher LessonModule finds for the layer.
            // Class-dean lessons instead go through the other-class teacher check, and any other
            // teacher type assigns nothing here.
            if (lessonSlotLayer.CourseTeacherType == CourseTeacherType.teacher)
            {
                var teacher = Module<LessonModule>.Instance.FindBestTeacherByLessonSlot(lessonSlotLayer);
                lessonSlotLayer.SetTeacher(teacher);
            }
            else if (lessonSlotLayer.CourseTeacherType == CourseTeacherType.classDean)
            {
                Module<LessonModule>.Instance.CheckRemoveOtherClassLessonSlotTeacher(lessonSlotLayer);
            }

            // 选择设施
            var preview  = lessonSlotLayer.GetPreviewOrCourse();
            // A facility is chosen only when the preview or course is placed in a facility.
            if (preview != null && preview.placeType == CoursePlaceType.facility)
            {
                var facility = Module<LessonModule>.Instance.FindBestFacilityByLessonSlot(lessonSlotLayer, preview);
                lessonSlotLayer.SetFacility(facility);
            }


            // The class plan is refreshed after every change to the layer, and before both the
            // category notification and the auto-start check.
            Module<LessonModule>.Instance.RefreshClassPlanImmediately(lessonSlotLayer.LessonSlot.CurClass,false);


            if (IsCategory)
            {
                // Only category cards raise the config notification, which carries the slot
                // number.
                Module<LessonModule>.Instance.NotifyOnConfigCourse(CategoryType, lessonSlotLayer.LessonSlot.SlotNumber);
            }

            // 如果自动开课有的话就直接开课
            lessonSlotLayer.CheckToStartLesson();
        }
    }

    public class CourseCardUI : MonoBehaviour
    {
        [SerializeField]
        Transform courseCellParent;
        [SerializeField]
        LessonBigCell courseCellPrefab;

        SimpleElementContainer<LessonBigCell> courseContainer;

        public event Action<CourseCard> OnClickCourseCard;

        /// <summary>
        /// Each card takes the next cell from the pooled scope in order. The container is created
        /// lazily with a factory, so new cells come from the prefab.
        /// </summary>
        public void RefreshCourseCards(IEnumerable<CourseCard> cards)
        {
            if (courseContainer == null)
            {
                courseContainer = new SimpleElementContainer<LessonBigCell>(CreateLessonBigCell);
            }
            using (var scope = courseContainer.InitVisibleElementByScope())
            {
                foreach (var card in cards)
                {
                    var newCell = scope.TakeOne();
                    newCell.RefreshData(card);
                }
            }
        }
       
        /// <summary>
        /// Each cell subscribes to the click handler once, when it is created, so reused cells do
        /// not stack handlers.
        /// </summary>
        LessonBigCell CreateLessonBigCell()
        {
            var newCell = Instantiate(courseCellPrefab, courseCellParent);
            newCell.OnClick += OnCellClicked;
            return newCell;
        }

        void OnCellClicked(CourseCard curCard)
        {
            OnClickCourseCard?.Invoke(curCard);
        }
    }
}
