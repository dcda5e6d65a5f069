using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// A value that modifiers of type TModifier change.
    /// </summary>
    public interface IProperty<TModifier, T>
    {
        T Value { get; }

        void RegisterModifier(TModifier modifier);

        bool UnregisterModifier(TModifier modifier);
    }

    /// <summary>
    /// A value with modifiers: Value is RawValue passed through each registered modifier in the
    /// order they were registered. A modifier registered twice counts twice. BufferdValue is the
    /// value as last worked out: when the raw value or the modifiers changed, or Value was read.
    /// </summary>
    public class Property<T> : IProperty<IPropertyModifier<T>, T>
    {
        private readonly List<IPropertyModifier<T>> modifiers = new List<IPropertyModifier<T>>();
        private T rawValue;

        public T RawValue
        {
            get => rawValue;
            set
            {
                rawValue = value;
                Refresh();
            }
        }

        public T BufferdValue { get; private set; }

        public T Value => Refresh();

        private T Refresh()
        {
            T value = rawValue;
            foreach (var modifier in modifiers)
            {
                value = modifier.ApplyModify(value);
            }
            BufferdValue = value;
            return value;
        }

        public void RegisterModifier(IPropertyModifier<T> modifier)
        {
            if (modifier != null)
            {
                modifiers.Add(modifier);
                Refresh();
            }
        }

        /// <summary>
        /// Removes one registration of the modifier; false when it was not registered.
        /// </summary>
        public bool UnregisterModifier(IPropertyModifier<T> modifier)
        {
            bool removed = modifiers.Remove(modifier);
            Refresh();
            return removed;
        }
    }
}
