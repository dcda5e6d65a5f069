// Stand-in for the DOTween add-on: DG.Tweening (tweens advanced once a frame by a hidden runner to their end value, then their callbacks).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        internal Action<float> apply;       // sets the value at eased progress 0..1
        internal float duration, delay, elapsed;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, playing = true, active = true;
        public TweenCallback onComplete, onUpdate, onKill;

        public bool IsActive() => active;
        public bool IsPlaying() => active && playing;
        public void Play() => playing = true;
        public void Pause() => playing = false;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) { Complete(); return; }
            active = false;
            onKill?.Invoke();
        }

        /// <summary>Jumps to the end value and ends, calling OnComplete.</summary>
        public void Complete()
        {
            if (!active) return;
            apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
            active = false;
            onComplete?.Invoke();
            onKill?.Invoke();
        }

        internal void Step(float dt)
        {
            if (!playing) return;
            if (delay > 0f) { delay -= dt; if (delay > 0f) return; dt = -delay; delay = 0f; }
            elapsed += dt;
            while (duration > 0f && elapsed >= duration && (loops < 0 || loopsDone + 1 < loops)) { elapsed -= duration; loopsDone++; }
            float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
            if (loopType == LoopType.Yoyo && loopsDone % 2 == 1) t = 1f - t;
            apply(Eased(t));
            onUpdate?.Invoke();
            if (elapsed >= duration && loops >= 0 && loopsDone + 1 >= loops)
            {
                active = false;
                onComplete?.Invoke();
                onKill?.Invoke();
            }
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                default: return t;
            }
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Runner runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = getter();
            return Add(new Tweener { apply = t => setter(start + (endValue - start) * t), duration = duration });
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray()) if (t.active) { t.Kill(complete); n++; }
            return n;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            tweens.Add(tween);
            return tween;
        }

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray())
                {
                    if (t.active) t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                    if (!t.active) tweens.Remove(t);
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }
}
