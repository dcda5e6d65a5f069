// Stand-in for the UnityExtensions Tween add-on: UnityExtensions.Tween.Interpolator (an inspector-chosen easing curve read as interpolator[t]).
using System;
using UnityEngine;

namespace UnityExtensions.Tween
{
    [Serializable]
    public struct Interpolator
    {
        public enum Type { Linear, Accelerate, Decelerate, AccelerateDecelerate, Parabolic, CustomCurve }

        public Type type;
        public float strength;
        public AnimationCurve customCurve;

        // The eased value at normalized time t (0..1); strength 0 counts as 1.
        public float this[float t]
        {
            get
            {
                float s = strength > 0f ? strength : 1f;
                switch (type)
                {
                    case Type.Accelerate: return Mathf.Pow(t, 2f * s);
                    case Type.Decelerate: return 1f - Mathf.Pow(1f - t, 2f * s);
                    case Type.AccelerateDecelerate: return t < 0.5f ? Mathf.Pow(2f * t, 2f * s) * 0.5f : 1f - Mathf.Pow(2f - 2f * t, 2f * s) * 0.5f;
                    case Type.Parabolic: return 4f * t * (1f - t);
                    case Type.CustomCurve: return customCurve != null ? customCurve.Evaluate(t) : t;
                    default: return t;
                }
            }
        }
    }
}
