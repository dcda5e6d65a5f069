/*
 * TechnologyGraphProvider gives the graph base class an xNode graph plus a single element prefab.
 * The prefab is either the stage block or the regular technology block, picked once by the stage
 * flag. TechnologyGraphUI lays elements out by passing node positions through a configurable
 * matrix. It tells each TechnologyElementUI whether the graph is a stage graph before the base
 * refresh, and draws every link as three stroke segments whose style follows the target node's
 * unlock and research state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using XUGL;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.TechnologyNs;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.UINs
{
    [Serializable]
    public class TechnologyGraphProvider : GraphNs.IGraphProvider
    {
        public NodeGraph NodeGraph;
        private GameObject prefab;
        private bool isStage;
        public NodeGraph Graph => NodeGraph;

        public bool IsStage => isStage;

        public TechnologyGraphProvider(NodeGraph nodeGraph, bool isStage)
        {
            NodeGraph = nodeGraph;
            this.isStage = isStage;
            // The prefab is resolved once here, and GetElementUITemplate returns it for every
            // element regardless of type.
            prefab = ObjectTable.GetUIData(isStage ? "TechnologyStageElementUI" : "TechnologyBlockV2");
        }

        public GameObject GetElementUITemplate(GraphNs.IGraphElement graphElement)
        {
            return prefab;
        }
    }

    public class TechnologyGraphUI :
        GraphNs.GraphUIBase<TechnologyGraphProvider, GraphNs.GraphElementUIBase<Zennerix.School.Subject.TechnologyNode>>
    {
        /// <summary>
        /// Defaults to identity, so node positions are used unchanged until the inspector sets a
        /// scale, rotation or offset.
        /// </summary>
        [SerializeField] private Matrix4x4 transposGraph = Matrix4x4.TRS(
            Vector3.zero, 
            Quaternion.identity, 
            Vector3.one
        );
        [SerializeField] private Color crLineColor;
        [SerializeField] private Color nrLineColor;

        protected override bool DisableRefreshWhenNotActivated => true;

        protected override void Awake()
        {
            base.Awake();
            // The custom drawing replaces the drawer's line callback only when a line drawer is
            // present.
            if (GraphLineDrawer)
            {
                GraphLineDrawer.OnDrawLine = DrawLine;
            }
        }

        protected override void RefreshElement(GraphNs.GraphElementUIBase<Zennerix.School.Subject.TechnologyNode> graphElementUI,
                                               GraphNs.IGraphElement graphElement)
        {
            if (graphElementUI is TechnologyElementUI technologyElementUI)
            {
                // The stage flag is set before base.RefreshElement runs for this element.
                technologyElementUI.UseDefaultIcon = GenericData.IsStage;
            }
            base.RefreshElement(graphElementUI, graphElement);
        }

        protected override Vector2 NormalizeElementPos(Vector2 pos)
        {
            return transposGraph.MultiplyPoint(pos);
        }

        private void DrawLine(VertexHelper vh, GraphNs.GraphLineDrawer.Link link)
        {
            var fromElement = link.FromElement;
            var toElement = link.ToElement;
            if (fromElement == null || toElement == null)
            {
                return;
            }

            var outDockPos = fromElement.OutDock.position;
            var inDockPos = toElement.InDock.position;
            // Links are routed as a step: from the out dock across to the horizontal midpoint,
            // then vertically to the in dock's height, then into the dock. For example, out (0,0)
            // and in (100,50) give segments through (50,0) and (50,50).
            var midX = Mathf.Lerp(outDockPos.x, inDockPos.x, .5f);
            var lineF = new Vector3(midX, outDockPos.y);
            var lineT = new Vector3(midX, inDockPos.y);
            var outed = false;
            var is_finish = false;
            if (toElement.GraphElement is Zennerix.School.Subject.TechnologyNode node)
            {
                outed = TechnologyModule.Instance.IsUnlocked(node);
                is_finish = TechnologyModule.Instance.CheckIsResearched(node);
            }

            // Dock positions are in world space, so each point is converted into this graph's
            // local space before drawing into the vertex helper.
            var m = transform.worldToLocalMatrix;
            // An unlocked target gets a solid line, in nrLineColor once researched and crLineColor
            // otherwise; a locked target, or one that is not a technology node, gets a dotted line
            // in nrLineColor.
            if (outed)
            {
                var color = (Color32)(is_finish ? nrLineColor : crLineColor);
                UGL.DrawLine(vh, m.MultiplyPoint(outDockPos), m.MultiplyPoint(lineF), GraphLineDrawer.LineWidth, color);
                UGL.DrawLine(vh, m.MultiplyPoint(lineF), m.MultiplyPoint(lineT), GraphLineDrawer.LineWidth, color);
                UGL.DrawLine(vh, m.MultiplyPoint(lineT), m.MultiplyPoint(inDockPos), GraphLineDrawer.LineWidth, color);
            }
            else
            {
                var color = (Color32)nrLineColor;
                UGL.DrawDotLine(vh, m.MultiplyPoint(outDockPos), m.MultiplyPoint(lineF), GraphLineDrawer.LineWidth,
                    color);
                UGL.DrawDotLine(vh, m.MultiplyPoint(lineF), m.MultiplyPoint(lineT), GraphLineDrawer.LineWidth, color);
                UGL.DrawDotLine(vh, m.MultiplyPoint(lineT), m.MultiplyPoint(inDockPos), GraphLineDrawer.LineWidth,
                    color);
            }
        }
    }
}
