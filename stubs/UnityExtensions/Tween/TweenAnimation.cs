// Stand-in for the UnityExtensions Tween add-on: the animation base classes (from/to values written to a target over a normalized-time window).
using System;
using UnityEngine;

namespace UnityExtensions.Tween
{
    [Serializable]
    public abstract class TweenAnimation
    {
        public bool enabled = true;
        public float minNormalizedTime = 0f;
        public float maxNormalizedTime = 1f;

        // Maps the player's time into this animation's window, then interpolates.
        internal void Sample(TweenPlayer player, float normalizedTime)
        {
            float span = maxNormalizedTime - minNormalizedTime;
            float factor = span > 0f ? Mathf.Clamp01((normalizedTime - minNormalizedTime) / span) : normalizedTime >= maxNormalizedTime ? 1f : 0f;
            Interpolate(player, factor);
        }

        protected abstract void Interpolate(TweenPlayer player, float factor);
    }

    // A target is the one set on the animation, else the player's own component of that type.
    [Serializable]
    public abstract class TweenFromTo<TValue, TTarget> : TweenAnimation where TTarget : UnityEngine.Object
    {
        public TValue from;
        public TValue to;
        public TTarget target;

        public abstract TValue current { get; set; }

        protected abstract TValue Lerp(TValue a, TValue b, float t);

        protected override void Interpolate(TweenPlayer player, float factor)
        {
            if (!target && typeof(Component).IsAssignableFrom(typeof(TTarget))) target = player.GetComponent(typeof(TTarget)) as TTarget;
            current = Lerp(from, to, factor);
        }
    }

    [Serializable]
    public abstract class TweenFloat<TTarget> : TweenFromTo<float, TTarget> where TTarget : UnityEngine.Object
    {
        protected override float Lerp(float a, float b, float t) => a + (b - a) * t;
    }

    [Serializable]
    public abstract class TweenVector2<TTarget> : TweenFromTo<Vector2, TTarget> where TTarget : UnityEngine.Object
    {
        protected override Vector2 Lerp(Vector2 a, Vector2 b, float t) => Vector2.LerpUnclamped(a, b, t);
    }

    [Serializable]
    public abstract class TweenVector3<TTarget> : TweenFromTo<Vector3, TTarget> where TTarget : UnityEngine.Object
    {
        protected override Vector3 Lerp(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
    }

    [Serializable]
    public abstract class TweenColor<TTarget> : TweenFromTo<Color, TTarget> where TTarget : UnityEngine.Object
    {
        protected override Color Lerp(Color a, Color b, float t) => Color.LerpUnclamped(a, b, t);
    }

    [Serializable]
    [TweenAnimation("Transform/Position", "Position")]
    public class TweenTransformPosition : TweenVector3<Transform>
    {
        public override Vector3 current
        {
            get => target ? target.position : default;
            set { if (target) target.position = value; }
        }
    }

    [Serializable]
    [TweenAnimation("Rect Transform/Anchored Position", "Anchored Position")]
    public class TweenRectTransformAnchoredPosition : TweenVector2<RectTransform>
    {
        public override Vector2 current
        {
            get => target ? target.anchoredPosition : default;
            set { if (target) target.anchoredPosition = value; }
        }
    }

    [Serializable]
    [TweenAnimation("Rendering/Canvas Group Alpha", "Canvas Group Alpha")]
    public class TweenCanvasGroupAlpha : TweenFloat<CanvasGroup>
    {
        public override float current
        {
            get => target ? target.alpha : 0f;
            set { if (target) target.alpha = value; }
        }
    }
}
