/*
 * Focus element container for the organization graph. It takes only OrganizationNodeFE elements
 * and remembers the one flagged as root, so FocusFirst can go to it. Loop selection, cross-level
 * navigation and nav mode are all off, and FocusLast, SelectNext and SelectPrevious all return
 * false.
 */
using Zennerix.OrganizationSystem;

namespace ProjectSchoolNs.FocusNs
{
    [FocusProxyTarget(typeof(UI_OrganizationGraph))]
    public sealed class OrganizationGraphFEC : CommonFEC
    {
        /// <summary>
        /// Set by AddElement to the most recently added root-flagged node; it stays null until one
        /// is added.
        /// </summary>
        private OrganizationNodeFE root;
        
        protected override bool SupportLoopSelection => false;
        protected override bool SupportCrossLevelNavMode => false;
        protected override bool SupportNavMode => false;

        protected override void AddElement(FocusElement focusElement)
        {
            // Other element types are dropped without calling base, so they never join the
            // container.
            if (focusElement is not OrganizationNodeFE organizationNodeFE)
            {
                return;
            }
            
            base.AddElement(focusElement);

            if (organizationNodeFE.IsRoot)
            {
                root = organizationNodeFE;
            }
        }
        
        /// <summary>
        /// Left empty, so the base sort never runs.
        /// </summary>
        protected override void SortChilds()
        {
        }
        
        protected override bool FocusFirst()
        {
            return NavigationTo(root);
        }

        protected override bool FocusLast()
        {
            return false;
        }


        public override bool SelectNext()
        {
            return false;
        }

        public override bool SelectPrevious()
        {
            return false;
        }
    }
}
