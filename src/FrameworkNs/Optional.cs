using System;

namespace FrameworkNs
{
    /// <summary>
    /// A serializable value with a switch telling whether it is used.
    /// </summary>
    [Serializable]
    public struct Optional<T>
    {
        public bool Enable;
        public T Value;

        public Optional(T value)
            : this(true, value)
        {
        }

        public Optional(bool enable, T value)
        {
            Enable = enable;
            Value = value;
        }

        /// <summary>
        /// A bare value is a used one.
        /// </summary>
        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }
    }
}
