/*
 * Holds organization nodes as an xNode graph and records which node is the root. The root is
 * stored as a position in the node list, so GetRoot checks the range and returns null when the
 * index is out of bounds.
 */
using XNode;
using UnityEngine;
using System;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 组织节点图
    /// </summary>
    [CreateAssetMenu(fileName = "New OrganizationGraph", menuName = "DataTable/Organization/OrganizationGraph")]
    [Serializable]
    public class OrganizationGraph : NodeGraph
    {
        /// <summary>
        /// 根节点ID
        /// </summary>
        [SerializeField] private int rootNodeID;
        
        private void SetName()
        {
            foreach (var node in nodes)
            {
                var org = (Organization)node;
                node.name = org.GetName();
            }
        }

        /// <summary>
        /// 设置根节点
        /// </summary>
        /// <param name="organization">组织</param>
        public void SetRootNode(Organization organization)
        {
            // If the organization is not in nodes, IndexOf yields -1 and GetRoot will return null.
            // Moving nodes in the list later makes the stored index point elsewhere.
            rootNodeID = nodes.IndexOf(organization);
        }
        
        /// <summary>
        /// 获取根节点
        /// </summary>
        /// <returns>根节点</returns>
        public Organization GetRoot()
        {
            // Guards against both -1 and a list that has shrunk since the root was set.
            if (rootNodeID >= 0 && rootNodeID < nodes.Count)
            {
                return (Organization)nodes[rootNodeID];
            }

            return null;
        }
    }
}
