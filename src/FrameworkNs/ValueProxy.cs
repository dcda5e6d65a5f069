using System;

namespace FrameworkNs
{
    /// <summary>
    /// Stands for a value kept elsewhere: reading and writing Value go to the owner of the value.
    /// </summary>
    public interface IValueProxy<T>
    {
        T Value { get; set; }
    }

    public class CommonValueProxy<T> : IValueProxy<T>
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;

        public CommonValueProxy(Func<T> getter, Action<T> setter)
        {
            this.getter = getter;
            this.setter = setter;
        }

        public T Value
        {
            get => getter();
            set => setter(value);
        }
    }
}
