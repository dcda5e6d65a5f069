using System;

namespace FrameworkNs
{
    /// <summary>
    /// Changes the value of a Property it is registered with.
    /// </summary>
    public interface IPropertyModifier<T>
    {
        T ApplyModify(T value);
    }

    public abstract class FloatPropertyModifier : IPropertyModifier<float>
    {
        public abstract float ApplyModify(float value);
    }

    /// <summary>
    /// Adds a fixed amount.
    /// </summary>
    public class PlusFloatPropertyModifier : FloatPropertyModifier
    {
        public float Value;

        public PlusFloatPropertyModifier()
        {
        }

        public PlusFloatPropertyModifier(float value)
        {
            Value = value;
        }

        public override float ApplyModify(float value)
        {
            return value + Value;
        }
    }

    /// <summary>
    /// Adds, subtracts, multiplies or divides by Value (Addition is Add, mutile is Multiply).
    /// Dividing by 0 leaves the value unchanged.
    /// </summary>
    [Serializable]
    public class MathFloatPropertyModifier : FloatPropertyModifier
    {
        public enum MathType
        {
            Add,
            Subtract,
            Multiply,
            Divide,
            Addition = Add,
            mutile = Multiply,
        }

        public MathType Type;
        public float Value;

        public override float ApplyModify(float value)
        {
            switch (Type)
            {
                case MathType.Add:
                    return value + Value;
                case MathType.Subtract:
                    return value - Value;
                case MathType.Multiply:
                    return value * Value;
                case MathType.Divide:
                    return Value == 0f ? value : value / Value;
                default:
                    return value;
            }
        }
    }

    /// <summary>
    /// MathFloatPropertyModifier for int values; a division rounds toward zero.
    /// </summary>
    [Serializable]
    public class MathIntPropertyModifier : IPropertyModifier<int>
    {
        public enum MathType
        {
            Add,
            Subtract,
            Multiply,
            Divide,
            Addition = Add,
        }

        public MathType Type;
        // A float, as callers set it from float effect values; results round toward zero.
        public float Value;

        public int ApplyModify(int value)
        {
            switch (Type)
            {
                case MathType.Add:
                    return (int)(value + Value);
                case MathType.Subtract:
                    return (int)(value - Value);
                case MathType.Multiply:
                    return (int)(value * Value);
                case MathType.Divide:
                    return Value == 0 ? value : (int)(value / Value);
                default:
                    return value;
            }
        }
    }
}
