// Stand-in for the Unity engine: renderers and mesh filters (materials, property blocks and bounds kept; nothing drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Shared = Array.Empty<Material>();
        private bool m_Instanced;
        private MaterialPropertyBlock m_Block;
        private Bounds? m_LocalBounds;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unlike Unity, where this reports whether any camera sees the renderer after culling,
        /// here it only checks that the renderer is enabled and its object is active.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public bool forceRenderingOff { get; set; }

        public Material sharedMaterial { get => m_Shared.Length > 0 ? m_Shared[0] : null; set { if (m_Shared.Length == 0) m_Shared = new Material[1]; m_Shared[0] = value; m_Instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])m_Shared.Clone(); set { m_Shared = (Material[])(value ?? Array.Empty<Material>()).Clone(); m_Instanced = false; } }

        /// <summary>The first read makes the renderer's own copies of its shared materials, as the engine does.</summary>
        public Material material { get { Instance(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] materials { get { Instance(); return sharedMaterials; } set => sharedMaterials = value; }
        private void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Shared.Length; i++) if (m_Shared[i] != null) m_Shared[i] = new Material(m_Shared[i]) { name = m_Shared[i].name + " (Instance)" };
            m_Instanced = true;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block ??= new MaterialPropertyBlock();
            m_Block.m_Values.Clear();
            foreach (var kv in properties.m_Values) m_Block.m_Values[kv.Key] = kv.Value;
        }
        /// <summary>
        /// The material index is ignored, so every material shares one block; Unity keeps a
        /// separate block for each material index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.m_Values.Clear();
            if (m_Block != null) foreach (var kv in m_Block.m_Values) dest.m_Values[kv.Key] = kv.Value;
        }
        /// <summary>
        /// The material index is ignored here as well, so this returns the one shared block.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);
        public bool HasPropertyBlock() => m_Block != null && !m_Block.isEmpty;

        protected virtual Bounds GetMeshBounds() => default;
        public Bounds localBounds { get => m_LocalBounds ?? GetMeshBounds(); set => m_LocalBounds = value; }
        public void ResetLocalBounds() => m_LocalBounds = null;
        public void ResetBounds() { m_LocalBounds = null; m_WorldBounds = null; }
        private Bounds? m_WorldBounds;

        /// <summary>World axis-aligned box of the local bounds under the transform.</summary>
        public Bounds bounds
        {
            get => m_WorldBounds ?? TransformBounds(localBounds, transform);
            set => m_WorldBounds = value;
        }

        internal static Bounds TransformBounds(Bounds b, Transform t)
        {
            if (t == null) return b;
            var m = t.localToWorldMatrix;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Own;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Own = false; } }
        /// <summary>The first read gives the filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get { if (!m_Own && m_Mesh != null) { m_Mesh = m_Mesh.Copy(); m_Own = true; } return m_Mesh; }
            set { m_Mesh = value; m_Own = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
        protected override Bounds GetMeshBounds() { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        protected override Bounds GetMeshBounds() => sharedMesh != null ? sharedMesh.bounds : default;
        /// <summary>No skinning runs here: the baked mesh is the shared mesh in its bind pose.</summary>
        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);
        /// <summary>
        /// useScale is ignored here, and no blend shape weights are applied.
        /// </summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (sharedMesh == null) { mesh.Clear(); return; }
            var c = sharedMesh.Copy();
            mesh.Clear();
            mesh.CombineMeshes(new[] { new CombineInstance { mesh = c, transform = Matrix4x4.identity } }, true, false);
        }
        public float GetBlendShapeWeight(int index) => m_Weights.TryGetValue(index, out var w) ? w : 0;
        public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
        private readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        private Vector2? m_Size;
        public Vector2 size { get => m_Size ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero); set => m_Size = value; }
        protected override Bounds GetMeshBounds() => sprite != null ? sprite.bounds : default;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = Array.Empty<Vector3>();
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i]; }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, m_Positions.Length); Array.Copy(m_Positions, positions, n); return n; }
        protected override Bounds GetMeshBounds()
        {
            if (m_Positions.Length == 0) return default;
            Vector3 min = m_Positions[0], max = m_Positions[0];
            foreach (var p in m_Positions) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
