using FrameworkNs;
using FrameworkNs.PoolNs;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;

namespace ProjectSchoolNs.UINs.GraphNs
{
    /// <summary>
    /// 表示一个节点元素
    /// </summary>
    public interface IGraphElement
    {
        public Node Node { get; }

        /// <summary>
        /// Position in graph space, taken from the xNode node.
        /// </summary>
        Vector2 Pos => Node.position;

        /// <summary>
        /// 父级节点
        /// </summary>
        /// <param name="collection"></param>
        public void GetParentElements(ICollection<IGraphElement> collection)
        {
            // Requires an input port named "parent" and an output port named "child" on the node; a missing port gives
            // null and a NullReferenceException here.
            var port = this.Node.GetInputPort("parent");
            if (!port.IsConnected)
            {
                return;
            }
            // The pooled list goes back to the pool when the scope ends, so it must not be kept
            // past this method.
            using var s = CollectionPool.GetCollectionScope<List<NodePort>>();
            port.GetConnections(s.Collection);
            foreach (var p in s.Collection)
            {
                // Nodes that do not implement IGraphElement are skipped.
                if (p.node is IGraphElement e)
                {
                    collection.Add(e);
                }
            }
        }

        /// <summary>
        /// 子级节点
        /// </summary>
        /// <param name="collection"></param>
        public void GetChildElements(ICollection<IGraphElement> collection)
        {
            // Reads an output port, the opposite direction to parents, so the node must declare "child"
            // as an output.
            var port = this.Node.GetOutputPort("child");
            if (!port.IsConnected)
            {
                return;
            }
            using var s = CollectionPool.GetCollectionScope<List<NodePort>>();
            port.GetConnections(s.Collection);
            foreach (var p in s.Collection)
            {
                if (p.node is IGraphElement e)
                {
                    collection.Add(e);
                }
            }
        }
    }
}
