// Stand-in for the UnityExtensions Tween add-on: UnityExtensions.Tween.TweenPlayer (a player that advances over the frame loop and applies its animations).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityExtensions
{
    public enum TimeMode { Scale, Unscale, ScaleTime = Scale, UnscaleTime = Unscale }

    public static class TimeModeExtensions
    {
        // This frame's time step on the mode's clock.
        public static float GetUnitedDeltaTime(this TimeMode mode) => mode == TimeMode.Unscale ? Time.unscaledDeltaTime : Time.deltaTime;
    }
}

namespace UnityExtensions.Tween
{
    public enum PlayDirection { Forward, Back }

    public enum WrapMode { Clamp, Loop }

    public enum ArrivedAction { AlwaysStopOnArrived, KeepEnabled }

    [AttributeUsage(AttributeTargets.Class)]
    public class TweenAnimationAttribute : Attribute
    {
        public readonly string menu, name;

        public TweenAnimationAttribute(string menu, string name)
        {
            this.menu = menu;
            this.name = name;
        }
    }

    // While enabled, moves normalizedTime towards the end of its direction each frame and samples every animation.
    public class TweenPlayer : MonoBehaviour
    {
        public string _tweenPlayerName;
        public float duration = 1f;
        public TimeMode timeMode = TimeMode.Scale;
        public WrapMode wrapMode = WrapMode.Clamp;
        public ArrivedAction arrivedAction = ArrivedAction.AlwaysStopOnArrived;
        public UnityEvent _onForwardArrived = new UnityEvent();
        public UnityEvent _onBackArrived = new UnityEvent();
        [SerializeReference] public List<TweenAnimation> _animations = new List<TweenAnimation>();

        [NonSerialized] float _normalizedTime;

        public PlayDirection direction { get; set; } = PlayDirection.Forward;

        [field: NonSerialized] public event UnityAction onForwardArrived;
        [field: NonSerialized] public event UnityAction onBackArrived;

        public float normalizedTime
        {
            get => _normalizedTime;
            set => Sample(value);
        }

        public void SetForwardDirection() => direction = PlayDirection.Forward;

        public void SetBackDirection() => direction = PlayDirection.Back;

        public void SetForwardDirectionAndEnabled()
        {
            direction = PlayDirection.Forward;
            enabled = true;
        }

        public void SetBackDirectionAndEnabled()
        {
            direction = PlayDirection.Back;
            enabled = true;
        }

        // Applies every enabled animation at the given normalized time.
        public void Sample(float normalizedTime)
        {
            _normalizedTime = Mathf.Clamp01(normalizedTime);
            foreach (var a in _animations)
            {
                if (a != null && a.enabled) a.Sample(this, _normalizedTime);
            }
        }

        public T AddAnimation<T>() where T : TweenAnimation, new()
        {
            var a = new T();
            _animations.Add(a);
            return a;
        }

        public T GetAnimation<T>() where T : TweenAnimation
        {
            foreach (var a in _animations)
            {
                if (a is T t) return t;
            }
            return null;
        }

        void Update()
        {
            float dt = timeMode.GetUnitedDeltaTime();
            float step = duration > 0f ? dt / duration : 1f;
            bool forward = direction == PlayDirection.Forward;
            // Kept enabled at its end, a clamped tween has arrived already and waits.
            if (wrapMode == WrapMode.Clamp && arrivedAction == ArrivedAction.KeepEnabled && _normalizedTime == (forward ? 1f : 0f)) return;
            float t = _normalizedTime + (forward ? step : -step);
            if (t < 1f && t > 0f)
            {
                Sample(t);
                return;
            }
            if (wrapMode == WrapMode.Loop)
            {
                Sample(forward ? t - 1f : t + 1f);
            }
            else
            {
                Sample(forward ? 1f : 0f);
                if (arrivedAction != ArrivedAction.KeepEnabled) enabled = false;
            }
            if (forward)
            {
                _onForwardArrived?.Invoke();
                onForwardArrived?.Invoke();
            }
            else
            {
                _onBackArrived?.Invoke();
                onBackArrived?.Invoke();
            }
        }
    }
}
