/*
 * A runtime behaviour for a proxied node. It reports the wrapped node as its Node. On construction
 * it installs its own GetValue as that node's GetValueProxy, and that method reads the port value
 * through GetValueIgnoreProxy. Both references arrive through the constructor, and
 * InitGraphBehaviourAndNode does nothing.
 */
using BehaviourNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    public class CharacterBehaviourNodeBehaviourProxy : INodeBehaviour
    {
        private IGraphBehaviour graphBehaviour;
        private CharacterBehaviourNodeProxy characterBehaviourNodeProxy;

        public int Id { get; set; }

        public IGraphBehaviour GraphBehaviour => graphBehaviour;

        public Node Node => characterBehaviourNodeProxy.ProxyNode;

        public CharacterBehaviourNodeBehaviourProxy(IGraphBehaviour graphBehaviour,
            CharacterBehaviourNodeProxy characterBehaviourNodeProxy)
        {
            this.graphBehaviour = graphBehaviour;
            this.characterBehaviourNodeProxy = characterBehaviourNodeProxy;
            // When the wrapper holds no node, no hook is installed and Node returns null.
            if (characterBehaviourNodeProxy.ProxyNode != null)
            {
                characterBehaviourNodeProxy.ProxyNode.GetValueProxy = GetValue;
            }
        }

        public void InitGraphBehaviourAndNode(IGraphBehaviour graphBehaviour, Node node)
        {
        }

        public object GetValue(NodePort nodePort)
        {
            return characterBehaviourNodeProxy.ProxyNode.GetValueIgnoreProxy(nodePort);
        }
    }
}
