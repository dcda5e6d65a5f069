/*
 * Picks a speed multiplier from a fixed preset or a custom float, and GetSpeed turns the choice
 * into its numeric factor.
 */
using System;

namespace ProjectSchoolNs.TimeNs
{
    [Serializable]
    public struct SimulationSpeed
    {
        public SimulationSpeedType Type;
        public float CustomSpeed;

        public SimulationSpeed(SimulationSpeedType type)
        {
            // Zeroes every field first, so CustomSpeed is 0 when only a preset is given.
            this = default;
            Type = type;
        }

        public SimulationSpeed(float speed)
        {
            this = default;
            Type = SimulationSpeedType.Custom;
            CustomSpeed = speed;
        }

        /// <summary>
        /// An unrecognized Type yields 0, the same as NoSpeed.
        /// </summary>
        public float GetSpeed()
        {
            return Type switch
            {
                SimulationSpeedType.NoSpeed => 0,
                SimulationSpeedType.Normal => 1,
                SimulationSpeedType.Double => 2,
                SimulationSpeedType.Quadruple => 4,
                SimulationSpeedType.SlowDown => 0.7f,
                SimulationSpeedType.Custom => CustomSpeed,
                _ => 0
            };
        }

        /// <summary>
        /// Maps integer codes to presets, with 5 meaning SlowDown (0.7) rather than five times
        /// speed. Any other value, such as 3, becomes a Custom speed of 3.0.
        /// </summary>
        public static SimulationSpeed ConvertTo(int speed)
        {
            return speed switch
            {
                0 => new SimulationSpeed(SimulationSpeedType.NoSpeed),
                1 => new SimulationSpeed(SimulationSpeedType.Normal),
                2 => new SimulationSpeed(SimulationSpeedType.Double),
                4 => new SimulationSpeed(SimulationSpeedType.Quadruple),
                5 => new SimulationSpeed(SimulationSpeedType.SlowDown),
                _ => new SimulationSpeed(speed)
            };
        }

        public override string ToString()
        {
            return Type == SimulationSpeedType.Custom ? CustomSpeed.ToString() : Type.ToString();
        }
    }
}
