/*
 * Single decimal input field that parses typed text into a float kept within an optional range,
 * raises OnValueChanged only when the stored value changes, and always reports itself valid and
 * configured.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class FloatInputFieldWidget : BaseWidget
    {
        [SerializeField] private TMP_InputField inputField;
        public event Action<FloatInputFieldWidget, float> OnValueChanged;

        private float value;
        private float min;
        private float max;
        public float Value => value;

        protected override void Awake()
        {
            base.Awake();
            inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
            inputField.onValueChanged.AddListener(ValueChanged);
            inputField.onEndEdit.AddListener(EndEdit);
        }

        private void EndEdit(string arg0)
        {
            // Assigning text, not SetTextWithoutNotify, fires onValueChanged, so ValueChanged then
            // stores the minimum and notifies listeners.
            if (float.TryParse(arg0, out float temValue) && temValue < min)
            {
                inputField.text = min.ToString();
            }
        }

        private void ValueChanged(string arg0)
        {
            if (float.TryParse(arg0, out float temValue))
            {
                // Out-of-range input is clamped and written back silently, e.g. with range 0..10
                // typing "15" shows "10" and stores 10. Values below the minimum may still be
                // partially typed, so they are raised to the minimum when editing ends.
                if (temValue < min)
                {
                    return;
                }
                if (temValue > max || temValue < min)
                {
                    temValue = Math.Clamp(temValue, min, max);
                    inputField.SetTextWithoutNotify(temValue.ToString());
                }

                // An unchanged value, e.g. retyping 5 as 5.0, raises no event.
                if (value == temValue)
                {
                    return;
                }
                value = temValue;
                OnValueChanged?.Invoke(this, temValue);
                UpdateState(true);
                return;
            }
            // Unparseable text, such as an emptied field, is replaced by 0 without notification
            // and the stored value is kept.
            inputField.SetTextWithoutNotify("0");
        }
        public void SetPlaceholder(string placeholder)
        {
            if(inputField.placeholder)inputField.placeholder.GetComponent<TMP_Text>().text = placeholder;
        }

        public void SetData(float value)
        {
            // Without a range the limits are the float extremes, so the clamp leaves the value as
            // given.
            min = float.MinValue;
            max = float.MaxValue;
            this.value = Math.Clamp(value, min, max);
            inputField.SetTextWithoutNotify(value.ToString());
            UpdateState(true);
        }

        public void SetData(float value, float min, float max)
        {
            // Math.Clamp throws if min is greater than max, so the range must be ordered.
            this.min = min;
            this.max = max;
            this.value = Math.Clamp(value, min, max);
            inputField.SetTextWithoutNotify(value.ToString());
            UpdateState(true);
        }
        /// <summary>
        /// Replaces all existing subscribers.
        /// </summary>
        public void SetCallback(Action<FloatInputFieldWidget, float> onValueChanged)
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
