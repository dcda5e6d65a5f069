/*
 * Removes one behaviour group, identified by behaviour.Id, from a character chosen by GUID, by
 * input slot or by the first character meeting a condition.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using XNode;
using CharacterBehaviour;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class NPCRemoveBehaviourNode : MissionActionNode
    {
        public enum TargetType
        {
            useGuid,
            inputSlot,
            useCondition
        }
        public TargetType targetType;

        public ConditionSelecter condition;
        public bool inputCharacter;

        [SpecifiedCharacterSelecter]
        public string NPCGUID;

        public CharacterBehaviourGroupV2 behaviour;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CharacterEntity entity = null;
            switch (targetType)
            {
                case TargetType.useGuid:
                    entity = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(NPCGUID);
                    break;
                case TargetType.inputSlot:
                    entity = GetInputValue<CharacterEntity>("inputCharacter");
                    break;
                // Only the first character in characterList that passes the condition loses the
                // behaviour.
                case TargetType.useCondition:
                    foreach (var item in Module<CharacterModule>.Instance.characterList)
                    {
                        if (ResourcesLoader.conditionConfig.Check(condition, item))
                        {
                            entity = item;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }

            if (entity != null)
                entity.RemoveBehaviourById(behaviour.Id);
        }
    }


}
