/*
 * Serves as the drop target for a node's child area in the organization graph. GetPutable accepts
 * only components whose data object is an OrganizationNodeUIBase and leaves the decision to
 * CheckCanPutChildOrganization. AddElements reparents each dropped organization under this one and
 * moves its NodeContainer under this node's ChildRoot. RemoveElements sends every non-root
 * organization back to the root organization.
 */
using Zennerix.CommonUI;
using ProjectSchoolNs.OrganizationalNs;
using FrameworkNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    public class UI_SubNodeContainer : CommonUIElement, ICommonUIElementContainer, ISerializationCallbackReceiver
    {
        [NonSerialized]
        public Organization organization;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }

        /// <summary>
        /// The cast throws if node is not an OrganizationNodeUIBase.
        /// </summary>
        public void SetData(NodeUIBase node)
        {
            OrganizationNodeUIBase node1 = (OrganizationNodeUIBase)node;
            organization = node1.organization;
        }

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }

        public override object GetDataObject()
        {
            return organization;
        }

        /// <summary>
        /// Has no setter or initializer, so it is always false.
        /// </summary>
        public bool ShowBroadcastWhenCanNotPut { get; }

        public (bool, string) GetPutable(IPutableComponent contents)
        {
            if (contents.GetDataObject() is OrganizationNodeUIBase node)
            {
                var result = organization.CheckCanPutChildOrganization(node.organization);
                return (result.Item1, result.Item2);
            }

            // Any other dropped object is refused with a fixed message.
            return (false, "不是组织");
        }

        public void AddElements(IList<IPutableComponent> contents)
        {
            foreach (var component in contents)
            {
                OrganizationNodeUIBase node = (OrganizationNodeUIBase)component.GetDataObject();
                if (UI_OrganizationGraph.instance.TryGetGraphBlock(node.organization, out var block))
                {
                    if(block is NodeContainer container)
                    {
                        // Uses the container's newIndex as the requested position. The returned
                        // index sets the sibling position below.
                        int index = node.organization.SetParent(organization, container.newIndex);
                        Module<OrganizationModule>.Instance.TriggerManageOrganization(organization, node.organization);
                        if (UI_OrganizationGraph.instance.TryGetNodeContainer(node.organization, out var nodeContainer) &&
                            UI_OrganizationGraph.instance.TryGetNodeContainer(organization, out var classContainer))
                        {
                            // Expanding a folded target through its toggle runs
                            // SetFoldState(false, true), so the dropped node lands in a visible
                            // child area.
                            if (organization.Folded && classContainer)
                            {
                                classContainer.currentNode.foldToggle.isOn = true;
                            }
                            // Passes false so the container takes its place in the target layout
                            // instead of keeping its world position.
                            nodeContainer.transform.SetParent(classContainer.ChildRoot, false);
                            nodeContainer.transform.SetSiblingIndex(index + 1);
                        }
                    }
                }
            }
        }

        public void RemoveElements(IList<IPutableComponent> contents)
        {
            foreach (var component in contents)
            {
                OrganizationNodeUIBase node1 = (OrganizationNodeUIBase)component.GetDataObject();
                // A root organization is left where it is, and every other organization returns to
                // RootOrganization.
                if (!Module<OrganizationModule>.Instance.IsRoot(node1.organization))
                {
                    node1.organization.SetParent(Module<OrganizationModule>.Instance.RootOrganization);
                }
            }
        }
    }
}
