/*
 * Picks a random training slot from the acting student's club widget and stores it in memory under
 * memoryKey, then leaves through outIsFind. A non-student, a missing club, a null or empty slot
 * list, or an exception leads to outNotFind. The node ends in the same call.
 */
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.InteractiveNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterBehaviour
{
    /// <summary>
    /// 主用于寻找学生社团练习点
    /// </summary>
    [XNode.Node.NodeWidth(300)]
    public class FindClubTrainSlot : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outIsFind;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outNotFind;
        public string memoryKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindInteractiveSlotBehaviour();
        }

        public class FindInteractiveSlotBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindClubTrainSlot>
        {
            protected override void OnStart()
            {
                try
                {
                    IInteractable itemSlot = null;
                    Find(ref itemSlot);
                    if (itemSlot != null)
                    {
                        SetMemoryValue(Node.memoryKey, itemSlot);
                        // nameof(Node.outIsFind) yields "outIsFind", the same text as
                        // nameof(outIsFind).
                        OutPutNodeName = nameof(Node.outIsFind);
                    }
                    else
                    {
                        OutPutNodeName = nameof(Node.outNotFind);
                    }
                }
                catch (Exception e)
                {
                    // A caught exception still routes to outNotFind, so End always runs with a
                    // port set.
                    Debug.LogException(e);
                    OutPutNodeName = nameof(Node.outNotFind);
                }
                this.End();
            }

            private static List<InteractiveSlot> tempList = new List<InteractiveSlot>();
            /// <summary>
            /// Leaves itemSlot null unless every check passes; ref lets the result come back
            /// through the caller's variable.
            /// </summary>
            private void Find(ref IInteractable itemSlot)
            {
                var student = CharacterEntity.Job as Student;
                if (student != null)
                {
                    var club = student.ClubWidget;
                    if (club != null)
                    {
                        var slots = club.trainSlots;
                        // The null and Count checks guard RandomItem, so it is never called on a
                        // missing or empty list.
                        if (slots != null && slots.Count > 0)
                        {
                            itemSlot = student.ClubWidget.trainSlots.RandomItem();
                        }
                    }
                }
            }
        }
    }
}
