/*
 * Changes the relationship between the running character and a target character by ModifyValue
 * through RelationshipModule.ModifyRelation, passing useAttraction along. The target comes from
 * the targetCharacter input port, and without one nothing changes. Any exception is logged, and
 * the node always continues through outNode.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using System;
using ProjectSchoolNs;
using ProjectSchoolNs.RelationshipNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace CharacterBehaviour
{
    public class RelationShipNode : AbstractCharacterBehaviourNode
    {    
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public Empty outNode;

        /// <summary>
        /// The field type only shapes the editor port; the behaviour reads the connected value as a
        /// CharacterEntity.
        /// </summary>
        [Input(ShowBackingValue.Never, ConnectionType.Override)]
        public bool targetCharacter;
        /// <summary>
        /// FormerlySerializedAs lets data saved under the name "vlaue" load into this field.
        /// </summary>
        [FormerlySerializedAs("vlaue")] public float ModifyValue;
        public bool useAttraction;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RelationShipNodeBehaviour();
        }

        public class RelationShipNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<RelationShipNode>
        {
            protected override void OnStart()
            {
                // Catching here means a failure in the lookup or the relationship change still
                // reaches End, so the graph moves on.
                try
                {
                    // Read by the field's name, with the stored ModifyValue as the fallback.
                    var value = GetInputValue<float>(nameof(Node.ModifyValue), Node.ModifyValue);
                    var targetCharacter = GetInputValue<Zennerix.CharacterSystem.CharacterEntity>(nameof(Node.targetCharacter), null);
                    // An unconnected port yields the null fallback, and then no change is made.
                    if (targetCharacter != null)
                    {
                        RelationshipModule.Instance.ModifyRelation(CharacterEntity.CharacterInfo, targetCharacter.CharacterInfo, value, Node.useAttraction);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }

}
