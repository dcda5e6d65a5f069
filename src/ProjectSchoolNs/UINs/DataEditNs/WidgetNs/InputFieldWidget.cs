/*
 * Wraps a TMP text field and reports its text. Typing raises OnValueChanged and re-evaluates the
 * widget state, while SetData fills the field silently; an optional validator decides validity.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class InputFieldWidget : BaseWidget
    {
        [SerializeField] private TMP_InputField inputField;

        private Func<string, bool> validator;

        public string Input => this.inputField.text;

        public event Action<string> OnValueChanged;

        protected override void Awake()
        {
            base.Awake();
            this.inputField.onValueChanged.AddListener(ValueChanged);
        }

        private void ValueChanged(string arg0)
        {
            OnValueChanged?.Invoke(arg0);
            UpdateState();
        }
        
        public void SetPlaceholder(string placeholder)
        {
            this.inputField.placeholder.GetComponent<TMP_Text>().text = placeholder;
        }
        
        public void SetValidator(Func<string, bool> validator)
        {
            this.validator = validator;
        }

        public void SetData(string input)
        {
            // SetTextWithoutNotify skips ValueChanged, so OnValueChanged does not fire here;
            // UpdateState is called directly instead.
            this.inputField.SetTextWithoutNotify(input);
            UpdateState();
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = !string.IsNullOrEmpty(this.inputField.text);
            // When a validator is set, its result replaces the non-empty test, so even empty text
            // can count as valid.
            return validator?.Invoke(this.inputField.text) ?? hasBeenConfigured;
        }
    }
}
