/*
 * Pair of decimal input fields editing a lower and an upper float value against shared limits.
 * Each field parses and clamps its own text, and any change to either stored value raises
 * OnValueChanged with both values and refreshes the widget state. The widget always reports itself
 * valid and configured.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class FloatRangeInputWidget : BaseWidget
    {
        [SerializeField] private TMP_InputField minInputField;
        [SerializeField] private TMP_InputField maxInputField;
        public event Action<FloatRangeInputWidget, float, float> OnValueChanged;

        private float minValue;
        private float maxValue;
        private float minLimit;
        /// <summary>
        /// Shared by both fields; each value is checked only against these limits, not against the
        /// other value.
        /// </summary>
        private float maxLimit;

        protected override void Awake()
        {
            base.Awake();
            minInputField.contentType = TMP_InputField.ContentType.DecimalNumber;
            minInputField.onValueChanged.AddListener(OnMinValueChanged);
            maxInputField.contentType = TMP_InputField.ContentType.DecimalNumber;
            maxInputField.onValueChanged.AddListener(OnMaxValueChanged);
            // Both fields use the same EndEdit, which raises a value below minLimit up to it.
            minInputField.onEndEdit.AddListener(arg0 => EndEdit(minInputField, arg0));
            maxInputField.onEndEdit.AddListener(arg0 => EndEdit(maxInputField, arg0));
        }

        /// <summary>
        /// Values below the lower limit may still be partially typed, so they are raised to it
        /// when editing ends.
        /// </summary>
        private void EndEdit(TMP_InputField inputField, string arg0)
        {
            if (float.TryParse(arg0, out float temValue) && temValue < minLimit)
            {
                // Assigning text fires onValueChanged on that field, so its handler stores the
                // raised value and notifies listeners.
                inputField.text = minLimit.ToString();
            }
        }

        private void OnMinValueChanged(string arg0)
        {
            if (float.TryParse(arg0, out float temValue))
            {
                if (temValue < minLimit)
                {
                    return;
                }
                // Above the upper limit the text is clamped and rewritten silently, e.g. with
                // limits 0..100 a typed 150 becomes 100.
                if (temValue > maxLimit || temValue < minLimit)
                {
                    temValue = Math.Clamp(temValue, minLimit, maxLimit);
                    minInputField.SetTextWithoutNotify(temValue.ToString());
                }

                // No event when the parsed value equals the stored one.
                if (minValue == temValue)
                {
                    return;
                }

                minValue = temValue;
                OnValueChanged?.Invoke(this, minValue, maxValue);
                UpdateState(true);
                return;
            }

            // Unparseable text resets the field to 0 silently, leaving minValue as it was.
            minInputField.SetTextWithoutNotify("0");
        }

        private void OnMaxValueChanged(string arg0)
        {
            if (float.TryParse(arg0, out float temValue))
            {
                if (temValue < minLimit)
                {
                    return;
                }
                if (temValue > maxLimit || temValue < minLimit)
                {
                    temValue = Math.Clamp(temValue, minLimit, maxLimit);
                    maxInputField.SetTextWithoutNotify(temValue.ToString());
                }

                if (maxValue == temValue)
                {
                    return;
                }

                maxValue = temValue;
                OnValueChanged?.Invoke(this, minValue, maxValue);
                UpdateState(true);
                return;
            }

            // Same rule for the upper field: unparseable text shows 0 and maxValue is kept.
            maxInputField.SetTextWithoutNotify("0");
        }
        public void SetPlaceholder(string minPlaceholder,string maxPlaceholder)
        {
            if(minInputField.placeholder)minInputField.placeholder.GetComponent<TMP_Text>().text = minPlaceholder;
            if(maxInputField.placeholder)maxInputField.placeholder.GetComponent<TMP_Text>().text = maxPlaceholder;
        }
        /// <summary>
        /// The integer arguments convert to float; without limits the float extremes make the
        /// clamps leave the values unchanged.
        /// </summary>
        public void SetData(int minValue, int maxValue)
        {
            minLimit = float.MinValue;
            maxLimit = float.MaxValue;
            this.minValue = Math.Clamp(minValue, minLimit, maxLimit);
            this.maxValue = Math.Clamp(maxValue, minLimit, maxLimit);
            minInputField.SetTextWithoutNotify(minValue.ToString());
            maxInputField.SetTextWithoutNotify(maxValue.ToString());
            UpdateState(true);
        }

        public void SetData(int minValue, int maxValue, int minLimit, int maxLimit)
        {
            // Math.Clamp throws when minLimit exceeds maxLimit, so callers must pass an ordered
            // range.
            this.minLimit = minLimit;
            this.maxLimit = maxLimit;
            this.minValue = Math.Clamp(minValue, minLimit, maxLimit);
            this.maxValue = Math.Clamp(maxValue, minLimit, maxLimit);
            minInputField.SetTextWithoutNotify(minValue.ToString());
            maxInputField.SetTextWithoutNotify(maxValue.ToString());
            UpdateState(true);
        }

        /// <summary>
        /// Replaces any previous subscribers.
        /// </summary>
        public void SetCallback(Action<FloatRangeInputWidget, float, float> onValueChanged)
        {
            OnValueChanged = onValueChanged;
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = true;
            return true;
        }
    }
}
