/*
 * Lists the distinct teachers assigned in a class lesson plan as pooled cards. SetData creates the
 * card container on first use and opens an init scope on it. It collects each lesson slot's
 * designated teacher once, using a pooled list and hash set, and sorts them by TeachingAbility. It
 * then walks the list from the end, so cards are created in the reverse of the sorted order. Each
 * card receives the teacher's entity, the ability required for that teacher's category, a
 * red-point path and the plan UI. When no teacher is found, a placeholder object replaces the
 * list.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;

namespace ProjectSchoolNs.UINs {
    public class ClassCategoryTeacherView : MonoBehaviour {
        [SerializeField]
        private Transform teacherRoot;
        [SerializeField]
        private GameObject nullObj;
        /// <summary>
        /// The card count at which the ContentSizeFitter is switched on. It is compared with
        /// teacherRoot.childCount, which counts every child under the root.
        /// </summary>
        public int MaxShowCount;
        [SerializeField]
        private ContentSizeFitter fitter;

        [SerializeField]
        private ScrollRect sr;

        [SerializeField]
        private Toggle reverseToggle;

        /// <summary>
        /// Orders teachers by TeachingAbility.Value. SetData sorts with it and then reads the
        /// result backwards.
        /// </summary>
        private static readonly System.Comparison<Teacher>
            teachingAbilityComparison
                = ComparerUtil.CreateComparison<Teacher, float>(t => t.TeachingAbility.Value);

        /// <summary>
        /// The toggle reference is optional; when it is set, the toggle is hidden at startup.
        /// </summary>
        private void Awake() {
            if (reverseToggle) {
                reverseToggle.gameObject.SetActive(false);
            }
        }

        private SimpleElementContainer<ClassTeacherCard> classTeacherCards;

        public void SetData(ClassLessonPlan plan, ClassLessonPlanUI planUI) {
            // Created on the first call from the ClassTeacherCard UI prefab, parented to
            // teacherRoot, and reused afterwards.
            if (classTeacherCards == null) {
                classTeacherCards = new SimpleElementContainer<ClassTeacherCard>(ObjectTable.GetUIPrefab<ClassTeacherCard>("ClassTeacherCard"), teacherRoot);
            }

            // Every early return below leaves through this using block, so the init scope is
            // disposed on every path. A null plan returns before any card is taken.
            using (var initElementScope = classTeacherCards.InitVisibleElementByScope()) {
                if (plan == null)
                    return;

                // Scrolls the horizontal bar back to the start before the list is filled again.
                sr.horizontalScrollbar.value = 0;
                using (CollectionPool.GetCollectionScope<List<Teacher>>(out List<Teacher> teachers)) {

                    using (CollectionPool.GetHashSetScope<Teacher>(out HashSet<Teacher> teachersSet)) {
                        foreach (LessonSlot lessonSlot in plan.LessonSlots) {
                            // HashSet.Add returns false for a teacher already seen, so one teacher
                            // designated in three slots gets only one card. Slots without a
                            // designated teacher, or whose job is not a Teacher, are skipped.
                            if (lessonSlot.ActiveLayer.DesignatedTeacher?.Job is Teacher teacher && teachersSet.Add(teacher)) {
                                teachers.Add(teacher);
                            }
                        }

                        // Sorting is skipped when there are zero or one teachers.
                        if (teachers.Count > 1) {
                            teachers.Sort(teachingAbilityComparison);
                        }
                    }

                    if (teachers.Count <= 0) {
                        nullObj.SetActive(true);
                        teacherRoot.gameObject.SetActive(false);
                        return;
                    }

                    nullObj.SetActive(false);
                    teacherRoot.gameObject.SetActive(true);
                    for (int i = teachers.Count - 1; i >= 0; i--) {
                        Teacher teacher = teachers[i];
                        ClassTeacherCard card = initElementScope.TakeOne(false);
                        card.SetData(teacher.CharacterEntity);
                        card.SetRequiredAbility(plan.CourseState.GetRequiredAbility(teacher.CategoryType));

                        // Builds a path of the form
                        // ClassSchedule.S.<classId>.AbilityDeficiency.<characterId>, so each red
                        // point is specific to one class and one teacher.
                        card.RedPointDisplay.FullName = StringUtility.Contact("ClassSchedule.S.", plan.CurClass.Id.ToString(), ".AbilityDeficiency.", teacher.CharacterEntity.Id.ToString());
                        card.planUI = planUI;

                        card.SetVisible(true);
                    }

                    // With MaxShowCount set to 4, three children leave the fitter off and four or
                    // more turn it on.
                    fitter.enabled = teacherRoot.childCount >= MaxShowCount;
                }
            }
        }
    }
}
