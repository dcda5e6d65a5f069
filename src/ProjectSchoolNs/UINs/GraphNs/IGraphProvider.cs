/*
 * Supplies the node graph, and the UI prefab for each of its elements.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.UINs.GraphNs
{
    /// <summary>
    /// 元素提供
    /// </summary>
    public interface IGraphProvider
    {
        /// <summary>
        /// 元素包含图
        /// </summary>
        public NodeGraph Graph { get; }

        /// <summary>
        /// Appends to the list without clearing it, adding every graph node that implements
        /// IGraphElement; other nodes are skipped, and a null graph adds nothing.
        /// </summary>
        public void GetAllElement(List<IGraphElement> elements)
        {
            if (this.Graph == null)
            {
                return;
            }
            var nodeList = this.Graph.nodes;
            foreach (var node in nodeList)
            {
                if (node is IGraphElement e)
                {
                    elements.Add(e);
                }
            }
        }

        public GameObject GetElementUITemplate(IGraphElement graphElement);
    }
}
