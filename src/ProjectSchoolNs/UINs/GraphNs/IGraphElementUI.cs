/*
 * The contract GraphLineDrawer relies on: a widget's element and its incoming and outgoing dock
 * transforms.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs.GraphNs
{
    public interface IGraphElementUI
    {
        IGraphElement GraphElement { get; }
        Transform InDock { get; }
        Transform OutDock { get; }
        void SetData(IGraphElement graphElement);
    }
}
