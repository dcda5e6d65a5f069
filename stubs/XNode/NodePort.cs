// Stand-in for the xNode add-on: XNode.NodePort (a node's input or output, with its connections to other nodes' ports).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XNode
{
    [Serializable]
    public class NodePort
    {
        public enum IO { Input, Output }

        [Serializable]
        private class PortConnection
        {
            [SerializeField] public string fieldName;
            [SerializeField] public Node node;
            public PortConnection() { }
            public PortConnection(NodePort port) { node = port.node; fieldName = port.fieldName; }
            public NodePort Port => node != null ? node.GetPort(fieldName) : null;
        }

        [SerializeField] private string _fieldName;
        [SerializeField] private Node _node;
        [SerializeField] private string _typeQualifiedName;
        [SerializeField] private List<PortConnection> connections = new List<PortConnection>();
        [SerializeField] private IO _direction;
        [SerializeField] private Node.ConnectionType _connectionType;
        [SerializeField] private Node.TypeConstraint _typeConstraint;
        [SerializeField] private bool _dynamic;
        [NonSerialized] private Type valueType;

        public NodePort() { }

        public NodePort(string fieldName, Type type, IO direction, Node.ConnectionType connectionType, Node.TypeConstraint typeConstraint, Node node, bool dynamic)
        {
            _fieldName = fieldName; ValueType = type; _direction = direction; _connectionType = connectionType; _typeConstraint = typeConstraint; _node = node; _dynamic = dynamic;
        }

        /// <summary>A copy of source owned by node, with the same connections.</summary>
        public NodePort(NodePort source, Node node)
        {
            // xNode's copy constructor starts the new port with no connections; this one copies
            // each connection, so links survive when a node takes over a copied port.
            _fieldName = source._fieldName; _typeQualifiedName = source._typeQualifiedName; valueType = source.valueType;
            _direction = source._direction; _connectionType = source._connectionType; _typeConstraint = source._typeConstraint; _dynamic = source._dynamic; _node = node;
            if (source.connections != null)
                foreach (var c in source.connections) connections.Add(new PortConnection { node = c.node, fieldName = c.fieldName });
        }

        public string fieldName => _fieldName;
        public Node node => _node;
        public IO direction => _direction;
        public Node.ConnectionType connectionType { get => _connectionType; set => _connectionType = value; }
        public Node.TypeConstraint typeConstraint { get => _typeConstraint; set => _typeConstraint = value; }
        public bool IsInput => _direction == IO.Input;
        public bool IsOutput => _direction == IO.Output;
        public bool IsDynamic => _dynamic;
        public bool IsStatic => !_dynamic;

        public Type ValueType
        {
            get
            {
                if (valueType == null && !string.IsNullOrEmpty(_typeQualifiedName)) valueType = Type.GetType(_typeQualifiedName, false);
                return valueType;
            }
            set
            {
                valueType = value;
                _typeQualifiedName = value?.AssemblyQualifiedName;
            }
        }

        private IEnumerable<NodePort> Live => connections.Select(c => c.Port).Where(p => p != null);

        /// <summary>
        /// These three count only connections whose port still resolves; xNode's ConnectionCount
        /// and IsConnected count every stored connection, stale ones included.
        /// </summary>
        public int ConnectionCount => Live.Count();
        public bool IsConnected => Live.Any();
        public NodePort Connection => Live.FirstOrDefault();

        public NodePort GetConnection(int i)
        {
            var list = GetConnections();
            return i >= 0 && i < list.Count ? list[i] : null;
        }

        public List<NodePort> GetConnections() => Live.ToList();

        /// <summary>Adds the connected ports to result.</summary>
        public void GetConnections(List<NodePort> result) => result.AddRange(Live);

        public bool IsConnectedTo(NodePort port) => port != null && connections.Any(c => c.node == port.node && c.fieldName == port.fieldName);

        /// <summary>The value the owning node's GetValue gives for this output.</summary>
        public object GetOutputValue() => IsOutput && node != null ? node.GetValue(this) : null;

        /// <summary>The value of the first connected output.</summary>
        public object GetInputValue() => Connection?.GetOutputValue();

        public object[] GetInputValues() => Live.Select(p => p.GetOutputValue()).ToArray();

        public T GetInputValue<T>() => GetInputValue() is T t ? t : default;

        public T[] GetInputValues<T>() => GetInputValues().Select(o => o is T t ? t : default).ToArray();

        public bool TryGetInputValue<T>(out T value)
        {
            if (GetInputValue() is T t) { value = t; return true; }
            value = default;
            return false;
        }

        /// <summary>Connects an input to an output; an Override port drops its earlier connections first.</summary>
        public void Connect(NodePort port)
        {
            // A null port, the port itself, a port of the same direction or one already connected
            // returns silently here; xNode logs a warning for each.
            if (port == null || port == this || port.direction == direction || IsConnectedTo(port)) return;
            if (connectionType == Node.ConnectionType.Override && connections.Count != 0) ClearConnections();
            if (port.connectionType == Node.ConnectionType.Override && port.connections.Count != 0) port.ClearConnections();
            connections.Add(new PortConnection(port));
            port.connections.Add(new PortConnection(this));
            NodePort from = IsOutput ? this : port, to = IsOutput ? port : this;
            node?.OnCreateConnection(from, to);
            port.node?.OnCreateConnection(from, to);
        }

        public void Disconnect(NodePort port)
        {
            if (port == null) return;
            connections.RemoveAll(c => c.node == port.node && c.fieldName == port.fieldName);
            port.connections.RemoveAll(c => c.node == node && c.fieldName == fieldName);
            node?.OnRemoveConnection(this);
            port.node?.OnRemoveConnection(port);
        }

        public void Disconnect(int i) => Disconnect(GetConnection(i));

        public void ClearConnections()
        {
            foreach (var c in connections.ToList())
            {
                var other = c.Port;
                if (other != null) Disconnect(other);
                else connections.Remove(c);
            }
        }

        /// <summary>Points the connections to nodes of oldNodes at the node of the same index in newNodes (after copying nodes).</summary>
        public void Redirect(List<Node> oldNodes, List<Node> newNodes)
        {
            foreach (var c in connections)
            {
                int index = oldNodes.IndexOf(c.node);
                if (index >= 0 && index < newNodes.Count) c.node = newNodes[index];
            }
        }
    }
}
