// Stand-in for the xNode add-on: XNode.NodeGraph (a ScriptableObject holding nodes; add, copy, remove, copy the whole graph).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public abstract class NodeGraph : ScriptableObject
    {
        [SerializeField] public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node => AddNode(typeof(T)) as T;

        public virtual Node AddNode(Type type)
        {
            Node.graphHotfix = this;
            var node = (Node)CreateInstance(type);
            node.graph = this;
            nodes.Add(node);
            return node;
        }

        /// <summary>A copy of original in this graph, without connections.</summary>
        public virtual Node CopyNode(Node original)
        {
            Node.graphHotfix = this;
            var node = Instantiate(original);
            node.graph = this;
            node.ClearConnections();
            nodes.Add(node);
            return node;
        }

        public virtual void RemoveNode(Node node)
        {
            node.ClearConnections();
            nodes.Remove(node);
            if (Application.isPlaying) Destroy(node);
        }

        public virtual void Clear()
        {
            if (Application.isPlaying)
                foreach (var node in nodes) if (node != null) Destroy(node);
            nodes.Clear();
        }

        /// <summary>A copy of the graph and its nodes, connected among themselves as the originals are.</summary>
        public virtual NodeGraph Copy()
        {
            var copy = Instantiate(this);
            copy.nodes = new List<Node>(nodes);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] == null) continue;
                Node.graphHotfix = copy;
                var node = Instantiate(nodes[i]);
                node.graph = copy;
                copy.nodes[i] = node;
            }
            foreach (var node in copy.nodes)
            {
                if (node == null) continue;
                foreach (var port in node.Ports) port.Redirect(nodes, copy.nodes);
            }
            return copy;
        }

        protected virtual void OnDestroy() => Clear();
    }
}
