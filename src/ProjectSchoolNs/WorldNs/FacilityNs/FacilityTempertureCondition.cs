using System;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// Temperature condition graded in steps; the current step is the last one whose limit the
    /// facility's temperature has gone beyond, and its behaviour is given to the characters inside.
    /// </summary>
    public abstract class FacilityTempertureCondition : FacilityOpenConditions
    {
        [Serializable]
        public struct Step
        {
            public float temperature;
            public int behaviour;
        }

        /// <summary>
        /// Ordered from the mildest limit to the harshest.
        /// </summary>
        public Step[] steps;

        /// <summary>
        /// Default (behaviour 0) while no limit is passed.
        /// </summary>
        public Step currentStep
        {
            get
            {
                Step result = default;
                if (steps == null || currentFacility == null)
                {
                    return result;
                }

                foreach (var step in steps)
                {
                    if (IsBeyond(currentFacility.Temperature, step.temperature))
                    {
                        result = step;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Whether the temperature is past the limit: above it when too hot, below it when too cold.
        /// </summary>
        protected abstract bool IsBeyond(float temperature, float limit);
    }
}
