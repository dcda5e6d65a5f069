/*
 * Finds a store slot holding an item that the student's current lesson uses. The student's class,
 * the lesson plan for the current day and the current lesson index together select the active
 * course. Enabled store slots within grid range of the character are gathered, and the course's
 * required item ids are matched against them. On a match, the slot is saved to memory and flow
 * leaves through outIsFind; on every other path it leaves through outNotFind.
 */
using CharacterBehaviour;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class FindCourseItemStore : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outIsFind;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotFind;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindCourseItemStoreBehaviour();
        }

        /// <summary>
        /// Distance limit measured in grid cells, between the slot's owner furniture and the
        /// character's grid position; defaults to 50.
        /// </summary>
        public float range = 50;
        public string slotKey = "TargetSlot";
        public class FindCourseItemStoreBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindCourseItemStore>
        {
            /// <summary>
            /// Shared static buffer, cleared before each fill.
            /// </summary>
            static readonly List<SchoolStoreItemSlot> tempList = new List<SchoolStoreItemSlot>();
            protected override void OnStart()
            {
                if (CharacterEntity.Job is Student student)
                {
                    var @class = student.OwnerClass;
                    if (@class)
                    {
                        var lessons = Module<LessonModule>.Instance.GetClassLessonPlanFromClass(@class).GetLessonSlotsByDay(Module<TimeModule>.Instance.Day);
                        var currentIndex = Module<LessonModule>.Instance.GetCurrentLessonIndex();
                        // A negative index or one past the day's slot count means there is no
                        // current lesson to read, so the node exits early instead of indexing out
                        // of range.
                        if (currentIndex < 0 || currentIndex >= lessons.Length)
                        {
                            OutPutNodeName = "outNotFind";
                            End();
                            return;
                        }
                        var currentLesson = lessons[currentIndex];
                        // The course comes from the lesson's active layer, which may be a preview
                        // rather than the assigned course.
                        var currentCourse = currentLesson.ActiveLayer.GetPreviewOrCourse();
                        if (currentCourse && !currentCourse.UseItemIds.IsNullOrEmpty())
                        {
                            tempList.Clear();
                            // Uses strict less-than on the grid vector's length; with a range of
                            // 50, a slot 50 cells away is excluded.
                            tempList.AddRange(Module<OrganizationModule>.Instance.storeSlots
                                .Where(s => s.interactiveSlot.enabled && (s.interactiveSlot.OwnerFurniture.pos - CharacterEntity.GridPosition).magnitude < Node.range));

                            if (tempList.Count != 0)
                            {
                                // Required items form the outer loop, so the first listed item
                                // that any nearby slot holds wins, even when a later item sits in
                                // a closer slot.
                                foreach (var requireItem in currentCourse.UseItemIds)
                                {

                                    foreach (var slot in tempList)
                                    {
                                        // Empty slots are skipped; a match compares only the item
                                        // id.
                                        if (slot.item != null && slot.item.Id == requireItem)
                                        {
                                            SetMemoryValue(Node.slotKey, slot);
                                            OutPutNodeName = "outIsFind";
                                            End();
                                            return;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                // Shared exit for a non-student, a student without a class, a course with no item
                // ids, or no nearby slot holding a required item.
                OutPutNodeName = "outNotFind";
                End();
            }
        }
    }
}
