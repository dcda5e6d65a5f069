/*
 * A pass-through step for the character behaviour graph. Its behaviour ends in the same call that
 * starts it and names Out as the exit port, so flow moves straight on to whatever is connected
 * there.
 */
using UnityEngine;
using XNode;

using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;

namespace CharacterBehaviour
{
    [Node.NodeWidth(120)]
    public class BehaviourDockNode : AbstractCharacterBehaviourNode
    {
        public Empty In;
        public Empty Out;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new BehaviourDockNodeBehaviour();
        }

        public class BehaviourDockNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<BehaviourDockNode>
        {
            protected override void OnStart()
            {
                this.End();
            }

            protected override void OnEnd()
            {
                // nameof(Node.Out) resolves to the string "Out", the Out field of the owning
                // BehaviourDockNode. OutPutNodeName is the port the flow leaves through.
                this.OutPutNodeName = nameof(Node.Out);
            }
        }
    }
}
