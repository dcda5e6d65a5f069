/*
 * Chooses the best interactive slot near the character by weighted score and saves it to memory.
 * Find gathers candidate slots, either of any type or only of the listed type ids, and scores each
 * one. The score combines cost, distance, the in-use state and priority, and the highest score is
 * kept. OnStart stores the winner and picks outIsFind or outNotFind. Any exception is logged and
 * turned into outNotFind.
 */
using System;
using System.Collections.Generic;
using CharacterBehaviour;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.Map;
using PlaceFinderTools;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.InteractiveNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class FindInteractiveSlot : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outIsFind;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotFind;
        
        /// <summary>
        /// A selector with type id 0 means any slot type; otherwise the listed ids form the filter.
        /// </summary>
        public InteractiveSlotSelector[] findSlotType;
        public string[] findFacilityEntryType;
        public string saveMemoryKey;
        public string saveEnterKey;
        /// <summary>
        /// Used both as the search radius and as a second distance cut when scoring.
        /// </summary>
        public float maxFindDistance;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindInteractiveSlotBehaviour();
        }


        /// <summary>
        /// Score multipliers: each unit of distance and of money cost subtracts one at the
        /// defaults, and each priority point adds ten.
        /// </summary>
        public float distanceWeight = -1;
        public float moneyWeight = -1;
        public float PriorityWeight = 10;


        public class FindInteractiveSlotBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindInteractiveSlot>
        {
            /// <summary>
            /// Static buffer shared by every instance and cleared at the start of each Find.
            /// </summary>
            private static List<InteractiveSlot> tempList = new List<InteractiveSlot>();
            protected override void OnStart()
            {
                try
                {
                    {
                        IInteractable interactable = null;
                        string entry = "";
                        // Starting at negative infinity lets the first eligible slot with a finite
                        // score always win.
                        float finalWeight = float.NegativeInfinity;
                        Find(ref interactable, ref entry, ref finalWeight);
                        if (interactable != null)
                        {
                            SetMemoryValue(Node.saveMemoryKey, interactable);
                            if (interactable is MapFacility && string.IsNullOrEmpty(entry) == false)
                            {
                                SetMemoryValue(Node.saveEnterKey, entry);
                            }
                            OutPutNodeName = "outIsFind";
                        }
                        else
                        {
                            OutPutNodeName = "outNotFind";
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    OutPutNodeName = "outNotFind";
                }
                End();
            }

            private void Find(ref IInteractable itemSlot, ref string entry, ref float currentfinalWeight)
            {
                tempList.Clear();
                // The pooled hash set is returned when the using scope ends, including when Find
                // throws.
                using var scope = CollectionPool.GetHashSetScope<int>(out var tempHashSet);

                {
                    var haveZero = false;
                    foreach (var item in this.Node.findSlotType)
                    {
                        if (item.InteractiveSlotTypeID == 0)
                        {
                            haveZero = true;
                            break;
                        }
                        else
                        {
                            tempHashSet.Add(item.InteractiveSlotTypeID);
                        }
                    }
                    // With no selectors at all, haveZero stays false and the set stays empty, so
                    // no search runs and nothing is found.
                    if (haveZero)
                    {
                        Module<MapModule>.Instance.MapFurnitureSubModule.FindAnyInteractiveSlotByPos(tempList, this.CharacterEntity.Position, this.Node.maxFindDistance);
                    }
                    else
                    {
                        if (tempHashSet.Count > 0)
                        {
                            // The type-filtered search already drops disabled, full and wrong-type
                            // slots. The any-type search does not, so the loop below repeats the
                            // disabled and full checks.
                            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllInteractiveSlotByPosSimple(tempList, slot => slot.stateMask.HasFlag(InteractiveSlot.StateMask.DisableService) == false && !slot.isFull && tempHashSet.Contains(slot.Type.InteractiveSlotTypeID)
                            , this.CharacterEntity.Position, this.Node.maxFindDistance);
                        }
                    }

                    foreach (var slot in tempList)
                    {
                        if (slot.stateMask.HasFlag(InteractiveSlot.StateMask.DisableService)) continue;
                        float finalWeight = 0;
                        //钱最少的 weight越大
                        float finalMoney = 0;
                        //钱越多，finalMoney越大
                        int cost = slot.finalMoneyCost;
                        // Free slots leave finalMoney at 0 and add no cost term; a paid slot
                        // records the money left after paying.
                        if (cost > 0)
                        {
                            finalMoney = (CharacterEntity.CharacterInfo.Money - cost);
                            finalWeight += cost * this.Node.moneyWeight;
                        }

                        // Full slots and slots the character cannot afford are dropped; with 3
                        // money, a slot costing 5 gives -2 and is skipped.
                        if (slot.isFull || finalMoney < 0) continue;
                        {
                            //距离 weight和distance成反比
                            float distance = (GameMathTools.GetP2PDistance(slot.transform.position, CharacterEntity.Position));
                            // Example at the default weights: cost 5, distance 3, in use and
                            // priority 2 score -5 - 3 - 1 + 20 = 11.
                            if (distance <= this.Node.maxFindDistance)
                            {
                                finalWeight += distance * this.Node.distanceWeight;
                                if (slot.inUse) { finalWeight--; }
                                {

                                    finalWeight += slot.Priority * this.Node.PriorityWeight;
                                }

                                // Strict greater-than keeps the earlier slot on a tie.
                                if (finalWeight > currentfinalWeight)
                                {
                                    itemSlot = slot;
                                    currentfinalWeight = finalWeight;

                                }
                            }
                        }


                    }
                }
            }
        }
    }
}
