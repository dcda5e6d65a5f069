/*
 * Passes control straight through: it ends in the same call it starts, with no condition or side
 * effect, and always leaves by its single output.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;

namespace CharacterBehaviour
{
    public class DebugNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)]
        public Empty outNode;
        public bool debugPause;

        public string DebugData;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new DebugNodeBehaviour();
        }

        /// <summary>
        /// Runtime half of the node. It reads no node fields and only reports a fixed state string
        /// while active.
        /// </summary>
        class DebugNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<DebugNode>
        {
            protected override string OnGetState()
            {
                return "正在调试";
            }

            protected override void OnStart()
            {
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
