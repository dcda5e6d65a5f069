// Stand-in for the UnityExtensions add-on: bit helpers, colour packing, a small struct random generator and inspector attributes.
using System;
using UnityEngine;

namespace UnityExtensions
{
    public static class Extensions
    {
        public static bool GetBit(this int value, int bit) => (value & (1 << bit)) != 0;

        public static void SetBit(ref int value, int bit, bool set)
        {
            if (set) value |= 1 << bit;
            else value &= ~(1 << bit);
        }
    }

    public static class ColorUtilities
    {
        public static Color FromARGB32(uint argb) => new Color(((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, (argb >> 24) / 255f);

        public static uint ToARGB32(this Color c)
        {
            uint B(float v) => (uint)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
            return (B(c.a) << 24) | (B(c.r) << 16) | (B(c.g) << 8) | B(c.b);
        }
    }

    // A value-type xorshift generator; the default value starts from a fixed seed.
    public struct Random
    {
        uint state;

        public uint Next()
        {
            if (state == 0) state = 2463534242u;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return state;
        }

        public float Range01() => (Next() >> 8) * (1f / 16777216f);

        public Vector2 OnUnitCircle()
        {
            float a = Range01() * Mathf.PI * 2f;
            return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LabelAttribute : PropertyAttribute
    {
        public readonly string label;

        public LabelAttribute(string label) => this.label = label;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LayerAttribute : PropertyAttribute { }
}
