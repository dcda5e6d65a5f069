/*
 * Ties a focusable element to an organization node UI and limits directional navigation to moves
 * along the organization tree: up to the parent, down to a child and sideways to a sibling. Parent
 * comes from a stored value for drag-mode elements, and from the node's organization otherwise.
 */
using UnityEngine;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.OrganizationalNs;
using Zennerix.OrganizationSystem;

namespace ProjectSchoolNs.FocusNs
{
    // FE只是FC和UI元素之间的桥梁，不适用于跨IOrganizationNodeUI.cs去获取信息
    public class OrganizationNodeFE : FocusElement
    {
        [System.NonSerialized]
        public OrganizationNodeUIBase OrganizationNodeUI;

        [System.NonSerialized]
        private Organization parent;
        /// <summary>
        /// In drag mode the getter returns whatever the setter stored. Otherwise the stored value
        /// is ignored and the parent is read live from the node UI, giving null when the UI or its
        /// organization is missing.
        /// </summary>
        public Organization Parent
        {
            get
            {
                if (IsDragModeElement)
                {
                    return parent;
                }
                else
                {
                    if (!OrganizationNodeUI) return null;
                    if (!OrganizationNodeUI.organization) return null;
                    return OrganizationNodeUI.organization.Parent;
                }
            }
            set
            {
                parent = value;
            }
        }

        [System.NonSerialized]
        public OrganizationGraphFC FC;

        [System.NonSerialized]
        public bool IsDragModeElement;

        [System.NonSerialized]
        public bool IsClone;

        [System.NonSerialized]
        public bool IsRoot;

        private RectTransform rectTransform;
        public Vector3 DragPos
        {
            get
            {
                if (!rectTransform)
                    rectTransform = transform as RectTransform;
                // The cast RectTransform is cached on first use. The result is the rect's world
                // centre moved one unit along +x, and the Vector2-to-Vector3 conversion sets z to
                // 0.
                return rectTransform.GetWorldRect().center + Vector2.right;
            }
        }

        public override bool IsInteractable()
        {
            if (IsClone) return true;
            return base.IsInteractable();
        }

        /// <summary>
        /// The target must be another OrganizationNodeFE and must pass the base check, and then the
        /// direction chooses the tree relation. For example, pressing Up succeeds only if the
        /// target's organization equals this node's Parent. Any other direction returns false.
        /// </summary>
        protected override bool CanNavTo(Vector3 dir, FocusElement selectable)
        {
            if (selectable is not OrganizationNodeFE other)
                return false;

            if (base.CanNavTo(dir, selectable))
            {
                switch (FocusNs.FocusElementContainer.GetDirection(dir))
                {
                    case DirectionType.Up:
                        return other.OrganizationNodeUI.organization == this.Parent;
                    case DirectionType.Down:
                        return other.OrganizationNodeUI.organization.parent == this.OrganizationNodeUI.organization;
                    case DirectionType.Left:
                    case DirectionType.Right:
                        return other.OrganizationNodeUI.organization.parent == this.Parent;
                    default:
                        break;
                }
            }
            return false;
        }
    }
}
