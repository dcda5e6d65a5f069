// Stand-in for the Unity engine: Shader, Material, MaterialPropertyBlock, ComputeShader, ComputeBuffer (properties and data kept, nothing run on a GPU).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named shader. Property names get stable ids; global properties are kept here.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        private static readonly HashSet<string> s_Keywords = new HashSet<string>();
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Always true in this stub. In Unity it is false for a shader that cannot run on the
        /// current graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        /// <summary>The shaders are not here: each name gives one placeholder shader.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Unlike Unity, which gives null for a name that no shader has, this stub returns a
            // shader for any non-empty name, so null only comes back for a null or empty name.
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }

        internal static T GetGlobal<T>(int id) => s_Globals.TryGetValue(id, out var v) && v is T t ? t : default;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => s_Globals[nameID] = (float)value;
        public static void SetGlobalInt(string name, int value) => SetGlobalInt(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => s_Globals[nameID] = value;
        public static void SetGlobalColor(string name, Color value) => SetGlobalColor(PropertyToID(name), value);
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => s_Globals[nameID] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => SetGlobalMatrix(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
        public static void SetGlobalBuffer(int nameID, ComputeBuffer value) => s_Globals[nameID] = value;
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => SetGlobalBuffer(PropertyToID(name), value);
        public static float GetGlobalFloat(int nameID) => GetGlobal<float>(nameID);
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => GetGlobal<Vector4>(nameID);
        public static Color GetGlobalColor(int nameID) => GetGlobal<Color>(nameID);
        public static Texture GetGlobalTexture(int nameID) => GetGlobal<Texture>(nameID);
        public static void EnableKeyword(string keyword) => s_Keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => s_Keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => s_Keywords.Contains(keyword);
    }

    /// <summary>Property values kept by id, as a material or a property block holds them.</summary>
    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> m_Values;
        public MaterialPropertyBlock() : this(new Dictionary<int, object>()) { }
        internal MaterialPropertyBlock(Dictionary<int, object> values) { m_Values = values; }
        public bool isEmpty => m_Values.Count == 0;
        public void Clear() => m_Values.Clear();
        internal T Get<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => m_Values[nameID] = (float)value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => m_Values[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Values[nameID] = value;
        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetBuffer(int nameID, ComputeBuffer value) => m_Values[nameID] = value;
        public void SetBuffer(string name, ComputeBuffer value) => SetBuffer(Shader.PropertyToID(name), value);
        public void SetFloatArray(int nameID, float[] values) => m_Values[nameID] = values;
        public void SetFloatArray(string name, float[] values) => SetFloatArray(Shader.PropertyToID(name), values);
        public void SetFloatArray(string name, List<float> values) => SetFloatArray(Shader.PropertyToID(name), values.ToArray());
        public void SetVectorArray(int nameID, Vector4[] values) => m_Values[nameID] = values;
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(string name, List<Vector4> values) => SetVectorArray(Shader.PropertyToID(name), values.ToArray());
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => m_Values[nameID] = values;
        public float GetFloat(int nameID) => Get<float>(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => m_Values.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
    }

    public class Material : Object
    {
        private static readonly int s_Color = Shader.PropertyToID("_Color"), s_MainTex = Shader.PropertyToID("_MainTex");
        // Kept as collections, which Instantiate gives the copy of its own.
        internal Dictionary<int, object> m_Values = new Dictionary<int, object>();
        private List<string> m_Keywords = new List<string>();
        private MaterialPropertyBlock m_View;
        internal MaterialPropertyBlock m_Props => m_View != null && m_View.m_Values == m_Values ? m_View : m_View = new MaterialPropertyBlock(m_Values);
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        /// <summary>
        /// Fixed at one pass in this stub, and SetPass below always returns true. In Unity the
        /// count comes from the shader's passes.
        /// </summary>
        public int passCount => 1;
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set { m_Keywords.Clear(); if (value != null) foreach (var k in value) EnableKeyword(k); } }
        public Color color { get => GetColor(s_Color); set => SetColor(s_Color, value); }
        public Texture mainTexture { get => GetTexture(s_MainTex); set => SetTexture(s_MainTex, value); }
        /// <summary>
        /// These are kept apart from the _MainTex scale and offset that SetTextureScale and
        /// SetTextureOffset store. In Unity these two properties read and write those same _MainTex
        /// values.
        /// </summary>
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue; enableInstancing = source.enableInstancing;
            CopyPropertiesFromMaterial(source);
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
            foreach (var k in source.m_Keywords) EnableKeyword(k);
        }

        public void SetFloat(int nameID, float value) => m_Props.SetFloat(nameID, value);
        public void SetFloat(string name, float value) => m_Props.SetFloat(name, value);
        public void SetInt(int nameID, int value) => m_Props.SetInt(nameID, value);
        public void SetInt(string name, int value) => m_Props.SetInt(name, value);
        public void SetInteger(int nameID, int value) => m_Props.SetInt(nameID, value);
        public void SetInteger(string name, int value) => m_Props.SetInt(name, value);
        public void SetColor(int nameID, Color value) => m_Props.SetColor(nameID, value);
        public void SetColor(string name, Color value) => m_Props.SetColor(name, value);
        public void SetVector(int nameID, Vector4 value) => m_Props.SetVector(nameID, value);
        public void SetVector(string name, Vector4 value) => m_Props.SetVector(name, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Props.SetMatrix(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props.SetMatrix(name, value);
        public void SetTexture(int nameID, Texture value) => m_Props.SetTexture(nameID, value);
        public void SetTexture(string name, Texture value) => m_Props.SetTexture(name, value);
        public void SetBuffer(int nameID, ComputeBuffer value) => m_Props.SetBuffer(nameID, value);
        public void SetBuffer(string name, ComputeBuffer value) => m_Props.SetBuffer(name, value);
        public void SetFloatArray(string name, float[] values) => m_Props.SetFloatArray(name, values);
        public void SetVectorArray(string name, Vector4[] values) => m_Props.SetVectorArray(name, values);
        public void SetVectorArray(int nameID, Vector4[] values) => m_Props.SetVectorArray(nameID, values);
        public float GetFloat(int nameID) => m_Props.GetFloat(nameID);
        public float GetFloat(string name) => m_Props.GetFloat(name);
        public int GetInt(int nameID) => (int)m_Props.GetFloat(nameID);
        public int GetInt(string name) => (int)m_Props.GetFloat(name);
        public Color GetColor(int nameID) => m_Props.GetColor(nameID);
        public Color GetColor(string name) => m_Props.GetColor(name);
        public Vector4 GetVector(int nameID) => m_Props.GetVector(nameID);
        public Vector4 GetVector(string name) => m_Props.GetVector(name);
        public Texture GetTexture(int nameID) => m_Props.GetTexture(nameID);
        public Texture GetTexture(string name) => m_Props.GetTexture(name);
        /// <summary>The shader's property list isn't here: a property counts once a value is set.</summary>
        public bool HasProperty(int nameID) => m_Props.HasProperty(nameID);
        public bool HasProperty(string name) => m_Props.HasProperty(name);
        /// <summary>
        /// Scale and offset are kept under the ids of name + "_ST.scale" and name + "_ST.offset".
        /// In Unity they share one vector property named name + "_ST", so GetVector on that name
        /// sees nothing set here.
        /// </summary>
        public void SetTextureScale(string name, Vector2 value) => m_Props.SetVector(name + "_ST.scale", value);
        public void SetTextureOffset(string name, Vector2 value) => m_Props.SetVector(name + "_ST.offset", value);
        public Vector2 GetTextureScale(string name) => m_Props.HasProperty(name + "_ST.scale") ? (Vector2)m_Props.GetVector(name + "_ST.scale") : Vector2.one;
        public Vector2 GetTextureOffset(string name) => m_Props.GetVector(name + "_ST.offset");
        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public bool SetPass(int pass) => true;
    }

    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }
    public enum ComputeBufferMode { Immutable, Dynamic, Circular, StreamOut, SubUpdates }

    /// <summary>A buffer of count elements of stride bytes; the data set is kept and read back.</summary>
    public class ComputeBuffer : IDisposable
    {
        private Array m_Data;
        public int count { get; }
        public int stride { get; }
        public string name { get; set; }
        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        /// <summary>
        /// type and usage are ignored, and count and stride go unchecked. Unity throws for a count
        /// or stride of zero or less.
        /// </summary>
        public ComputeBuffer(int count, int stride, ComputeBufferType type, ComputeBufferMode usage = ComputeBufferMode.Immutable) { this.count = count; this.stride = stride; }
        /// <summary>
        /// Stays true after Release here, since only count is tested. In Unity a released buffer is
        /// no longer valid.
        /// </summary>
        public bool IsValid() => count > 0;

        public void SetData(Array data) => SetData(data, 0, 0, data.Length);
        public void SetData<T>(List<T> data) where T : struct => SetData(data.ToArray());
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct => SetData(data.ToArray(), managedBufferStartIndex, computeBufferStartIndex, count);
        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            var et = data.GetType().GetElementType();
            // The data lives as a managed array of the element type last set. Setting data of
            // another element type starts a fresh array of count elements and drops what was
            // there, whereas a GPU buffer keeps its bytes.
            if (m_Data == null || m_Data.GetType().GetElementType() != et) m_Data = Array.CreateInstance(et, this.count);
            Array.Copy(data, managedBufferStartIndex, m_Data, computeBufferStartIndex, Math.Min(count, this.count - computeBufferStartIndex));
        }
        public void SetData<T>(Unity.Collections.NativeArray<T> data) where T : struct => SetData(data.ToArray());

        public void GetData(Array data) => GetData(data, 0, 0, data.Length);
        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            if (m_Data == null) return;
            if (m_Data.GetType().GetElementType() == data.GetType().GetElementType()) Array.Copy(m_Data, computeBufferStartIndex, data, managedBufferStartIndex, Math.Min(count, m_Data.Length - computeBufferStartIndex));
            else
            {
                // Another element type: the bytes are reinterpreted, as a GPU buffer would be read.
                var bytes = (byte[])Call(nameof(ToBytes), m_Data.GetType().GetElementType(), m_Data);
                Call(nameof(FromBytes), data.GetType().GetElementType(), bytes, data);
            }
        }
        private static object Call(string name, Type t, params object[] args) => typeof(ComputeBuffer).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(t).Invoke(null, args);
        private static byte[] ToBytes<T>(T[] a) where T : struct => System.Runtime.InteropServices.MemoryMarshal.AsBytes(a.AsSpan()).ToArray();
        private static void FromBytes<T>(byte[] b, T[] dst) where T : struct
        {
            var src = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, T>(b);
            src.Slice(0, Math.Min(src.Length, dst.Length)).CopyTo(dst);
        }
        public void Release() => m_Data = null;
        public void Dispose() => Release();
        /// <summary>
        /// Copies nothing in this stub. In Unity it writes the append or counter buffer's count
        /// into dst at dstOffsetBytes.
        /// </summary>
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes) { }
    }

    public class GraphicsBuffer : IDisposable
    {
        [Flags] public enum Target { Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32, Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512 }
        public int count { get; }
        public int stride { get; }
        public GraphicsBuffer(Target target, int count, int stride) { this.count = count; this.stride = stride; }
        public void Release() { }
        public void Dispose() { }
    }

    /// <summary>Kernels found by name; parameters kept; Dispatch runs nothing (no GPU).</summary>
    public class ComputeShader : Object
    {
        private readonly List<string> m_Kernels = new List<string>();
        private readonly MaterialPropertyBlock m_Props = new MaterialPropertyBlock();
        /// <summary>
        /// Any name gets an index, given in first-call order: the first new name is 0 and the next
        /// is 1. Unity throws for a kernel the shader lacks, and HasKernel here is true only for
        /// names already passed to FindKernel.
        /// </summary>
        public int FindKernel(string name)
        {
            int i = m_Kernels.IndexOf(name);
            if (i < 0) { m_Kernels.Add(name); i = m_Kernels.Count - 1; }
            return i;
        }
        public bool HasKernel(string name) => m_Kernels.Contains(name);
        /// <summary>
        /// Always 1, 1, 1 in this stub. In Unity these are the kernel's numthreads sizes.
        /// </summary>
        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z) { x = 1; y = 1; z = 1; }
        /// <summary>
        /// kernelIndex is ignored, so all kernels share one property set. Unity binds buffers and
        /// textures to each kernel separately.
        /// </summary>
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) => m_Props.SetBuffer(nameID, buffer);
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_Props.SetBuffer(name, buffer);
        public void SetTexture(int kernelIndex, int nameID, Texture texture) => m_Props.SetTexture(nameID, texture);
        public void SetTexture(int kernelIndex, string name, Texture texture) => m_Props.SetTexture(name, texture);
        public void SetFloat(int nameID, float val) => m_Props.SetFloat(nameID, val);
        public void SetFloat(string name, float val) => m_Props.SetFloat(name, val);
        public void SetInt(int nameID, int val) => m_Props.SetInt(nameID, val);
        public void SetInt(string name, int val) => m_Props.SetInt(name, val);
        public void SetBool(string name, bool val) => m_Props.SetFloat(name, val ? 1 : 0);
        public void SetVector(int nameID, Vector4 val) => m_Props.SetVector(nameID, val);
        public void SetVector(string name, Vector4 val) => m_Props.SetVector(name, val);
        public void SetInts(string name, params int[] values) => m_Props.SetFloatArray(name, Array.ConvertAll(values, v => (float)v));
        public void SetVectorArray(int nameID, Vector4[] values) => m_Props.SetVectorArray(nameID, values);
        public void SetVectorArray(string name, Vector4[] values) => m_Props.SetVectorArray(name, values);
        public void SetMatrix(string name, Matrix4x4 val) => m_Props.SetMatrix(name, val);
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
