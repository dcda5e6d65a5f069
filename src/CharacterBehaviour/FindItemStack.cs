/*
 * Chooses the stack of a given item type that is cheapest to reach by navmesh path and saves it to
 * memory. Every registered stack of the type is shuffled and then measured by path length from a
 * check point to the character. Stacks that cannot be reached are skipped. Full stacks are skipped
 * unless they allow overload, in which case they carry a large penalty. The shortest total wins
 * and gives outFind; otherwise the node takes outNotFind.
 */
using System;
using System.Collections.Generic;
using CharacterBehaviour;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using UnityEngine.AI;
using XNode;

namespace CharacterBehaviour
{
    public class FindItemStack : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outFind;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotFind;
        /// <summary>
        /// Key into the item module's stack dictionary; an unknown type finds nothing.
        /// </summary>
        public string type;

        public string memoryKey;

        /// <summary>
        /// When set, distance is measured from the first occupied cell of the room that owns the
        /// stack's furniture instead of from the stack itself.
        /// </summary>
        public bool useFacilityDistance;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindItemStackBehaviour();
        }

        public class FindItemStackBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindItemStack>
        {
            /// <summary>
            /// Static buffers shared by all instances; the path object is created lazily on first
            /// use and then reused for every calculation.
            /// </summary>
            private static readonly List<GameItemStack> tempStackList = new List<GameItemStack>();
            private static NavMeshPath tempPath;

            protected override void OnStart()
            {
                if (tempPath == null)
                {
                    tempPath = new NavMeshPath();
                }
                GameItemStack targetStack = null;
                try
                {
                    float minDistance = float.MaxValue;

                    if (Module<GameItemModule>.Instance.StackDic.TryGetValue(Node.type, out var stackList))
                    {
                        tempStackList.Clear();
                        tempStackList.AddRange(stackList);
                        // Shuffling a copy leaves the module's list untouched, and it makes ties
                        // between equal distances fall to a random stack.
                        tempStackList.RandomSort();
                        foreach (var stack in tempStackList)
                        {
                            if (stack)
                            {
                                float currentDistance = 0;
                                if (stack.isFull)
                                {
                                    // The 10000 penalty ranks an overloadable full stack behind
                                    // any reachable non-full stack with a shorter path: a full
                                    // stack at path length 5 scores 10005 and loses to a free one
                                    // at 40.
                                    if (stack.canOverload == false) continue;
                                    else currentDistance += 10000;

                                }
                                Vector3 checkPoint;
                                if (Node.useFacilityDistance)
                                {
                                    // Falls back to the stack's own position when the owner is not
                                    // a room or the room has no occupied cells.
                                    if (stack.CurrentFurniture.Owner is Zennerix.Map.Room room && room.Occupy.Count > 0)
                                    {
                                        checkPoint = ProjectSchoolNs.WorldNs.TiledMapTransfrom.GridPosToworldPos(room.Occupy[0]);
                                    }
                                    else
                                    {
                                        checkPoint = stack.transform.position;
                                    }
                                }
                                else
                                {
                                    checkPoint = stack.transform.position;
                                }

                                Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.NavMeshSubModule.CalculatePath(checkPoint, CharacterEntity.Position, tempPath, -1);
                                // Only complete paths count; partial or invalid paths drop the
                                // stack from the choice.
                                if (tempPath.status != NavMeshPathStatus.PathComplete) continue;

                                currentDistance += tempPath.CalculateLength();

                                if (currentDistance < minDistance)
                                {
                                    targetStack = stack;
                                    minDistance = currentDistance;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (targetStack != null)
                {
                    OutPutNodeName = "outFind";
                    SetMemoryValue(Node.memoryKey, targetStack);
                }
                else
                {
                    OutPutNodeName = "outNotFind";
                }


                End();
            }

        }
    }
}
