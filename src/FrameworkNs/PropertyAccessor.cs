/*
 * Puts a getter and a setter delegate behind one object, so code can read and write a value kept
 * elsewhere without knowing where it is; Get, Set and Value all call the delegates each time, with
 * nothing cached.
 */
using System;

namespace FrameworkNs
{
    /// <summary>
    /// Reads and writes one value somewhere else.
    /// </summary>
    public interface IPropertyAccessor<T>
    {
        T Get();

        void Set(T value);

        T Value { get; set; }
    }

    public class PropertyAccessor<T> : IPropertyAccessor<T>
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;

        public PropertyAccessor(Func<T> getter, Action<T> setter)
        {
            this.getter = getter;
            this.setter = setter;
        }

        public T Get()
        {
            return getter();
        }

        public void Set(T value)
        {
            setter(value);
        }

        public T Value
        {
            get => getter();
            set => setter(value);
        }
    }
}
