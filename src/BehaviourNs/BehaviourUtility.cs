/*
 * Helpers that find node behaviours inside one graph behaviour: either the first one of a given
 * type, or the one behind an input port's connection. Each returns null rather than throwing
 * whenever a link in that chain is missing.
 */
using XNode;

namespace BehaviourNs
{
    /// <summary>
    /// 在图行为器中查找节点行为器
    /// </summary>
    public static class BehaviourUtility
    {
        /// <summary>
        /// 图行为器中第一个为 T 的节点行为器，没有时为 null
        /// </summary>
        public static T FindNodeBehaviour<T>(IGraphBehaviour graphBehaviour) where T : class
        {
            if (graphBehaviour?.NodeBehaviours == null)
            {
                return null;
            }

            foreach (var nodeBehaviour in graphBehaviour.NodeBehaviours)
            {
                // Matches by runtime type, so T can be an interface or base class; the first match
                // in the collection's order wins.
                if (nodeBehaviour is T t)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// 输入端口所连节点在同一图行为器中的行为器；端口未连接或类型不符时为 null
        /// </summary>
        public static T GetInputNodeBehaviour<T>(ExecutableNodeBehaviour nodeBehaviour, string portName) where T : class
        {
            NodePort port = nodeBehaviour?.GetNode()?.GetInputPort(portName);
            if (port == null || !port.IsConnected)
            {
                return null;
            }

            // Only the port's first connection is used; other connections on a multi-connection
            // port are ignored.
            return nodeBehaviour.GetGraphBehaviour()?.GetNodeBehaviour(port.Connection.node) as T;
        }
    }
}
