// Stand-in for the Unity engine: Mesh (vertex and index data kept as set, bounds computed) and CombineInstance.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; } public int boneIndex1 { get; set; } public int boneIndex2 { get; set; } public int boneIndex3 { get; set; }
        public float weight0 { get; set; } public float weight1 { get; set; } public float weight2 { get; set; } public float weight3 { get; set; }
    }

    public struct BoneWeight1
    {
        public float weight { get; set; }
        public int boneIndex { get; set; }
    }

    public class Mesh : Object
    {
        private class SubMesh { public int[] indices = Array.Empty<int>(); public MeshTopology topology; public int baseVertex; }

        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        private Vector3[] m_Normals = Array.Empty<Vector3>();
        private Vector4[] m_Tangents = Array.Empty<Vector4>();
        private Color[] m_Colors = Array.Empty<Color>();
        private readonly List<Vector4>[] m_UVs = new List<Vector4>[8];
        private List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };

        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true here; in Unity it turns false once UploadMeshData(true) has released the CPU
        /// copy of the data.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        public BoneWeight[] boneWeights { get; set; } = Array.Empty<BoneWeight>();
        public Matrix4x4[] bindposes { get; set; } = Array.Empty<Matrix4x4>();
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMesh()); if (value >= 0 && value < m_SubMeshes.Count) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = (Vector4[])(value ?? Array.Empty<Vector4>()).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? Array.Empty<Color>()).Clone(); }
        public Color32[] colors32 { get => Array.ConvertAll(m_Colors, c => (Color32)c); set => m_Colors = Array.ConvertAll(value ?? Array.Empty<Color32>(), c => (Color)c); }
        public Vector2[] uv { get => GetUV2(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUVs(1, value); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUVs(2, value); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUVs(3, value); }

        /// <summary>All triangle indices of every submesh, offsets applied.</summary>
        public int[] triangles
        {
            get { var r = new List<int>(); for (int i = 0; i < m_SubMeshes.Count; i++) r.AddRange(GetTriangles(i)); return r.ToArray(); }
            set { m_SubMeshes = new List<SubMesh> { new SubMesh { indices = (int[])(value ?? Array.Empty<int>()).Clone() } }; RecalculateBounds(); }
        }

        private Vector2[] GetUV2(int ch) => m_UVs[ch] == null ? Array.Empty<Vector2>() : m_UVs[ch].ConvertAll(v => new Vector2(v.x, v.y)).ToArray();

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored here, since no vertex layout is stored; in Unity it decides
        /// whether the attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = Array.Empty<Vector3>(); m_Normals = Array.Empty<Vector3>(); m_Tangents = Array.Empty<Vector4>(); m_Colors = Array.Empty<Color>();
            Array.Clear(m_UVs, 0, m_UVs.Length);
            m_SubMeshes = new List<SubMesh> { new SubMesh() };
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
        public void SetColors(List<Color> inColors) => m_Colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetTangents(List<Vector4> inTangents) => m_Tangents = inTangents.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs?.ConvertAll(v => new Vector4(v.x, v.y, 0, 0));
        public void SetUVs(int channel, Vector2[] uvs) => m_UVs[channel] = uvs == null ? null : new List<Vector2>(uvs).ConvertAll(v => new Vector4(v.x, v.y, 0, 0));
        public void SetUVs(int channel, List<Vector3> uvs) => m_UVs[channel] = uvs?.ConvertAll(v => new Vector4(v.x, v.y, v.z, 0));
        public void SetUVs(int channel, Vector3[] uvs) => m_UVs[channel] = uvs == null ? null : new List<Vector3>(uvs).ConvertAll(v => new Vector4(v.x, v.y, v.z, 0));
        public void SetUVs(int channel, List<Vector4> uvs) => m_UVs[channel] = uvs == null ? null : new List<Vector4>(uvs);
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel].ConvertAll(v => new Vector2(v.x, v.y))); }
        public void GetUVs(int channel, List<Vector3> uvs) { uvs.Clear(); if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel].ConvertAll(v => new Vector3(v.x, v.y, v.z))); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel]); }

        private SubMesh Sub(int submesh) { if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1; return m_SubMeshes[submesh]; }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // Indices are not checked against the vertex count here, whereas Unity rejects indices
            // that point past the last vertex with an error.
            var s = Sub(submesh); s.indices = (int[])indices.Clone(); s.topology = topology; s.baseVertex = baseVertex;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public int[] GetIndices(int submesh) => (int[])m_SubMeshes[submesh].indices.Clone();
        public int[] GetTriangles(int submesh) => m_SubMeshes[submesh].topology == MeshTopology.Triangles ? Array.ConvertAll(m_SubMeshes[submesh].indices, i => i + m_SubMeshes[submesh].baseVertex) : Array.Empty<int>();
        public MeshTopology GetTopology(int submesh) => m_SubMeshes[submesh].topology;
        public uint GetIndexCount(int submesh) => (uint)m_SubMeshes[submesh].indices.Length;
        public uint GetIndexStart(int submesh) { uint s = 0; for (int i = 0; i < submesh; i++) s += (uint)m_SubMeshes[i].indices.Length; return s; }
        public uint GetBaseVertex(int submesh) => (uint)m_SubMeshes[submesh].baseVertex;

        /// <summary>Per vertex, how many of its boneWeights carry weight.</summary>
        public Unity.Collections.NativeArray<byte> GetBonesPerVertex()
        {
            var r = new byte[boneWeights.Length];
            for (int i = 0; i < r.Length; i++) { var b = boneWeights[i]; r[i] = (byte)((b.weight0 > 0 ? 1 : 0) + (b.weight1 > 0 ? 1 : 0) + (b.weight2 > 0 ? 1 : 0) + (b.weight3 > 0 ? 1 : 0)); }
            return new Unity.Collections.NativeArray<byte>(r, Unity.Collections.Allocator.Temp);
        }

        /// <summary>The weighted bones of every vertex in turn, as GetBonesPerVertex counts them.</summary>
        public Unity.Collections.NativeArray<BoneWeight1> GetAllBoneWeights()
        {
            var r = new List<BoneWeight1>();
            foreach (var b in boneWeights)
            {
                if (b.weight0 > 0) r.Add(new BoneWeight1 { boneIndex = b.boneIndex0, weight = b.weight0 });
                if (b.weight1 > 0) r.Add(new BoneWeight1 { boneIndex = b.boneIndex1, weight = b.weight1 });
                if (b.weight2 > 0) r.Add(new BoneWeight1 { boneIndex = b.boneIndex2, weight = b.weight2 });
                if (b.weight3 > 0) r.Add(new BoneWeight1 { boneIndex = b.boneIndex3, weight = b.weight3 });
            }
            return new Unity.Collections.NativeArray<BoneWeight1>(r.ToArray(), Unity.Collections.Allocator.Temp);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed at each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
        /// <summary>
        /// Does nothing here; Unity builds tangents from the normals and the first UV channel.
        /// </summary>
        public void RecalculateTangents() { }
        /// <summary>
        /// Does nothing here; in Unity it hints that the mesh will be updated often.
        /// </summary>
        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing here; in Unity, passing true frees the CPU-side data and makes the mesh
        /// unreadable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// Does nothing here; Unity reorders vertices and indices for GPU cache use.
        /// </summary>
        public void Optimize() { }

        /// <summary>Appends the given meshes, their vertices moved by each transform when useMatrices.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uv0 = new List<Vector4>(); var cols = new List<Color>();
            var subs = new List<SubMesh>(); var merged = new List<int>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                foreach (var v in m.m_Vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                foreach (var v in m.m_Normals) norms.Add(useMatrices ? ci.transform.MultiplyVector(v).normalized : v);
                if (m.m_UVs[0] != null) uv0.AddRange(m.m_UVs[0]); else for (int i = 0; i < m.m_Vertices.Length; i++) uv0.Add(default);
                cols.AddRange(m.m_Colors);
                var idx = Array.ConvertAll(m.GetTriangles(Math.Min(ci.subMeshIndex, m.subMeshCount - 1)), i => i + offset);
                if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(new SubMesh { indices = idx });
            }
            m_Vertices = verts.ToArray(); m_Normals = norms.Count == verts.Count ? norms.ToArray() : Array.Empty<Vector3>();
            m_UVs[0] = uv0; m_Colors = cols.Count == verts.Count ? cols.ToArray() : Array.Empty<Color>();
            m_SubMeshes = mergeSubMeshes ? new List<SubMesh> { new SubMesh { indices = merged.ToArray() } } : subs.Count > 0 ? subs : new List<SubMesh> { new SubMesh() };
            RecalculateBounds();
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name, indexFormat = indexFormat, bounds = bounds, boneWeights = boneWeights, bindposes = bindposes };
            m.m_Vertices = m_Vertices; m.m_Normals = m_Normals; m.m_Tangents = m_Tangents; m.m_Colors = m_Colors;
            for (int i = 0; i < m_UVs.Length; i++) m.m_UVs[i] = m_UVs[i] == null ? null : new List<Vector4>(m_UVs[i]);
            m.m_SubMeshes = m_SubMeshes.ConvertAll(s => new SubMesh { indices = s.indices, topology = s.topology, baseVertex = s.baseVertex });
            return m;
        }
    }
}
