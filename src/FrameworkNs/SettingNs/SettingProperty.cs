using System;
using System.Collections.Generic;

namespace FrameworkNs.SettingNs
{
    public delegate void SettingPropertyValueChanged<T>(T cur);

    /// <summary>
    /// One setting: RawValue is the value in effect, ModifyValue the edit shown in the settings
    /// window. Apply makes the edit the value and hands it to onApply (which stores it); Reset
    /// applies the default.
    /// </summary>
    public class SettingProperty<T> : ISettingProperty
    {
        private readonly T defaultValue;
        private readonly Action<T> onApply;
        private T rawValue;
        private T modifyValue;

        /// <summary>
        /// Raised when the edit changes.
        /// </summary>
        public event SettingPropertyValueChanged<T> OnModifyValueChanged;

        /// <summary>
        /// Raised when the value in effect changes.
        /// </summary>
        public event SettingPropertyValueChanged<T> OnRawValueChanged;

        /// <summary>
        /// The value is its own default until GetDefaultValue is set.
        /// </summary>
        public SettingProperty(T value) : this(value, value, null)
        {
        }

        public SettingProperty(T defaultValue, T value, Action<T> onApply = null)
        {
            this.defaultValue = defaultValue;
            this.onApply = onApply;
            rawValue = value;
            modifyValue = value;
        }

        /// <summary>
        /// Gives the value Reset goes back to, when set; otherwise the default from the
        /// constructor is used.
        /// </summary>
        public Func<T> GetDefaultValue { get; set; }

        public T RawValue => rawValue;

        public T ModifyValue => modifyValue;

        public void SetModifyValue(T value)
        {
            if (EqualityComparer<T>.Default.Equals(modifyValue, value))
            {
                return;
            }
            modifyValue = value;
            OnModifyValueChanged?.Invoke(value);
        }

        /// <summary>
        /// Adds the handler and calls it at once with the edit.
        /// </summary>
        public SettingProperty<T> AddModifyValueChangedCallbackAndInvokeOnce(SettingPropertyValueChanged<T> callback)
        {
            OnModifyValueChanged += callback;
            callback(modifyValue);
            return this;
        }

        public void RemoveModifyValueChangedCallbackAndInvokeOnce(SettingPropertyValueChanged<T> callback)
        {
            OnModifyValueChanged -= callback;
        }

        /// <summary>
        /// Adds the handler and calls it at once with the value.
        /// </summary>
        public SettingProperty<T> AddRawValueChangedCallbackAndInvokeOnce(SettingPropertyValueChanged<T> callback)
        {
            OnRawValueChanged += callback;
            callback(rawValue);
            return this;
        }

        public void Apply()
        {
            bool changed = !EqualityComparer<T>.Default.Equals(rawValue, modifyValue);
            rawValue = modifyValue;
            onApply?.Invoke(rawValue);
            if (changed)
            {
                OnRawValueChanged?.Invoke(rawValue);
            }
        }

        public void Revert()
        {
            SetModifyValue(rawValue);
        }

        /// <summary>
        /// The default becomes the edit and, applied, the value in effect.
        /// </summary>
        public void Reset()
        {
            SetModifyValue(GetDefaultValue != null ? GetDefaultValue() : defaultValue);
            Apply();
        }
    }
}
