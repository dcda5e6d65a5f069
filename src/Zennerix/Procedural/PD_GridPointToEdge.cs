/*
 * Builds a line mesh that outlines the boundary of a set of integer grid cells. ProcessData reads
 * the cell list and two exclusion inputs, and puts every cell into a lookup. It then emits one
 * line segment on each side of an unexcluded cell whose neighbour is missing from that lookup. The
 * vertex, normal and index lists are fields that are cleared and reused on each run, and the
 * result is written into the base node's data mesh, which OnGetValue rebuilds on every request.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using XNode;
using System.Linq;
using UnityEngine.Rendering;

namespace Zennerix.Procedural
{
    public class PD_GridPointToEdge : ProceduralNodeBase
    {
        [Output(typeConstraint = TypeConstraint.Strict)] public ProceduralLink outputData;
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)] public List<Bounds> excludeMask;
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)] public List<Vector3Int> excludPoint;
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)] public List<Vector3Int> GridPoint = new List<Vector3Int>();
        /// <summary>
        /// Holds every input cell, excluded ones included, so an excluded cell still counts as a
        /// neighbour and suppresses the walls of the cells beside it.
        /// </summary>
        Dictionary<Vector3Int, bool> pointsDic = new Dictionary<Vector3Int, bool>();

        List<Vector3> vertex = new List<Vector3>();
        List<Vector3> normal = new List<Vector3>();
        List<int> indices = new List<int>();
        Dictionary<Vector3Int, bool> Point = new Dictionary<Vector3Int, bool>();
        public override void ProcessData()
        {
            base.ProcessData();
            vertex.Clear();
            normal.Clear();
            indices.Clear();

            pointsDic.Clear();
            excludeMask = GetInputValue("excludeMask", excludeMask);
            GridPoint = GetInputValue("GridPoint", GridPoint);
            excludPoint = GetInputValue("excludPoint", excludPoint);
            // Without a cell list the method returns before any vertex, normal or index is set on
            // data.
            if (GridPoint == null)
                return;
            data.indexFormat = (IndexFormat.UInt32);
            if (GridPoint != null)
            {
                foreach (var point in GridPoint)//点阵踢除遮罩
                {
                    if (!pointsDic.ContainsKey(point))
                    {
                        pointsDic.Add(point, true);
                    }
                }
                // Each cell is tested once against all masks and emits its walls only when no
                // mask contains it.
                foreach (var point in GridPoint)//第一部分：踢除阵列的遮罩到达的部分
                {
                    if (!excludeMask.Any(mask => mask.Contains(point)))
                    {
                        if (!excludPoint.Contains(point))
                        {
                            foreach (var dir in DirToolKit.FourDir)
                            {
                                if (!pointsDic.ContainsKey(point + dir))//小四方如果没冲撞，则生产两边的墙面
                                {
                                    // For dir (1,0,0) and cell (2,0,3), cDir is (0.5,0,0), hDir is
                                    // (0,0,0.5) and lDir is its negative, giving the segment from
                                    // (2.5,0,3.5) to (2.5,0,2.5) on the cell's +x side.
                                    Vector3 cDir = (Vector3)dir * .5f;
                                    Vector3 hDir = Vector3.Cross(cDir, Vector3.up);//垂直于墙面，高度在一半或-一半
                                    Vector3 lDir = Vector3.Cross(cDir, Vector3.down);//垂直于墙面，低度在一半或-一半
                                    vertex.Add((Vector3)point + cDir + hDir);
                                    vertex.Add((Vector3)point + cDir + lDir);
                                    normal.Add(Vector3.Normalize(hDir));
                                    normal.Add(Vector3.Normalize(hDir));//如果法线方向使用的是与顶点方向一致的话，这个墙面不会受光影响
                                    // indices.Count always equals the vertex count here, so each
                                    // index names its own vertex and MeshTopology.Lines joins the
                                    // two just added into one segment; a cell listed twice in
                                    // GridPoint emits its segments twice.
                                    indices.Add(indices.Count);
                                    indices.Add(indices.Count);
                                }
                            }
                        }
                    }
                }
            }

            data.SetVertices(vertex);
            data.SetNormals(normal);
            data.SetIndices(indices, MeshTopology.Lines, 0);
        }
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == "outputData")
            {
                ProcessData();

                return data;
            }
            return null;
        }


        public override void DrawPreview(Transform transform)
        {

        }
    }
}
