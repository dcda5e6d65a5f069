/*
 * Draws connection curves between graph node widgets inside a UI graphic. AddLine and Clear change
 * the link list and mark the vertices dirty, so the mesh is rebuilt in OnPopulateMesh. That method
 * either hands each link to OnDrawLine or draws a curve from the source's OutDock to the target's
 * InDock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XUGL;

namespace ProjectSchoolNs.UINs.GraphNs
{
    [ExecuteInEditMode]
    public class GraphLineDrawer : MaskableGraphicOptimized
    {

        [Serializable]
        public struct Link
        {
            public IGraphElementUI FromElement;
            public IGraphElementUI ToElement;

            public Link(IGraphElementUI fromElement, IGraphElementUI toElement)
            {
                FromElement = fromElement;
                ToElement = toElement;
            }
        }

        private List<Link> linkList;

        public float LineWidth;
        /// <summary>
        /// Distance along each dock's forward axis at which the curve's control points are placed.
        /// </summary>
        public float Se;

        public Action<VertexHelper, Link> OnDrawLine;


        protected override void Awake()
        {
            linkList = new List<Link>();
        }

        /// <summary>
        /// 添加线
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void AddLine(IGraphElementUI from, IGraphElementUI to)
        {
            linkList.Add(new(from, to));
            SetVerticesDirty();
        }

        public void AddLine(Link link)
        {
            linkList.Add(link);
            SetVerticesDirty();
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Handles a call made before Awake has created the list.
            if (linkList == null)
            {
                linkList = new List<Link>();
                return;
            }
            linkList.Clear();
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            vh.Dispose();

            // 没有东西 不需要绘画
            if (linkList == null)
            {
                return;
            }
            for (int i = 0; i < linkList.Count; i++)
            {
                var link = linkList[i];
                // When OnDrawLine is set, it replaces the default curve for every link.
                if (this.OnDrawLine != null)
                {
                    OnDrawLine?.Invoke(vh, link);
                }
                else
                {
                    // Dock positions are in world space; the matrix converts them into this
                    // graphic's local space, where the vertices are built.
                    var matrix = transform.worldToLocalMatrix;
                    var f = link.FromElement.OutDock;
                    var from = link.FromElement.OutDock;
                    var t = link.ToElement.InDock;
                    var to = link.ToElement.InDock;
                    var fromPos = matrix.MultiplyPoint(from.position);
                    var toPos = matrix.MultiplyPoint(to.position);
                    // Control points sit Se units along each dock's forward axis: with Se 50 and
                    // an OutDock at world (100, 0, 0) facing +x, the control point is (150, 0, 0)
                    // before conversion.
                    var fc = matrix.MultiplyPoint(from.position + f.forward * Se);
                    var tc = matrix.MultiplyPoint(to.position + t.forward * Se);
                    UGL.DrawCurves(vh, fromPos, toPos, fc, tc, LineWidth, color, 3);
                }
            }
        }
    }
}
