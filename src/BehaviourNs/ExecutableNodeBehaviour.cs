/*
 * Base for per-runner node behaviours. Input reads go through the graph behaviour, which maps each
 * connected node to its own behaviour, so values come from that runner's state. Subclasses supply
 * the graph behaviour, the node and the output values.
 */
using System.Collections.Generic;
using XNode;

namespace BehaviourNs
{
    /// <summary>
    /// 节点行为器基类：输入值从连接节点在同一个图行为器中的行为器读取，
    /// 这样同一张图被多个对象运行时各自的值互不干扰
    /// </summary>
    public abstract class ExecutableNodeBehaviour : INodeBehaviour, INodeOperator
    {
        public int Id { get; set; }

        public IGraphBehaviour GraphBehaviour => GetGraphBehaviour();

        Node INodeBehaviour.Node => GetNode();

        public NodeGraph NodeGraph => GetGraphBehaviour()?.Graph;

        public abstract IGraphBehaviour GetGraphBehaviour();

        public abstract Node GetNode();

        public abstract void InitGraphBehaviourAndNode(IGraphBehaviour graphBehaviour, Node node);

        public abstract object GetValue(NodePort nodePort);

        /// <summary>
        /// 读取连接端口的值：优先问对方节点的行为器，没有时问节点本身
        /// </summary>
        protected object GetConnectedValue(NodePort connection)
        {
            // Falls back to the node's own GetValue when there is no graph behaviour or it holds
            // no behaviour for that node.
            var behaviour = GetGraphBehaviour()?.GetNodeBehaviour(connection.node);
            return behaviour != null ? behaviour.GetValue(connection) : connection.node.GetValue(connection);
        }

        /// <summary>
        /// Reads only the port's first connection; a missing, unconnected or mismatched input
        /// returns defaultValue, and so does a null value.
        /// </summary>
        public T GetInputValue<T>(string portName, T defaultValue = default)
        {
            var port = GetNode()?.GetInputPort(portName);
            if (port == null || !port.IsConnected)
            {
                return defaultValue;
            }

            var value = GetConnectedValue(port.Connection);
            // 整数输出（枚举序号、数量）接到浮点输入时按数值读取
            if (typeof(T) == typeof(float) && value is int or long)
            {
                return (T)(object)System.Convert.ToSingle(value);
            }

            return value is T t ? t : defaultValue;
        }

        /// <summary>
        /// 同 GetInputValue，但端口未连接或值类型不符时返回 false
        /// </summary>
        protected bool TryGetInputValue<T>(string portName, out T value)
        {
            var port = GetNode()?.GetInputPort(portName);
            // Unlike GetInputValue there is no int-to-float widening, and a null value also counts
            // as failure.
            if (port != null && port.IsConnected && GetConnectedValue(port.Connection) is T t)
            {
                value = t;
                return true;
            }

            value = default;
            return false;
        }

        public T[] GetInputValues<T>(string portName, params T[] fallback)
        {
            var port = GetNode()?.GetInputPort(portName);
            if (port == null || !port.IsConnected)
            {
                return fallback;
            }

            var values = new List<T>();
            foreach (var connection in port.GetConnections())
            {
                if (GetConnectedValue(connection) is T t)
                {
                    values.Add(t);
                }
            }

            // Mismatched connections are skipped; fallback is returned only when none matched, and
            // when the caller passes no fallback arguments that is an empty array.
            return values.Count > 0 ? values.ToArray() : fallback;
        }
    }
}
