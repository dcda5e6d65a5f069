// Stand-in for the xNode add-on: XNode.Node (a ScriptableObject whose [Input]/[Output] fields and dynamic ports are NodePorts).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    /// <summary>A node's ports by name; a name without a port gives null.</summary>
    public class NodePortDictionary : Dictionary<string, NodePort>
    {
        /// <summary>
        /// A name without a port gives null here, unlike xNode's port dictionary, whose inherited
        /// Dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public new NodePort this[string key]
        {
            get => key != null && TryGetValue(key, out var port) ? port : null;
            set => base[key] = value;
        }
    }

    public abstract class Node : Sirenix.OdinInspector.SerializedScriptableObject
    {
        public enum ShowBackingValue { Never, Unconnected, Always }
        public enum ConnectionType { Multiple, Override }
        public enum TypeConstraint { None, Inherited, Strict, InheritedInverse, InheritedAny }

        /// <summary>Set before instantiating a node so that its OnEnable knows its graph.</summary>
        public static NodeGraph graphHotfix;

        [SerializeField] public NodeGraph graph;
        [SerializeField] public Vector2 position;
        [SerializeField] private List<NodePort> portList = new List<NodePort>();
        [NonSerialized] private NodePortDictionary table;
        [NonSerialized] private Node portsOwner;

        static readonly Dictionary<Type, List<(FieldInfo field, bool input, ConnectionType connection, TypeConstraint constraint, bool dynamicList)>> portFields = new Dictionary<Type, List<(FieldInfo, bool, ConnectionType, TypeConstraint, bool)>>();

        // Ports belong to this node: after a copy (Instantiate or a loaded asset) they are taken as its own, keeping their connections.
        private NodePortDictionary Table
        {
            get
            {
                if (table == null || !ReferenceEquals(portsOwner, this)) UpdatePorts();
                return table;
            }
        }

        /// <summary>The table, rebuilt from portList when stale, without updating the ports.</summary>
        private NodePortDictionary OwnTable()
        {
            if (table == null || !ReferenceEquals(portsOwner, this))
            {
                table = new NodePortDictionary();
                portsOwner = this;
                foreach (var p in portList ?? new List<NodePort>())
                    if (p != null && p.fieldName != null) table[p.fieldName] = ReferenceEquals(p.node, this) ? p : new NodePort(p, this);
                portList = table.Values.ToList();
            }
            return table;
        }

        /// <summary>The node's ports by field name.</summary>
        public NodePortDictionary ports => Table;

        private void SetPort(NodePort port)
        {
            if (Table.TryGetValue(port.fieldName, out var old)) portList.Remove(old);
            table[port.fieldName] = port;
            portList.Add(port);
        }

        private void DropPort(NodePort port)
        {
            Table.Remove(port.fieldName);
            portList.Remove(port);
        }

        public IEnumerable<NodePort> Ports => Table.Values.ToList();
        public IEnumerable<NodePort> Outputs => Table.Values.Where(p => p.IsOutput).ToList();
        public IEnumerable<NodePort> Inputs => Table.Values.Where(p => p.IsInput).ToList();
        public IEnumerable<NodePort> DynamicPorts => Table.Values.Where(p => p.IsDynamic).ToList();
        public IEnumerable<NodePort> DynamicOutputs => Table.Values.Where(p => p.IsDynamic && p.IsOutput).ToList();
        public IEnumerable<NodePort> DynamicInputs => Table.Values.Where(p => p.IsDynamic && p.IsInput).ToList();

        protected virtual void OnEnable()
        {
            if (graphHotfix != null) graph = graphHotfix;
            graphHotfix = null;
            UpdatePorts();
            Init();
        }

        protected virtual void Init() { }

        /// <summary>Makes the static ports match the [Input]/[Output] fields, and a dynamic port for each element of a dynamicPortList field.</summary>
        public void UpdatePorts()
        {
            var table = OwnTable();
            var fields = FieldsOf(GetType());
            // Unlike xNode, which drops every static port that has no [Input] or [Output] field,
            // this keeps a static port whenever the node's type declares any instance field of
            // that name. A port with a new direction is rebuilt here with its connections cleared,
            // not reconnected.
            foreach (var key in table.Keys.ToList())
            {
                var p = table[key];
                // a port that the graph's asset gives for a field of the node (a flow link, a value) is kept as the asset wrote it
                if (!p.IsDynamic && !fields.Any(f => !f.dynamicList && f.field.Name == key) && GetType().GetField(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null) { p.ClearConnections(); DropPort(p); }
            }
            foreach (var f in fields)
            {
                var dir = f.input ? NodePort.IO.Input : NodePort.IO.Output;
                if (!f.dynamicList)
                {
                    if (table.TryGetValue(f.field.Name, out var p) && p.direction == dir && !p.IsDynamic)
                    {
                        p.connectionType = f.connection; p.typeConstraint = f.constraint; p.ValueType = f.field.FieldType;
                    }
                    else
                    {
                        p?.ClearConnections();
                        SetPort(new NodePort(f.field.Name, f.field.FieldType, dir, f.connection, f.constraint, this, false));
                    }
                    continue;
                }
                if (!(f.field.GetValue(this) is System.Collections.IList list)) continue;
                Type element = f.field.FieldType.IsArray ? f.field.FieldType.GetElementType()
                    : f.field.FieldType.IsGenericType ? f.field.FieldType.GetGenericArguments()[0] : typeof(object);
                for (int i = 0; i < list.Count; i++)
                {
                    string name = f.field.Name + " " + i;
                    if (!table.ContainsKey(name)) SetPort(new NodePort(name, element, dir, f.connection, f.constraint, this, true));
                }
            }
        }

        static List<(FieldInfo field, bool input, ConnectionType connection, TypeConstraint constraint, bool dynamicList)> FieldsOf(Type type)
        {
            lock (portFields)
            {
                if (portFields.TryGetValue(type, out var list)) return list;
                list = new List<(FieldInfo, bool, ConnectionType, TypeConstraint, bool)>();
                var seen = new HashSet<string>();
                for (Type t = type; t != null && t != typeof(Node); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!seen.Add(f.Name)) continue;
                        if (f.GetCustomAttribute<InputAttribute>(true) is InputAttribute ia) list.Add((f, true, ia.connectionType, ia.typeConstraint, ia.dynamicPortList));
                        else if (f.GetCustomAttribute<OutputAttribute>(true) is OutputAttribute oa) list.Add((f, false, oa.connectionType, oa.typeConstraint, oa.dynamicPortList));
                        else if (f.IsDefined(typeof(OnlyLableAttribute), true) || f.FieldType.FullName == "CharacterBehaviour.Empty" || f.FieldType.FullName == "Zennerix.MissionSystem.MissionActionLink") list.Add((f, OnlyLableAttribute.IsInput(f.Name), ConnectionType.Multiple, TypeConstraint.None, false));
                    }
                }
                portFields[type] = list;
                return list;
            }
        }

        public NodePort AddDynamicInput(Type type, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
            => AddDynamicPort(type, NodePort.IO.Input, connectionType, typeConstraint, fieldName);

        public NodePort AddDynamicOutput(Type type, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, string fieldName = null)
            => AddDynamicPort(type, NodePort.IO.Output, connectionType, typeConstraint, fieldName);

        private NodePort AddDynamicPort(Type type, NodePort.IO direction, ConnectionType connectionType, TypeConstraint typeConstraint, string fieldName)
        {
            var table = Table;
            if (fieldName == null)
            {
                int i = 0;
                do fieldName = (direction == NodePort.IO.Input ? "dynamicInput_" : "dynamicOutput_") + i++; while (table.ContainsKey(fieldName));
            }
            else if (table.TryGetValue(fieldName, out var existing)) return existing;
            var port = new NodePort(fieldName, type, direction, connectionType, typeConstraint, this, true);
            SetPort(port);
            return port;
        }

        public void RemoveDynamicPort(string fieldName) => RemoveDynamicPort(GetPort(fieldName));

        /// <summary>
        /// A null or static port is ignored silently here, and so is an unknown name passed to the
        /// string overload; xNode throws ArgumentNullException or ArgumentException in these cases.
        /// </summary>
        public void RemoveDynamicPort(NodePort port)
        {
            if (port == null || !port.IsDynamic) return;
            port.ClearConnections();
            DropPort(port);
        }

        public void ClearDynamicPorts()
        {
            foreach (var port in DynamicPorts) RemoveDynamicPort(port);
        }

        public NodePort GetOutputPort(string fieldName)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsOutput ? port : null;
        }

        public NodePort GetInputPort(string fieldName)
        {
            var port = GetPort(fieldName);
            return port != null && port.IsInput ? port : null;
        }

        public NodePort GetPort(string fieldName) => Table[fieldName];

        public bool HasPort(string fieldName) => fieldName != null && Table.ContainsKey(fieldName);

        /// <summary>The value of the output connected to the named input, or fallback when it is not connected.</summary>
        public T GetInputValue<T>(string fieldName, T fallback = default)
        {
            var port = GetPort(fieldName);
            if (port != null && port.IsConnected) return port.GetInputValue<T>();
            return fallback;
        }

        public T[] GetInputValues<T>(string fieldName, params T[] fallback)
        {
            var port = GetPort(fieldName);
            if (port != null && port.IsConnected) return port.GetInputValues<T>();
            return fallback;
        }

        /// <summary>When set, GetValue asks it instead of the node (a runtime behaviour standing for the node).</summary>
        [NonSerialized] public Func<NodePort, object> GetValueProxy;

        /// <summary>The value an output port hands to the inputs connected to it.</summary>
        public virtual object GetValue(NodePort port) => GetValueProxy != null ? GetValueProxy(port) : OnGetValue(port);

        /// <summary>The node's own value for port, past any proxy.</summary>
        public object GetValueIgnoreProxy(NodePort port) => OnGetValue(port);

        protected virtual object OnGetValue(NodePort port) => null;

        public virtual void OnCreateConnection(NodePort from, NodePort to) { }

        public virtual void OnRemoveConnection(NodePort port) { }

        public void ClearConnections()
        {
            foreach (var port in Ports) port.ClearConnections();
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;
            public bool dynamicPortList;

            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue; this.connectionType = connectionType; this.typeConstraint = typeConstraint; this.dynamicPortList = dynamicPortList;
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;
            public bool dynamicPortList;

            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            {
                this.backingValue = backingValue; this.connectionType = connectionType; this.typeConstraint = typeConstraint; this.dynamicPortList = dynamicPortList;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            public string menuName;
            public int order;
            public CreateNodeMenuAttribute(string menuName, int order = 0) { this.menuName = menuName; this.order = order; }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class DisallowMultipleNodesAttribute : Attribute
        {
            public int max;
            public DisallowMultipleNodesAttribute(int max = 1) { this.max = max; }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public float r, g, b;
            public NodeTintAttribute(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;
            public NodeWidthAttribute(int width) { this.width = width; }
        }

        /// <summary>Marks a member the node view does not draw.</summary>
        [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
        public class HideInNodeUI : Attribute { }

        /// <summary>
        /// A port drawn as its label alone (a flow link without a value; a behaviour node's CharacterBehaviour.Empty field and a
        /// mission node's MissionActionLink field are ones too, marked or not). Its direction follows the
        /// names the game's nodes give these links: the entry links ("trigger", "ActionTrigger",
        /// "inNode", "parent") are inputs, the exits ("onTrigger", "True", "outNode", "child"...) outputs.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class OnlyLableAttribute : Attribute
        {
            internal static bool IsInput(string name)
            {
                string n = name.ToLowerInvariant();
                return n == "parent" || n.StartsWith("in") && (n.Length == 2 || char.IsUpper(name[2])) || n.EndsWith("trigger") && !n.StartsWith("on");
            }
        }

        /// <summary>The label of a node's field (name: the label of its port).</summary>
        [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
        public class LabelTextAttribute : Sirenix.OdinInspector.LabelTextAttribute
        {
            public string name;
            public LabelTextAttribute(string text = null) : base(text) { }
        }

        [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
        public class ShowIfAttribute : Sirenix.OdinInspector.ShowIfAttribute
        {
            public ShowIfAttribute(string condition) : base(condition) { }
            public ShowIfAttribute(string condition, object optionalValue) : base(condition, optionalValue) { }
        }

        /// <summary>Data a node keeps beside its fields.</summary>
        [Serializable]
        public class NodeData { }
    }
}
