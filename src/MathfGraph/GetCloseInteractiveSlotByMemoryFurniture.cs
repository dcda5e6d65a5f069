/*
 * Finds the interactive slot nearest the current character on a piece of furniture stored in the
 * character's memory under MemeryKey. The node and its runtime behaviour both call
 * GetValueFromOperator. It reads the character and memory from the operator and measures
 * straight-line distance to each slot.
 */
using Zennerix.Common;
using Zennerix.Map;
using UnityEngine;

namespace MathfGraph
{
    using BehaviourNs;
    using ProjectSchoolNs.WorldNs;
    using XNode;
    using ProjectSchoolNs.CharacterNs;
    using ProjectSchoolNs.CharacterNs.BehaviourNs;
    public class GetCloseInteractiveSlotByMemoryFurniture : ExecutableNode
    {
        public string MemeryKey;
        /// <summary>
        /// 探して来た結果
        /// </summary>
        public InteractiveSlot FindSlot;


        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetCloseInteractiveSlotByMemoryFurnitureBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetCloseInteractiveSlotByMemoryFurniture node)
        {
            // Null when there is no character, when the memory value is not a FurnitureInstance,
            // or when every slot is null.
            Zennerix.CharacterSystem.CharacterEntity characterEntity = CharacterBehaviorUtility.GetCharacterEntity(nodeOperator);
            if (characterEntity == null)
            {
                return null;
            }

            var memery = CharacterBehaviorUtility.GetMemory(nodeOperator);
            FurnitureInstance furnitureInstance = memery.GetPorpertyValue(node.MemeryKey) as FurnitureInstance;
            if (furnitureInstance == null)
            {
                return null;
            }

            // Starting at float.MaxValue makes the first non-null slot always win at first; the
            // strict less-than keeps the earliest slot on ties.
            float distance = float.MaxValue;
            InteractiveSlot slot = null;
            foreach (var item in furnitureInstance.interactiveSlot)
            {
                if (item == null)
                {
                    continue;
                }

                var tempdis = Vector3.Distance(characterEntity.Position, item.transform.position);
                if (tempdis < distance)
                {
                    distance = tempdis;
                    slot = item;
                }
            }

            return slot;

        }

        public class GetCloseInteractiveSlotByMemoryFurnitureBehaviour : GenericExecutableNodeBehaviour<GetCloseInteractiveSlotByMemoryFurniture>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
