/*
 * Smooths a line-strip mesh by repeatedly pulling each interior vertex toward the midpoint of its
 * two neighbours. The result goes into this node's own data mesh, which is created and registered
 * when null and cleared on every run, while normals and submesh 0 indices are copied from the
 * input.
 */
using System;
using UnityEngine;
using XNode;
using UnityEngine.Rendering;

namespace Zennerix.Procedural
{
    public class PD_LineSmooth : ProceduralNodeBase
    {
        [Input(connectionType = ConnectionType.Override)] public ProceduralLink Line;
        [Output()] public ProceduralLink outputData;
        public int step;
        public float intensity;
        public override void ProcessData()
        {
            base.ProcessData();
            var mesh = GetInputValue("Line", (Mesh)null);
            if (data == null)
            {
                data = new Mesh();
                if (FrameworkNs.Singleton<ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager>.HasInstance)
                    FrameworkNs.Singleton<ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(data);
            }
            data.Clear();
            data.indexFormat = (IndexFormat.UInt32);
            // An unconnected Line input leaves the output mesh empty.
            if (mesh == null) return;
            // Mesh.vertices returns a copy, so the input mesh is never changed.
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            if (mesh.vertexCount > 2)
            {
                // Each pass updates vertices in place, so vertex i already sees the moved vertex
                // i-1, and the endpoints never move. With intensity 0.5, neighbours (0,0,0) and
                // (2,0,0) and vertex (1,2,0), one pass gives (1,1,0). Lerp clamps intensity to
                // 0..1, and a step of 0 or below copies the line unchanged.
                for (int loop = 0; loop < step; loop++)
                {
                    for (int i = 1; i < vertices.Length - 1; i++)
                    {
                        var a = vertices[i - 1]; var b = vertices[i + 1];
                        var c = Vector3.Lerp(a, b, 0.5f);
                        vertices[i] = Vector3.Lerp(vertices[i], c, intensity);
                    }
                }
            }
            data.vertices = vertices;
            data.normals = normals;
            data.SetIndices(mesh.GetIndices(0), MeshTopology.LineStrip, 0);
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
