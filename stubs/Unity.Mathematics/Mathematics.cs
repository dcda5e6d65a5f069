// Stand-in for the Unity.Mathematics package: int2/int3, float2/float3/float4, bool3, quaternion and math (component-wise, as the files use them).
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool3
    {
        public bool x, y, z;
        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }
    }

    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x, y;
        public static readonly int2 zero = default;
        public int2(int x, int y) { this.x = x; this.y = y; }
        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator *(int2 a, int b) => new int2(a.x * b, a.y * b);
        public bool Equals(int2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"int2({x}, {y})";
    }

    [Serializable]
    public struct int3 : IEquatable<int3>, IFormattable
    {
        public int x, y, z;
        public static readonly int3 zero = default;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int3(int v) { x = y = z = v; }
        public int2 xz => new int2(x, z);
        public int2 xy => new int2(x, y);
        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static int3 operator -(int3 a) => new int3(-a.x, -a.y, -a.z);
        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static int3 operator *(int3 a, int b) => new int3(a.x * b, a.y * b, a.z * b);
        public static int3 operator *(int a, int3 b) => b * a;
        public static int3 operator /(int3 a, int b) => new int3(a.x / b, a.y / b, a.z / b);
        public static bool3 operator ==(int3 a, int3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(int3 a, int3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static implicit operator int3(int v) => new int3(v);
        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"int3({x}, {y}, {z})";
        public string ToString(string format, IFormatProvider p) => $"int3({x.ToString(format, p)}, {y.ToString(format, p)}, {z.ToString(format, p)})";
    }

    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x, y;
        public static readonly float2 zero = default;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public bool Equals(float2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is float2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"float2({x}f, {y}f)";
    }

    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public static readonly float3 zero = default;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator UnityEngine.Vector4(float4 v) => new UnityEngine.Vector4(v.x, v.y, v.z, v.w);
        public static implicit operator float4(UnityEngine.Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public bool Equals(float4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }

    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
    }

    public static class math
    {
        /// <summary>
        /// In this stub a NaN second argument wins, so min(1f, NaN) gives NaN. Unity.Mathematics
        /// returns the first argument when the second is NaN.
        /// </summary>
        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => a < b ? a : b;
        /// <summary>
        /// max(1f, NaN) gives NaN here, while Unity.Mathematics returns the first argument when the
        /// second is NaN.
        /// </summary>
        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static int3 min(int3 a, int3 b) => new int3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static int3 max(int3 a, int3 b) => new int3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue. Unity.Mathematics returns
        /// int.MinValue unchanged instead.
        /// </summary>
        public static int abs(int a) => Math.Abs(a);
        public static float abs(float a) => Math.Abs(a);
        public static int3 abs(int3 a) => new int3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
        /// <summary>
        /// When lo is above hi this can differ from Unity.Mathematics, which computes max(lo,
        /// min(hi, v)). For example, clamp(20, 10, 0) gives 0 here but 10 in Unity.Mathematics.
        /// </summary>
        public static int clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
        public static float clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
        public static float saturate(float v) => clamp(v, 0f, 1f);
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float floor(float v) => (float)Math.Floor(v);
        public static float ceil(float v) => (float)Math.Ceiling(v);
        public static float round(float v) => (float)Math.Round(v);
        public static float sqrt(float v) => (float)Math.Sqrt(v);
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float length(float3 a) => sqrt(dot(a, a));
        public static float distance(float3 a, float3 b) => length(a - b);
        public static float3 normalize(float3 a) => a / length(a);
        public static bool all(bool3 b) => b.x && b.y && b.z;
        public static bool any(bool3 b) => b.x || b.y || b.z;
        public static int3 int3(int x, int y, int z) => new int3(x, y, z);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
    }
}
