/*
 * Converts the points of a path into a line-strip mesh, optionally storing per-point direction
 * vectors as normals. ProcessData writes into the mesh taken from inputData, or into a fresh mesh
 * registered with DynamicAssetManager when nothing is connected, and OnGetValue rebuilds it on
 * each request.
 */
using System;
using UnityEngine;
using XNode;
using System.Linq;
using UnityEngine.Rendering;
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;

namespace Zennerix.Procedural
{
    [Node.NodeWidthAttribute(300)]
    public class PD_Line : ProceduralNodeBase
    {
        [Input(connectionType = ConnectionType.Override)] public ProceduralLink inputData;
        [Output()] public ProceduralLink outputData;
        public PointsPathUtils.PointsPath path;
        public bool CalculateNormal;
        public override void ProcessData()
        {
            base.ProcessData();
            // The connected node's mesh object itself is received here, and its vertices, normals
            // and indices are overwritten below.
            data = GetInputValue("inputData", (Mesh)null);//如果这个节点没有连接输入，则新建一个mesh
            if (data == null)
            {
                data = new Mesh();
                if (Singleton<DynamicAssetManager>.HasInstance)
                    Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(data);
            }
            // With no path or no points, the mesh passes through unchanged.
            if (path != null && path.points != null)
            {
                Vector3[] normals = new Vector3[path.points.Count];

                data.indexFormat = (IndexFormat.UInt32);
                int[] index = new int[path.points.Count];
                for (int i = 0; i < path.points.Count; i++)
                {
                    index[i] = i;
                    if (CalculateNormal)//计算贝兹曲线的平滑法线，实际法线没有意义
                    {
                        // Neighbour indices are clamped, so each end uses itself as one neighbour;
                        // for points (0,0,0),(1,0,0),(3,0,0) every normal comes out as (-1,0,0),
                        // pointing from the next point toward the previous one. With
                        // CalculateNormal off, or with a single point where p1 equals p2, the
                        // normals stay zero.
                        Vector3 p1 = path.points[Mathf.Clamp(i - 1, 0, path.points.Count - 1)];
                        Vector3 p2 = path.points[Mathf.Clamp(i + 1, 0, path.points.Count - 1)];
                        Vector3 cDir = (p1 - p2);
                        normals[i] = Vector3.Normalize(cDir);
                    }
                }
                data.vertices = path.points.ToArray();
                data.normals = normals;
                data.SetIndices(index, MeshTopology.LineStrip, 0);
            }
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
