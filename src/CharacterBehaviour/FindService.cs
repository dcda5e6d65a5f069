/*
 * Scores every usable interactive slot for a list of facility services and stores the
 * highest-scoring slot in graph memory under saveMemoryKey. Services are tried in order, and the
 * first one that yields any slot ends the search. Its index is kept and returned as the node's
 * output value. The score adds weighted money cost, distance with random jitter, priority, and a
 * penalty for slots already in use. The flow leaves through outIsFind or outNotFind.
 */
using System;
using System.Linq;
using ProjectSchoolNs;
using ProjectSchoolNs.InteractiveNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;

using XNode;
using MapModule = ProjectSchoolNs.WorldNs.MapModule;

/// <summary>
/// 寻找服务节点
/// </summary>
namespace CharacterBehaviour{
    [Node.NodeWidthAttribute(300)]
    public class FindService : AbstractCharacterBehaviourNode{
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outIsFind;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNotFind;

        [Tooltip("平衡相邻的家具")] public float randomDistanceOffset;

        public float distanceWeight = -1;
        public float moneyWeight = -1;
        public float PriorityWeight = 10;

        public FacilityService[] Services;

        public string saveMemoryKey;
        public string saveEnterKey;
        public float serviceIndex;

        protected override ICharacterBehaviorNodeBehaviour
            OnCreateBehaviour(
                ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour){
            return new FindServiceBehaviour();
        }

        public class FindServiceBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindService>{
            /// <summary>
            /// One generator seeded from the clock is shared by all instances. It supplies the
            /// jitter added to distances.
            /// </summary>
            static System.Random random = new System.Random((int)System.DateTime.Now.Ticks);
            static NavMeshPath tempPath;
            private int serviceIndex;

            protected override void OnStart(){
                serviceIndex = -1;
                IInteractable slot = null;
                var maxWeight = float.NegativeInfinity;
                Find(ref slot, ref maxWeight);
                if (slot != null){
                    SetMemoryValue(Node.saveMemoryKey, slot);
                    OutPutNodeName = "outIsFind";
                }
                else{
                    OutPutNodeName = "outNotFind";
                }

                End();
            }

            private void Find(ref IInteractable itemSlot, ref float currentfinalWeight){
                // The service list can come from an input port. A null or empty list leaves the
                // slot null, so the node ends as not found.
                var nodeServices = GetInputValue(nameof(Node.Services), Node.Services);

                if (nodeServices == null || nodeServices.Length == 0){
                    return;
                }

                var worldPosition = CharacterEntity.Position;
                worldPosition.y = CharacterEntity.GridPosition.y * 3;
                for (var inIndex = 0; inIndex < nodeServices.Length; inIndex++){
                    var service = nodeServices[inIndex];
                    if (service == null) continue;
                    // Services whose slot type has no entry in SlotDic, or an empty one, are
                    // skipped.
                    if (!MapModule.Instance.MapFurnitureSubModule.SlotDic.TryGetValue(service.slotTypeV2.InteractiveSlotTypeID, out var useableSlots)){
                        continue;
                    }
                    if (!useableSlots.Any()) {
                        continue;
                    }

                    foreach (var i in useableSlots){
                        //检查插槽是否可以提供服务
                        if (!i) continue;
                        // Destroyed slots, slots with the DisableService flag, disabled slots and
                        // full slots are never scored.
                        if (i.stateMask.HasFlag(InteractiveSlot.StateMask.DisableService) || i.enabled == false)
                            continue;

                        if (i.isFull) continue;

                        //检查是否所在的房间提供保洁
                        //如果包含此状态表示不可用
                        var mapFacility = (i.OwnerFurniture.Owner as Room);
                        // A slot is dropped when it belongs to a room whose facility reports that
                        // the service is unavailable.
                        if (mapFacility != null && mapFacility.facility != null &&
                            mapFacility.facility.IsServiceAvailable == false)
                            continue;


                        var finalWeight = 0f;
                        var finalMoneyCost = i.finalMoneyCost;
                        // A slot that costs more than the character's money is skipped. Free slots
                        // add no money term to the score.
                        if (finalMoneyCost > 0){
                            if (CharacterEntity.CharacterInfo.Money - finalMoneyCost < 0){
                                continue;
                            }

                            finalWeight += finalMoneyCost * Node.moneyWeight;
                        }

                        float dis = GameMathTools.GetP2PDistance(worldPosition, i.OptimizeCachePosition);

                        // With the default weights, a slot costing 5 at distance 12 with priority
                        // 1, no jitter and already in use scores −5 − 12 − 1 + 10 = −8.
                        finalWeight += (dis + (float)random.NextDouble() * Node.randomDistanceOffset) * Node.distanceWeight;

                        if (i.inUse){//表明已经有人使用了
                            --finalWeight;
                        }

                        finalWeight += i.Priority * Node.PriorityWeight;

                        // Only a strictly greater score replaces the current best, so on a tie the
                        // slot scored first is kept.
                        if (finalWeight > currentfinalWeight){
                            itemSlot = i;
                            currentfinalWeight = finalWeight;
                        }
                    }

                    // Once a service has produced a slot, later services are not scored. The first
                    // service that yields any slot decides the result.
                    if (itemSlot != null){
                        serviceIndex = inIndex;
                        return;
                    }
                }
            }

            /// <summary>
            /// Every port returns the index of the service that produced the slot. The index stays
            /// −1 when no slot was found.
            /// </summary>
            protected override object OnGetValue(XNode.NodePort nodePort){
                return serviceIndex;
            }
        }
    }
}
