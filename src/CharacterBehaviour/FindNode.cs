/*
 * Looks up one target of the kind chosen by targetType and stores it in graph memory under
 * SaveMemoryKey, so later nodes in the behaviour graph can read it. OnStart runs the whole search
 * at once and then ends the node. FindTarget picks a single branch from targetType and leaves at
 * most one candidate in target. Only a non-null target is written to memory and sets isFind. OnEnd
 * turns isFind into the name of the output port the flow takes next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Unity.Mathematics;
using UnityEngine;
using XNode;
using MapModule = ProjectSchoolNs.WorldNs.MapModule;

namespace CharacterBehaviour {
    [Node.NodeWidth(300)]
    public class FindNode : AbstractCharacterBehaviourNode {
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outFind;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNotFind;

        /// <summary>
        /// Chooses the branch of FindTarget. Each other setting is read only by the branch that
        /// needs it, such as furnitureType and FindFurnitureRange for Furniture, or rule and
        /// slotType for InteractiveSlot.
        /// </summary>
        public FindTargetType targetType;
        public InteractiveSlotSelector slotType;
        public float FindInteractiveRange = 50f;
        public SlotFindRule rule;
        public string specifiedRoomKey;
        public JobNumber ProfessionOrganizationtype;
        public string GameObjectName;
        public FacilityTypeSelector facilityType;
        public FurnitureTypeSelector furnitureType;
        public float FindFurnitureRange;
        public Vector3Int FindCharacterRange;
        public CharacterConditionGroup characterCondition;
        public string SaveMemoryKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour) {
            return new FindNodeBehaviour();
        }

        public enum SlotFindRule {
            any,
            closest,
            specified,
            specifiedAndUseId,
            domitory,
        }

        public enum FindTargetType {
            GameObject,
            Facility,
            Furniture,
            Character,
            ClassGrade,
            PrivateSit,
            empty1,
            InteractiveSlot,
            PrivateCar,
        }

        public class FindNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindNode> {
            /// <summary>
            /// Cleared at the start of every search and set only after a target has been stored.
            /// OnEnd reads it to pick the output port.
            /// </summary>
            private bool isFind;

            protected override string OnGetState() {
                return $"正在寻找{Node.targetType}";
            }

            protected override void OnStart() {
                // An exception thrown by any lookup is logged rather than passed on. The node
                // still ends, and because isFind is still false it leaves through outNotFind.
                try {
                    FindTarget();
                } catch (Exception e) {
                    Debug.LogException(e);
                }

                End();
            }

            private void FindTarget() {
                isFind = false;
                object target = null;
                switch (Node.targetType) {
                    case FindTargetType.GameObject:
                        target = GameObject.Find(Node.GameObjectName);
                        break;
                    case FindTargetType.Facility:
                        target = FrameworkNs.Module<MapModule>.Instance.FacilitySubModule
                            .FindFacilityByGridPosition(CharacterEntity.GridPositionV3, Node.facilityType);
                        break;
                    case FindTargetType.Furniture:
                        // A furniture type id of 0 means any furniture within FindFurnitureRange
                        // of the character's position. Any other id limits the search to that
                        // type.
                        if (Node.furnitureType.FurnitureTypeID == 0) {
                            target = FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule
                                .FindAnyFurnitureByPos(CharacterEntity.Position, Node.FindFurnitureRange);
                        }
                        else {
                            target = FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule
                                .FindFurnitureByTypeAndPos(Node.furnitureType.FurnitureTypeID, CharacterEntity.Position,
                                    Node.FindFurnitureRange);
                        }

                        break;
                    case FindTargetType.ClassGrade:
                        // A student with a class gets the class's facility. A teacher gets the
                        // facility of their main organization. Any other job finds nothing.
                        if (CharacterEntity.Job is Student student && student.OwnerClass) {
                            target = student.OwnerClass.MapFacility;
                        }
                        else if (CharacterEntity.Job is Teacher teacher) {
                            target = teacher.MainOrganization.Organization.MapFacility;
                        }

                        break;
                    case FindTargetType.PrivateSit: {
                        //找自己的课桌或者办公室座位
                        var CharacterType = CharacterEntity.Job;
                        // Only Student and Staff jobs look up a sit slot, passing
                        // ProfessionOrganizationtype. Other jobs end as not found.
                        if (CharacterType is Student || CharacterType is Staff) {
                            target = CharacterEntity.Job.GetSitSlot((Node.ProfessionOrganizationtype));
                        }
                    }
                        break;
                    case FindTargetType.InteractiveSlot:
                        //根据选择的规则寻找SLot
                        if (Node.rule == SlotFindRule.specified) {
                            //固定房间
                            if (TryGetMemoryValue(Node.specifiedRoomKey, out MapFacility facility)) {
                                target = facility.Room.FindInteractiveSlot(Node.slotType, false);
                            }

                            break;
                        }

                        // The room must be in memory and open. Its slots of slotType are then
                        // indexed by the memory value "CurID". With three slots, a CurID of 1
                        // gives the second slot and 5 gives none. A CurID of -2 passes the count
                        // check and the clamp turns it into 0, which gives the first slot.
                        if (Node.rule == SlotFindRule.specifiedAndUseId) {
                            //固定房间
                            if (!TryGetMemoryValue(Node.specifiedRoomKey,
                                    out MapFacility facility)) {
                                End();
                                return;
                            }

                            if (!facility.IsOpen) {
                                End();
                                return;
                            }
                            using (CollectionPool.GetCollectionScope<List<InteractiveSlot>>(out var interactiveSlot)
                                  ) {
                                facility.Room.FindInteractiveSlotList(Node.slotType, false, interactiveSlot);
                                if (TryGetMemoryValue("CurID",
                                        out int indexCurID)) {
                                    if (indexCurID < interactiveSlot.Count) {
                                        //将ID里面的数据和selector中沙漏交互点的数据对应起来
                                        target = interactiveSlot[Mathf.Clamp(indexCurID, 0, interactiveSlot.Count - 1)];
                                    }
                                }
                            }

                            break;
                        }

                        // If SlotDic has no entry for the slot type id, the search stops before
                        // the range lookup and nothing is found.
                        if (Node.rule == SlotFindRule.any) {
                            if (!MapModule.Instance.MapFurnitureSubModule.SlotDic.ContainsKey(
                                    (Node.slotType.InteractiveSlotTypeID))) {
                                
                                break;
                            }
                            target = FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule
                                .FindInteractiveSlotByTypeAndPos(Node.slotType, CharacterEntity.Position,
                                    Node.FindInteractiveRange);
                            break;
                        }


                        // Every rule not handled above, such as closest or domitory, uses the same
                        // check and range search as any.
                        if (!MapModule.Instance.MapFurnitureSubModule.SlotDic.ContainsKey(
                                (Node.slotType.InteractiveSlotTypeID))) {
                            break;
                        }
                        target = FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule
                            .FindInteractiveSlotByTypeAndPos(Node.slotType, CharacterEntity.Position,
                                Node.FindInteractiveRange);
                        break;

                    case FindTargetType.Character:
                        // Takes the first nearby character, in the order GetNearbyCharacter lists
                        // them, whose condition check returns true in Item1. The pooled list is
                        // returned when the scope ends.
                        using (var list = CollectionPool.GetCollectionScope<List<CharacterEntity>>()) {
                            FrameworkNs.Module<CharacterModule>.Instance.GetNearbyCharacter(CharacterEntity.Position,
                                Node.FindCharacterRange, list.Collection);
                            for (int i = 0; i < list.Collection.Count; i++) {
                                var character = list.Collection[i];
                                if (Node.characterCondition.CheckCondition(character).Item1) {
                                    target = character;
                                    break;
                                }
                            }
                        }

                        break;
                }

                // A null target leaves the memory key untouched and isFind false.
                if (target == null) {
                    return;
                }

                SetMemoryValue(Node.SaveMemoryKey, target);
                isFind = true;
            }

            protected override void OnEnd() {
                // The returned names must match the output port fields outFind and outNotFind.
                OutPutNodeName = isFind ? "outFind" : "outNotFind";
            }
        }
    }
}
