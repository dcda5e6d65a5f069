/*
 * Animates a number from its current value toward a target and reports each step to a float or int
 * callback. InitFloat or InitInt sets both values to the same number and stores the callback.
 * SetTarget then moves the target, and each Update asks the subclass's UpdateCurrentValue for the
 * new value using unscaled delta time. When key is set, SetTarget either adds the effect to
 * UIModule's changeNumberEffects list or snaps straight to the target when the change goes against
 * direction.
 */
using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [System.Serializable]
    public abstract class ChangeNumberEffect
    {
        public enum Direction
        {
            /// <summary>
            /// 双向，正方向向上
            /// </summary>
            Both = 0,
            /// <summary>
            /// 正方向向上
            /// </summary>
            Increase = 1,
            /// <summary>
            /// 负方向向下
            /// </summary>
            Decrease = -1
        }
        public event System.Action onReach;
        protected double target;
        [System.NonSerialized]
        protected double current;
        /// <summary>
        /// Seconds since the last SetTarget, read by the curve-driven subclasses.
        /// </summary>
        protected float time;

        [Tooltip("如果不是双向, 则只有一个方向有动画, 另一个方向直接赋值, 可用于经验条升级")]
        public Direction direction;

        private System.Action<float> onUpdateFloat;
        private System.Action<int> onUpdateInt;
        [Tooltip("配置后将自动更新")]
        public GameObject key;
        /// <summary>
        /// Uses exact equality, so a subclass must land exactly on target for the animation to end.
        /// </summary>
        public bool finished => current == target;

        public void InitFloat(float current, System.Action<float> onUpdate)
        {
            this.current = current;
            this.target = current;
            this.onUpdateFloat = onUpdate;
            onUpdate(current);
        }

        public void InitInt(int current, System.Action<int> onUpdate)
        {
            this.current = current;
            this.target = current;
            this.onUpdateInt = onUpdate;
            onUpdate(current);
        }

        /// <returns>是否动画走完, 如果完成请在合适的地方平滑设置为0</returns>
        public bool Update()
        {
            // Once finished, every further call invokes onReach again and returns true.
            if (finished)
            {
                this.onReach?.Invoke();
                return true;
            }
            float dt = Time.unscaledDeltaTime;
            time += dt;
            current = UpdateCurrentValue(dt);
            onUpdateFloat?.Invoke((float)current);
            // The int callback truncates toward zero, so 2.9 is reported as 2.
            onUpdateInt?.Invoke((int)current);
            return false;
        }

        protected abstract double UpdateCurrentValue(float dt);

        public virtual void SetTarget(float target)
        {
            this.target = target;
            time = 0;
            if (key && !finished)
            {
                // Both is 0, so the product is never negative and both directions animate. With
                // Increase (1), going from 10 to 5 gives -5, so the value snaps.
                if ((target - current) * (int)direction < 0)
                {
                    this.current = target;
                    onUpdateFloat?.Invoke((float)current);
                    onUpdateInt?.Invoke((int)current);
                }
                else
                {
                    // Removing first means a repeated SetTarget call leaves this effect in the
                    // list only once.
                    Module<UIModule>.Instance.changeNumberEffects.Remove(this);
                    Module<UIModule>.Instance.changeNumberEffects.Add(this);
                }
            }
        }
    }
}
