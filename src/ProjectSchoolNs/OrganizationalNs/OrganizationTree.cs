/*
 * Builds a parent/child view of organizations and answers leaf and ancestor queries. Gen resets
 * the reused root node to the given root organization and makes a node for each listed
 * organization with a non-zero Id. Each organization with ChildHoldAnyOrganization is placed under
 * the root and takes every other node that still has no parent. Gen then moves children named by
 * id in each remaining organization's ChildHoldOrganizations list. OutputTree prints one line per
 * node with one dash per depth level. GetParentTree collects ancestors from the nearest upward.
 */
using System.Collections.Generic;
using System.Text;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 组织结构图
    /// </summary>
    public class OrganizationTree
    {
        private class OrganizationTreeNode
        {
            /// <summary>
            /// -1 for the root; nodes directly under the root stay at 0, and their children are at
            /// 1.
            /// </summary>
            public int Depth;
            public Organization Organization;
            public OrganizationTreeNode Parent = null;
            public List<OrganizationTreeNode> Childs = new List<OrganizationTreeNode>();
        }

        private Dictionary<Organization,OrganizationTreeNode> dict = new();
        /// <summary>
        /// Reused across Gen calls; its links and organization are reset each time.
        /// </summary>
        private OrganizationTreeNode root = new();

        public void Gen(Organization rootOrg,List<Organization> organizations)
        {
            dict.Clear();
            root.Parent = null;
            root.Childs.Clear();
            root.Organization = rootOrg;
            root.Depth = -1;
            dict[rootOrg] = root;

            // Removes the root from the caller's list itself, not from a copy.
            organizations.Remove(rootOrg);

            Dictionary<long, Organization> internalId2Org = new (); 
            foreach (var org in organizations)
            {
                // Null entries and organizations with Id 0 get no node, so the later passes skip
                // them through the dict lookup.
                if (org == null) continue;
                if (org.Id == 0) continue;
                internalId2Org[org.Id] = org; 
                
                var node = new OrganizationTreeNode();
                node.Organization = org;
                node.Depth = 0;
                dict[org] = node;
            }

            //建立初始树
            foreach (var org in organizations)
            {
                if(org!=null&&org.ChildHoldAnyOrganization&&dict.TryGetValue(org, out var parentNode))
                {
                    parentNode.Parent = root;
                    root.Childs.Add(parentNode);
                    // The first holder claims every unparented non-holder node. With holders A and
                    // B and others x and y, A gets x and y, and B gets none.
                    foreach (var (o,node) in dict)
                    {
                        if (!o.ChildHoldAnyOrganization&&o!=rootOrg && node.Parent==null)
                        {
                            node.Depth = parentNode.Depth + 1;
                            node.Parent = parentNode;
                            parentNode.Childs.Add(node);
                        }
                    }
                }
            }

            //通过ChildHoldOrganizations重建组织树
            foreach (var org in organizations)
            {
                // Only non-holder organizations that list held ids can take over children here.
                if (org != null && !org.ChildHoldAnyOrganization && dict.TryGetValue(org, out var parentNode) && org.ChildHoldOrganizations!=null)
                {
                    foreach (var holdId in org.ChildHoldOrganizations)
                    {
                        if (internalId2Org.TryGetValue(holdId, out var childOrg) && dict.TryGetValue(childOrg, out var childNode))
                        {
                            // A child is moved only if that places it deeper. With the parent at
                            // depth 1, a child at depth 1 moves to depth 2, while a child at depth
                            // 2 stays.
                            if(childNode.Depth>=parentNode.Depth+1) continue;
                            if(childNode.Parent!=null)childNode.Parent.Childs.Remove(childNode);
                            childNode.Parent = parentNode;
                            childNode.Depth = parentNode.Depth + 1;
                            parentNode.Childs.Add(childNode);
                        }
                    }
                }
            }
        }

        public string OutputTree()
        {
            StringBuilder stringBuilder = new StringBuilder();
            OutputTreeHelper(root,stringBuilder);
            return stringBuilder.ToString();
        }

        private void OutputTreeHelper(OrganizationTreeNode node,StringBuilder sb)
        {
            // The root and depth-0 nodes get no dashes; depth 2 prints "--".
            if (node.Depth > 0) sb.Append(new string('-',node.Depth));
            sb.Append(node.Organization.name);
            sb.Append("\n");
            foreach (var childNode in node.Childs)
            {
                OutputTreeHelper(childNode, sb);
            }
        }

        /// <summary>
        /// True for a node with no children; false for an organization that has no node.
        /// </summary>
        public bool IsLeaf(Organization organization)
        {
            if (dict.TryGetValue(organization, out var node))
            {
                return node.Childs.Count <= 0;
            }

            return false;
        }

        public void GetParentTree(List<Organization> organizations, Organization organization)
        {
            if (dict.TryGetValue(organization, out var node))
            {
                GetParentTree(organizations,node);
            }
        }

        private void GetParentTree(List<Organization> organizations, OrganizationTreeNode curNode)
        {
            // Stops above the root, whose Parent is null, or at a parent without an organization.
            // For x under A under root R, the result is [A, R].
            if (curNode.Parent == null) return;
            if (curNode.Parent.Organization == null) return;
            organizations.Add(curNode.Parent.Organization);
            GetParentTree(organizations, curNode.Parent);
        }
    }
}
