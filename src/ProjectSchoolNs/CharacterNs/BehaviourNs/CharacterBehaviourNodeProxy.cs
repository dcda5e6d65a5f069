/*
 * Wraps an XNode node as an executable node whose behaviour factory returns a
 * CharacterBehaviourNodeBehaviourProxy bound to this wrapper and the given graph behaviour.
 */
using BehaviourNs;
using XNode;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    public class CharacterBehaviourNodeProxy : IExecutableNode
    {
        public Node ProxyNode;

        public CharacterBehaviourNodeProxy(Node node)
        {
            ProxyNode = node;
        }

        public INodeBehaviour CreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new CharacterBehaviourNodeBehaviourProxy(graphBehaviour, this);
        }
    }
}
