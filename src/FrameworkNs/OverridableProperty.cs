using System;
using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// A value that owners can override for a while; OnValueChanged is raised with the new Value
    /// whenever it changes.
    /// </summary>
    public interface IOverridableProperty<T>
    {
        T Value { get; }

        event Action<T> OnValueChanged;

        /// <summary>
        /// Sets the value used while no override is registered.
        /// </summary>
        void CleanSetRawValue(T value);

        void RegisterOverride(object owner, T value);

        void UnregisterOverride(object owner);
    }

    /// <summary>
    /// One override is in force at a time: the one registered last that is still registered.
    /// </summary>
    public class OneOverridableProperty<T> : IOverridableProperty<T>
    {
        private readonly List<(object owner, T value)> overrides = new List<(object owner, T value)>();
        private T rawValue;

        public event Action<T> OnValueChanged;

        public OneOverridableProperty(T rawValue)
        {
            this.rawValue = rawValue;
        }

        public T Value => overrides.Count > 0 ? overrides[overrides.Count - 1].value : rawValue;

        public void CleanSetRawValue(T value)
        {
            Change(() => rawValue = value);
        }

        /// <summary>
        /// A new override of the same owner replaces its old one.
        /// </summary>
        public void RegisterOverride(object owner, T value)
        {
            Change(() =>
            {
                overrides.RemoveAll(o => o.owner == owner);
                overrides.Add((owner, value));
            });
        }

        public void UnregisterOverride(object owner)
        {
            Change(() => overrides.RemoveAll(o => o.owner == owner));
        }

        private void Change(Action change)
        {
            T old = Value;
            change();
            if (!EqualityComparer<T>.Default.Equals(old, Value))
            {
                OnValueChanged?.Invoke(Value);
            }
        }
    }
}
