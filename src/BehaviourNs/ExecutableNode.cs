/*
 * Graph nodes that run by creating one behaviour object per graph behaviour that runs them. The
 * node also implements the operator interface itself, forwarding input reads to xNode's own
 * connection lookup, which is not tied to any runner.
 */
using XNode;

namespace BehaviourNs
{
    /// <summary>
    /// 能被运行的节点：运行时由图行为器为每个节点创建一个节点行为器，
    /// 节点本身也能作为操作接口直接读取输入
    /// </summary>
    public abstract class ExecutableNode : Node, IExecutableNode, INodeOperator
    {
        NodeGraph INodeOperator.NodeGraph => graph;

        /// <summary>
        /// 创建节点行为器，未初始化的由这里绑定所在图与节点
        /// </summary>
        public INodeBehaviour CreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            var behaviour = OnCreateBehaviour(graphBehaviour);
            // A subclass may return a behaviour it has already bound; only unbound ones, whose
            // Node is still null, are bound here, so that existing binding is not overwritten.
            if (behaviour != null && behaviour.Node == null)
            {
                behaviour.InitGraphBehaviourAndNode(graphBehaviour, this);
            }

            return behaviour;
        }

        protected abstract INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour);

        T INodeOperator.GetInputValue<T>(string portName, T defaultValue)
        {
            return GetInputValue(portName, defaultValue);
        }

        T[] INodeOperator.GetInputValues<T>(string portName, params T[] fallback)
        {
            return GetInputValues(portName, fallback);
        }
    }
}
