/*
 * Two integer fields that edit a minimum and a maximum value, both held within shared limits. Each
 * field's change handler clamps values above the upper limit, stores the value and reports both
 * values through OnValueChanged. EndEdit raises a value below the lower limit once editing ends.
 * The SetData overloads set the limits and values without raising events.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class IntRangeInputWidget : BaseWidget
    {
        [SerializeField] private TMP_InputField minInputField;
        [SerializeField] private TMP_InputField maxInputField;

        /// <summary>
        /// Current values; minValue comes from the first field and maxValue from the second.
        /// </summary>
        private int minValue;
        private int maxValue;
        /// <summary>
        /// Bounds used for both fields. Each field is clamped against them on its own.
        /// </summary>
        private int minLimit;
        private int maxLimit;

        public event Action<IntRangeInputWidget, int, int> OnValueChanged;

        protected override void Awake()
        {
            base.Awake();
            this.minInputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            this.minInputField.onValueChanged.AddListener(OnMinValueChanged);
            this.maxInputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            this.maxInputField.onValueChanged.AddListener(OnMaxValueChanged);
            // Each field gets its own lambda so that EndEdit can write back to the field that
            // finished editing.
            this.minInputField.onEndEdit.AddListener(arg0 => EndEdit(this.minInputField, arg0));
            this.maxInputField.onEndEdit.AddListener(arg0 => EndEdit(this.maxInputField, arg0));
        }

        /// <summary>
        /// Both fields use the same lower limit. Assigning text here triggers the matching change
        /// handler, which then stores and reports the raised value.
        /// </summary>
        private void EndEdit(TMP_InputField inputField, string arg0)
        {
            if (int.TryParse(arg0, out var v) && v < minLimit)
            {
                inputField.text = minLimit.ToString();
            }
        }

        private void OnMinValueChanged(string arg0)
        {
            if (int.TryParse(arg0, out var newMinValue))
            {
                // Out-of-range input is clamped and written back silently. For example, with
                // limits 0..10, typing 25 shows 10. Values below the lower limit may still be
                // partially typed, so they are raised to it when editing ends.
                if (newMinValue < minLimit)
                {
                    return;
                }
                if (newMinValue > maxLimit || newMinValue < minLimit)
                {
                    newMinValue = Math.Clamp(newMinValue, minLimit, maxLimit);
                    this.minInputField.SetTextWithoutNotify(newMinValue.ToString());
                }

                // Skips reporting when the value has not changed, for example when 25 is clamped
                // to 10 while 10 is already stored.
                if(minValue == newMinValue) return;

                minValue = newMinValue;
                // Both values are sent on every change, so listeners need not track which field
                // changed.
                OnValueChanged?.Invoke(this, minValue, maxValue);
                UpdateState();
            }
            else
            {
                // Unparseable text, such as an empty field, is shown as "0" without notification;
                // minValue stays as it was.
                this.minInputField.SetTextWithoutNotify("0");
            }
        }
        
        /// <summary>
        /// Same steps as OnMinValueChanged, applied to the second field and maxValue.
        /// </summary>
        private void OnMaxValueChanged(string arg0)
        {
            if (int.TryParse(arg0, out var newMaxValue))
            {
                if (newMaxValue < minLimit)
                {
                    return;
                }
                if (newMaxValue > maxLimit || newMaxValue < minLimit)
                {
                    newMaxValue = Math.Clamp(newMaxValue, minLimit, maxLimit);
                    this.maxInputField.SetTextWithoutNotify(newMaxValue.ToString());
                }

                if(maxValue == newMaxValue) return;

                maxValue = newMaxValue;
                OnValueChanged?.Invoke(this, minValue, maxValue);
                UpdateState();
            }
            else
            {
                this.maxInputField.SetTextWithoutNotify("0");
            }
        }
        
        public void SetPlaceholder(string minPlaceholder, string maxPlaceholder)
        {
            if (this.minInputField.placeholder)
            {
                this.minInputField.placeholder.GetComponent<TMP_Text>().text = minPlaceholder;
            }

            if (this.maxInputField.placeholder)
            {
                this.maxInputField.placeholder.GetComponent<TMP_Text>().text = maxPlaceholder;
            }
        }

        /// <summary>
        /// Removes the limits, so both values are accepted unchanged.
        /// </summary>
        public void SetData(int minValue, int maxValue)
        {
            minLimit = int.MinValue;
            maxLimit = int.MaxValue;
            this.minValue = Math.Clamp(minValue, minLimit, maxLimit);
            this.maxValue = Math.Clamp(maxValue, minLimit, maxLimit);
            this.minInputField.SetTextWithoutNotify(minValue.ToString());
            this.maxInputField.SetTextWithoutNotify(maxValue.ToString());
            UpdateState();
        }

        public void SetData(int minValue, int maxValue, int minLimit, int maxLimit)
        {
            this.minLimit = minLimit;
            this.maxLimit = maxLimit;
            this.minValue = Math.Clamp(minValue, minLimit, maxLimit);
            this.maxValue = Math.Clamp(maxValue, minLimit, maxLimit);
            this.minInputField.SetTextWithoutNotify(this.minValue.ToString());
            this.maxInputField.SetTextWithoutNotify(this.maxValue.ToString());
            UpdateState();
        }

        /// <summary>
        /// valueLimit.x is the lower limit and valueLimit.y the upper; value.x and value.y are the
        /// min and max values. For example, value (3, 12) with limits (0, 10) stores 3 and 10.
        /// </summary>
        public void SetData(Vector2Int value, Vector2Int valueLimit)
        {
            minLimit = valueLimit.x;
            maxLimit = valueLimit.y;
            minValue = Math.Clamp(value.x, minLimit, maxLimit);
            maxValue = Math.Clamp(value.y, minLimit, maxLimit);
            this.minInputField.SetTextWithoutNotify(minValue.ToString());
            this.maxInputField.SetTextWithoutNotify(maxValue.ToString());
            UpdateState();
        }
        
        public void SetData(Vector2Int value, int minLimit, int maxLimit)
        {
            this.minLimit = minLimit;
            this.maxLimit = maxLimit;
            minValue = Math.Clamp(value.x, minLimit, maxLimit);
            maxValue = Math.Clamp(value.y, minLimit, maxLimit);
            this.minInputField.SetTextWithoutNotify(minValue.ToString());
            this.maxInputField.SetTextWithoutNotify(maxValue.ToString());
            UpdateState();
        }

        /// <summary>
        /// Replaces every existing subscriber with this one handler.
        /// </summary>
        public void SetCallback(Action<IntRangeInputWidget, int, int> onValueChanged)
        {
            this.OnValueChanged = onValueChanged;
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Always valid and configured.
            hasBeenConfigured = true;
            return true;
        }
    }
}
