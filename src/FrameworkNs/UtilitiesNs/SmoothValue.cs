using System;
using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// A value that changes with the time it has been running: StartValue until StartInterval
    /// seconds, then moving linearly to TargetValue, reached at TargetInterval seconds. Reset
    /// starts the time over.
    /// </summary>
    [Serializable]
    public class SmoothValue
    {
        [SerializeField] private float startInterval;
        [SerializeField] private float targetInterval;
        [SerializeField] private float startValue;
        [SerializeField] private float targetValue;

        private float time;

        public float StartInterval { get => startInterval; set => startInterval = value; }

        public float TargetInterval { get => targetInterval; set => targetInterval = value; }

        public float StartValue { get => startValue; set => startValue = value; }

        public float TargetValue { get => targetValue; set => targetValue = value; }

        public SmoothValue()
        {
        }

        public SmoothValue(float startInterval, float targetInterval, float startValue, float targetValue)
        {
            this.startInterval = startInterval;
            this.targetInterval = targetInterval;
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public float Value
        {
            get
            {
                if (time <= startInterval)
                {
                    return startValue;
                }
                if (time >= targetInterval)
                {
                    return targetValue;
                }
                return Mathf.Lerp(startValue, targetValue, (time - startInterval) / (targetInterval - startInterval));
            }
        }

        /// <summary>
        /// Advances the time by deltaTime and returns the value.
        /// </summary>
        public float Update(float deltaTime)
        {
            time += deltaTime;
            return Value;
        }

        public void Reset()
        {
            time = 0f;
        }
    }
}
