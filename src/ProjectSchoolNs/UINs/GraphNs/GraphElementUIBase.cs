/*
 * Base for graph node widgets: exposes the bound data as the graph element, plus the two dock
 * transforms where GraphLineDrawer attaches incoming and outgoing lines.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs.GraphNs
{
    public abstract class GraphElementUIBase<TNode> : DataUIWidgetBase<TNode>, IGraphElementUI<TNode>
        where TNode : class, IGraphElement
    {
        public IGraphElement GraphElement => GenericData;
        [SerializeField]
        protected Transform inDock;
        [SerializeField]
        protected Transform outDock;

        public Transform InDock => inDock;

        public Transform OutDock => outDock;
    }
}
