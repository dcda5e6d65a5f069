/*
 * Registers the character as skipping school at the node's place string through the
 * SkipSchoolModule singleton, then ends and continues through outNode.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{

    [NodeWidth(200)]
    public class SkipSchoolNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNode;


        public string place;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SkipSchoolNodeBehaviour
            {
            };
        }


        public class SkipSchoolNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SkipSchoolNode>
        {
            protected override void OnStart()
            {
                // Node.place is passed as set on the node; it is not read from an input port.
                Module<SkipSchoolModule>.Instance.AddSkipSchoolStudent(CharacterEntity, Node.place);


                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
