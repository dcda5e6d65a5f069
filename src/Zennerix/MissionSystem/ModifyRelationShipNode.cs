/*
 * Changes the relationship between two connected characters by ModifyValue, which comes from its
 * port or the stored field; useAttraction is passed along to ModifyRelation. Nothing happens
 * unless both characters are connected, and the node has no output link.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.RelationshipNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(300)]
    public class ModifyRelationShipNode : MissionActionNode
    {
        //直接可以修改关系
        public bool curCharacter;

        public bool targetCharacter;

        public float ModifyValue = 0.5f;

        public bool useAttraction;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            ModifyValue = GetInputValue("ModifyValue", ModifyValue);
           var curCharacter = GetInputValue("curCharacter", (CharacterEntity)null);
           var targetCharacter = GetInputValue("targetCharacter", (CharacterEntity)null);
           if (curCharacter != null && targetCharacter != null)
           {
               Module<RelationshipModule>.Instance.ModifyRelation(curCharacter.CharacterInfo, targetCharacter.CharacterInfo, ModifyValue, useAttraction);
           }
        }
    }
}
