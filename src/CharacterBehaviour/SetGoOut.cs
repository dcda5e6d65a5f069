/*
 * Copies the node's GoOut flag onto the character's IsGoOut and ends in the same step, sending
 * flow to outNode.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    public class SetGoOut : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        public Empty outNode;


        /// <summary>
        /// Hidden from the node UI, so its value is not edited on the node's face in the graph
        /// editor.
        /// </summary>
        [Node.HideInNodeUI] public bool GoOut;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetGoOutBehaviour
            {
            };
        }


        public class SetGoOutBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetGoOut>
        {
            /// <summary>
            /// Fixed status text returned for this behaviour's state.
            /// </summary>
            protected override string OnGetState()
            {
                return "出门";
            }

            protected override void OnStart()
            {
                CharacterEntity.IsGoOut = Node.GoOut;


                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
