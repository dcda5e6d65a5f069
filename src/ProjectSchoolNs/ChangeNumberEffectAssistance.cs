/*
 * Concrete ChangeNumberEffect strategies: fixed duration, fixed speed, speed read from a curve
 * over elapsed time, and progress read from a curve over normalised time. The first three pass a
 * per-frame step of absolute speed times dt to Helpers.MoveTowards. The last one interpolates from
 * the value captured at SetTarget.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public class ChangeNumberByTime : ChangeNumberEffect
    {
        public float duration = 1;
        private double speed = 0;

        protected override double UpdateCurrentValue(float dt)
        {
            return Helpers.MoveTowards(current, target, System.Math.Abs(speed) * dt);
        }

        public override void SetTarget(float target)
        {
            base.SetTarget(target);
            // Computed after base.SetTarget, so a snapped change gives speed 0. Going from 0 to 10
            // with duration 1 gives 10 per second.
            this.speed = (target - current) / duration;
        }
    }

    [Serializable]
    public class ChangeNumberBySpeed : ChangeNumberEffect
    {
        public float speed;

        protected override double UpdateCurrentValue(float dt)
        {
            if (double.IsNaN(current) || double.IsNaN(target))
            {
                // A NaN current or target resets the value to 0.
                return 0;
            }
            return Helpers.MoveTowards(current, target, System.Math.Abs(speed) * dt);
        }
    }

    [Serializable]
    public class ChangeNumberBySpeedCurve : ChangeNumberEffect
    {

        public AnimationCurve curve;

        protected override double UpdateCurrentValue(float dt)
        {
            float speed = curve.Evaluate(time);
            return Helpers.MoveTowards(current, target, System.Math.Abs(speed) * dt);
        }

    }

    [Serializable]
    public class ChangeNumberByProgressCurve : ChangeNumberEffect
    {
        public float duration = 1;

        public AnimationCurve curve;

        double start;

        public override void SetTarget(float target)
        {
            base.SetTarget(target);
            start = current;
        }
        protected override double UpdateCurrentValue(float dt)
        {
            var vv = curve.Evaluate(time / duration);

            // The clamp keeps an overshooting curve between start and target. With start 0, target
            // 100 and curve value 0.5, the result is 50.
            return start + (target - start) * (Mathf.Clamp01(vv));
        }

    }



}
