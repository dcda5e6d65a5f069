/*
 * Picks a furniture instance where a student can work on an unfinished course, and records it for
 * later nodes in the behaviour graph. When the character's job is a student, the courses are
 * visited from least to most progressed. Each furniture template listed in a course's progress
 * modifiers is searched near the character. The first instance whose first interactive slot is not
 * full is written to memory along with that slot, and flow leaves through outIsFind. Otherwise
 * flow leaves through outNotFind.
 */
using CharacterBehaviour;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class FindCourseFurniture : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outIsFind;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotFind;

        /// <summary>
        /// Each graph run gets its own behaviour object, which reads this node's fields through
        /// Node.
        /// </summary>
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindCourseFurnitureBehaviour();
        }

        /// <summary>
        /// Search radius around the character's position used for every furniture lookup; defaults
        /// to 20.
        /// </summary>
        public float range = 20;
        /// <summary>
        /// Memory keys that later nodes read: one holds the furniture instance and the other its
        /// chosen interactive slot.
        /// </summary>
        public string furnitureKey = "TargetFurniture";
        public string interactiveSlotKey = "TargetSlot";
        public class FindCourseFurnitureBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindCourseFurniture>
        {
            /// <summary>
            /// Shared by every behaviour instance and cleared before each search, so results from
            /// an earlier search never leak into the next one.
            /// </summary>
            static readonly List<FurnitureInstance> tempList = new List<FurnitureInstance>();
            protected override void OnStart()
            {
                if (CharacterEntity.Job is Student student)
                {
                    // Ascending order puts the least advanced course first; a course at 0.2 is
                    // tried before one at 0.7, so the lowest-progress course that has free
                    // furniture wins.
                    foreach (var progress in student.Knowledge.Values.OrderBy(s => s.Progress))
                    {
                        // Skips finished courses (Progress of 1 or more), courses with no modifier
                        // list, and courses whose category the student does not need.
                        if (progress.Progress < 1 && progress.Course.SubjectProgressModifies != null && student.NeedCategory(progress.Course.categoryType))
                        {
                            foreach (var modify in progress.Course.SubjectProgressModifies)
                            {
                                // Modifiers whose furniture id has no template are skipped
                                // silently.
                                if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(modify.FurnitureId, out var place))
                                {
                                    tempList.Clear();
                                    Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTempleteAndPos(tempList, place.Id, CharacterEntity.Position, Node.range);
                                    if (tempList.Count != 0)
                                    {
                                        foreach (FurnitureInstance instance in tempList)
                                        {
                                            // A null or empty interactiveSlot is reported here, so
                                            // the else branch only runs when there is a slot to
                                            // index.
                                            if (instance.interactiveSlot == null || instance.interactiveSlot.Length < 1)
                                            {
                                                Debug.LogError("课程服务所需家具没有交互点 " + instance.furniture.name, instance.Furnitureinstance);
                                            }
                                            else
                                            {
                                                // Only the first interactive slot of each instance
                                                // is checked; later slots are ignored even when they
                                                // are free.
                                                if (!instance.interactiveSlot[0].isFull)
                                                {
                                                    // Both memory values and the output name are set
                                                    // before End, and the return keeps the outNotFind
                                                    // fallback below from overwriting the output.
                                                    SetMemoryValue(Node.furnitureKey, instance);
                                                    SetMemoryValue(Node.interactiveSlotKey, instance.interactiveSlot[0]);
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
                    }
                }
                // Reached when the character is not a student, when no course qualifies, or when
                // every matching instance is missing slots or is full.
                OutPutNodeName = "outNotFind";
                End();
            }
        }
    }
}
