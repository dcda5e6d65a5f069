/*
 * Unlocks custom property types and can also give matching character entities those properties.
 * When addCurCharacterGroup is set, entities from CharacterModule are collected first and filtered
 * by condition. For every type, the global unlock is then followed by a GetCharacterCustomProperty
 * call with true on each collected entity.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.MissionNs;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(300)]
    public class UnlockCharacterCustomPropertyNode : MissionActionNode
    {
        public CharacterCustomPropertyType[] CharacterCustomPropertyTypes;
        public bool addCurCharacterGroup;
        public ConditionnGroup condition;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            List<CharacterEntity> characterEntities=null;
            if (addCurCharacterGroup)
            {
                characterEntities = new List<CharacterEntity>();
                foreach (var kv in Module<CharacterModule>.Instance.CharacterEntities)
                {
                    // A null condition lets every entity through; otherwise only the first item of
                    // the check result decides.
                    if (this.condition== null  || this.condition.CheckCondition(kv.Value).Item1)
                    {
                        characterEntities.Add(kv.Value);
                    }
                }
            }
            if (CharacterCustomPropertyTypes != null)
            {
                foreach (var type in CharacterCustomPropertyTypes)
                {
                    Module<CharacterModule>.Instance.UnlockCharacterPropertyType(type);
                    // Without the group option, the list stays null and only the global unlock
                    // runs; a null type array does nothing at all.
                    if (characterEntities == null)
                        continue;
                    foreach (var entity in characterEntities)
                    {
                        entity.GetCharacterCustomProperty(type, true);
                    }
                }
            }
        }
    }
}
