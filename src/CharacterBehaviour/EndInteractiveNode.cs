/*
 * Ends the acting character's current interaction. If it has a hosting with a current slot, that
 * slot ends the interaction, the hosting's node is flagged finished, and the character's hosting
 * reference is cleared. With no hosting or no slot nothing changes, and the node always ends
 * through its single output.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;

namespace CharacterBehaviour
{
    public class EndInteractiveNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)]
        public Empty outNode;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new EndInteractiveNodeBehaviour();
        }

        public class EndInteractiveNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<EndInteractiveNode>
        {
            protected override void OnStart()
            {
                try
                {
                    // Both must be non-null, so a hosting without a slot is left in place.
                    if (CharacterEntity.Hosting != null && CharacterEntity.Hosting.curSlot != null)
                    {
                        CharacterEntity.Hosting.curSlot.EndInteractive(CharacterEntity.Hosting);
                        if (CharacterEntity.Hosting.node != null)
                        {
                            CharacterEntity.Hosting.node.finishIntractive = true;
                        }
                        // Cleared last, because the two steps above read the hosting through this
                        // same property.
                        CharacterEntity.Hosting = null;
                    };
                }
                catch(System.Exception e )
                {
                    // Exceptions are logged so that End still runs.
                    Debug.LogException(e);
                }
                this.End();
            }
            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
