// Stand-in for the Unity engine: AnimationCurve (Hermite evaluation between keys), Keyframe, Gradient, WrapMode.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum WeightedMode { None, In, Out, Both }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent, m_InWeight, m_OutWeight;
        [SerializeField] int m_WeightedMode, m_TangentMode;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; m_InWeight = m_OutWeight = 1f / 3f; m_WeightedMode = 0; m_TangentMode = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight) : this(time, value, inTangent, outTangent) { m_InWeight = inWeight; m_OutWeight = outWeight; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public float inWeight { get => m_InWeight; set => m_InWeight = value; }
        public float outWeight { get => m_OutWeight; set => m_OutWeight = value; }
        public WeightedMode weightedMode { get => (WeightedMode)m_WeightedMode; set => m_WeightedMode = (int)value; }
        [Obsolete] public int tangentMode { get => m_TangentMode; set => m_TangentMode = value; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();
        [SerializeField] WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => m_Curve.ToArray(); set { m_Curve = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); } }
        public Keyframe this[int index] => m_Curve[index];
        public int length => m_Curve.Count;
        public WrapMode preWrapMode { get => m_PreInfinity; set => m_PreInfinity = value; }
        public WrapMode postWrapMode { get => m_PostInfinity; set => m_PostInfinity = value; }

        /// <summary>
        /// Evaluation ignores inWeight, outWeight and weightedMode and always uses unweighted
        /// Hermite segments, whereas Unity evaluates keys with weighted tangents as weighted Bezier
        /// segments, so weighted keys give other values here.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Curve[0].value;
            float t0 = m_Curve[0].time, t1 = m_Curve[n - 1].time, span = t1 - t0;
            if (span > 0f && (time < t0 && Wraps(m_PreInfinity) || time > t1 && Wraps(m_PostInfinity)))
            {
                var mode = time < t0 ? m_PreInfinity : m_PostInfinity;
                time = t0 + (mode == WrapMode.PingPong ? Mathf.PingPong(time - t0, span) : Mathf.Repeat(time - t0, span));
            }
            if (time <= t0) return m_Curve[0].value;
            if (time >= t1) return m_Curve[n - 1].value;
            int i = 1;
            while (i < n - 1 && m_Curve[i].time < time) i++;
            var a = m_Curve[i - 1]; var b = m_Curve[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            float h00 = 2 * s3 - 3 * s2 + 1, h10 = s3 - 2 * s2 + s, h01 = -2 * s3 + 3 * s2, h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
        static bool Wraps(WrapMode m) => m == WrapMode.Loop || m == WrapMode.PingPong;

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            if (m_Curve.Any(k => k.time == key.time)) return -1;
            int i = m_Curve.FindIndex(k => k.time > key.time);
            if (i < 0) i = m_Curve.Count;
            m_Curve.Insert(i, key);
            return i;
        }
        public int MoveKey(int index, Keyframe key) { m_Curve.RemoveAt(index); return AddKey(key); }
        public void RemoveKey(int index) { m_Curve.RemoveAt(index); }
        public void ClearKeys() { m_Curve.Clear(); }
        /// <summary>
        /// This stub's empty body leaves the tangents of the key unchanged, unlike Unity, which
        /// recomputes the key's in and out tangents to smooth the curve through it.
        /// </summary>
        public void SmoothTangents(int index, float weight) { }
        public void CopyFrom(AnimationCurve other) { m_Curve = new List<Keyframe>(other.m_Curve); m_PreInfinity = other.m_PreInfinity; m_PostInfinity = other.m_PostInfinity; }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tan = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tan), new Keyframe(timeEnd, valueEnd, tan, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
        public bool Equals(AnimationCurve other) => other != null && m_Curve.SequenceEqual(other.m_Curve) && m_PreInfinity == other.m_PreInfinity && m_PostInfinity == other.m_PostInfinity;
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_Curve.Count;
    }

    public enum GradientMode { Blend, Fixed, PerceptualBlend }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode { get; set; }
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = (value ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = (value ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray(); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            var c = Sample(m_ColorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Sample(m_AlphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time);
            return new Color(c.x, c.y, c.z, m_AlphaKeys.Length == 0 ? 1f : a.x);
        }
        Vector4 Sample((float t, Vector4 v)[] keys, float time)
        {
            if (keys.Length == 0) return Vector4.one;
            if (time <= keys[0].t) return keys[0].v;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].t)
                {
                    // PerceptualBlend falls through to the same plain linear Lerp as Blend in this
                    // stub, while Unity blends in a perceptual colour space for that mode.
                    if (mode == GradientMode.Fixed) return keys[i].v;
                    float span = keys[i].t - keys[i - 1].t;
                    return Vector4.Lerp(keys[i - 1].v, keys[i].v, span > 0 ? (time - keys[i - 1].t) / span : 1f);
                }
            return keys[keys.Length - 1].v;
        }
        public bool Equals(Gradient o) => o != null && m_ColorKeys.SequenceEqual(o.m_ColorKeys) && m_AlphaKeys.SequenceEqual(o.m_AlphaKeys) && mode == o.mode;
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => m_ColorKeys.Length;
    }
}
