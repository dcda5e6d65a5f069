/*
 * Behaviour bound to a node of type TNode and to the graph behaviour running it. Values come from
 * the node itself unless a subclass overrides OnGetValue to compute them per runner.
 */
using XNode;

namespace BehaviourNs
{
    /// <summary>
    /// 绑定到某种节点的行为器，默认的值就是节点自己算出的值
    /// </summary>
    public class GenericExecutableNodeBehaviour<TNode> : ExecutableNodeBehaviour where TNode : Node
    {
        private IGraphBehaviour graphBehaviour;

        public TNode Node { get; private set; }

        public override IGraphBehaviour GetGraphBehaviour()
        {
            return graphBehaviour;
        }

        public override Node GetNode()
        {
            return Node;
        }

        public override void InitGraphBehaviourAndNode(IGraphBehaviour graphBehaviour, Node node)
        {
            this.graphBehaviour = graphBehaviour;
            // A node of another type leaves Node null, so GetNode also returns null and input
            // reads give their defaults.
            Node = node as TNode;
        }

        public override object GetValue(NodePort nodePort)
        {
            return OnGetValue(nodePort);
        }

        protected virtual object OnGetValue(NodePort nodePort)
        {
            return Node.GetValue(nodePort);
        }
    }
}
