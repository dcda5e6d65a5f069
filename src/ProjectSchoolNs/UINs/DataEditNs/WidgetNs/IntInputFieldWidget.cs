/*
 * An integer entry field kept within a min..max range. Typing goes through ValueChanged, which
 * clamps values above the maximum, stores the number and raises OnValueChanged. EndEdit then
 * raises a value below the minimum once editing ends. SetData sets the limits and shows the value
 * without raising events.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class IntInputFieldWidget : BaseWidget
    {
        [SerializeField] private TMP_InputField inputField;
        private int value;
        private int min;
        private int max;
        public int Value => value;

        public event Action<IntInputFieldWidget, int> OnValueChanged;

        protected override void Awake()
        {
            base.Awake();
            this.inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            this.inputField.onValueChanged.AddListener(ValueChanged);
            this.inputField.onEndEdit.AddListener(EndEdit);
        }

        /// <summary>
        /// Assigning text here, rather than calling SetTextWithoutNotify, runs ValueChanged again,
        /// so the raised minimum is stored and reported.
        /// </summary>
        private void EndEdit(string arg0)
        {
            if (int.TryParse(arg0, out var v) && v < min)
            {
                this.inputField.text = min.ToString();
            }
        }

        private void ValueChanged(string arg0)
        {
            if (int.TryParse(arg0, out var v))
            {
                // For example, with min 1 and max 5, typing 9 stores 5 and rewrites the text to
                // "5". Values below the minimum may still be partially typed, so they are raised
                // to the minimum when editing ends.
                if (v < min)
                {
                    return;
                }
                if (v > max || v < min)
                {
                    v = Math.Clamp(v, min, max);
                    this.inputField.SetTextWithoutNotify(v.ToString());
                }

                // Repeated or clamped-to-same values raise no event.
                if(value == v) return;

                value = v;
                OnValueChanged?.Invoke(this, v);
                UpdateState();
            }
            else
            {
                // Text that does not parse, such as an empty field, is replaced by "0" silently.
                // The stored value is not changed.
                this.inputField.SetTextWithoutNotify("0");
            }
        }
        
        public void SetPlaceholder(string placeholder)
        {
            if (this.inputField.placeholder)
            {
                this.inputField.placeholder.GetComponent<TMP_Text>().text = placeholder;
            }
        }

        public void SetData(int value)
        {
            // This overload drops any earlier limits, so every int is accepted.
            min = int.MinValue;
            max = int.MaxValue;
            this.value = Math.Clamp(value, min, max);
            // Shows the argument as passed; it equals the stored value because clamping to the
            // full int range changes nothing.
            this.inputField.SetTextWithoutNotify(value.ToString());
            UpdateState();
        }

        public void SetData(int value, int min, int max)
        {
            this.min = min;
            this.max = max;
            this.value = Math.Clamp(value, min, max);
            this.inputField.SetTextWithoutNotify(this.value.ToString());
            UpdateState();
        }

        public void SetCallback(Action<IntInputFieldWidget, int> onValueChanged)
        {
            // Assigning replaces every handler that was already subscribed.
            this.OnValueChanged = onValueChanged;
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Always reports a valid, configured state.
            hasBeenConfigured = true;
            return true;
        }
    }
}
