/*
 * Outputs the mutual attraction between the characters on the curCharacter and targetCharacter
 * input ports, as the sum of RelationshipModule's attraction in each direction. The node and its
 * behaviour share the static GetValueFromOperator.
 */
using XNode;
using BehaviourNs;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;

namespace MathfGraph
{
    public class GetRelationShipAttaction : ExecutableNode
    {
        public float outValue;

        public bool curCharacter;
        public bool targetCharacter;

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetRelationShipAttactionBehaviour();
        }
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetRelationShipAttaction node, NodePort nodePort)
        {

            // Port names come from the bool fields via nameof, so renaming those fields changes
            // the ports read here; unconnected inputs arrive as null.
            var curCharacter = nodeOperator.GetInputValue<Character>(nameof(node.curCharacter), null);
            var targetCharacter = nodeOperator.GetInputValue<Character>(nameof(node.targetCharacter), null);
            // Summing both directions makes the result symmetric: attraction 3 one way and 5 the
            // other gives 8, whichever character is on which port.
            return
            Module<ProjectSchoolNs.RelationshipNs.RelationshipModule>.Instance.CalculateAttraction(curCharacter, targetCharacter)  +
            Module<ProjectSchoolNs.RelationshipNs.RelationshipModule>.Instance.CalculateAttraction(targetCharacter, curCharacter);
        }
        public class GetRelationShipAttactionBehaviour : GenericExecutableNodeBehaviour<GetRelationShipAttaction>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetRelationShipAttaction.GetValueFromOperator(this, Node, nodePort);
            }
        }
    }


}
