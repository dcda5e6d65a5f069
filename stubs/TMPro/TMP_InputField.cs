// Stand-in for TextMesh Pro: TMPro.TMP_InputField (text set from code is validated by content type, focus, value/submit/end-edit/select events).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; SetText(m_Text, false); } }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        [field: NonSerialized] public OnValidateInput onValidateInput { get; set; }
        [field: NonSerialized] public bool isFocused { get; private set; }

        /// <summary>
        /// This stub reads no key input: the text changes only through this setter,
        /// SetTextWithoutNotify or contentType, so typing in the field does nothing, unlike
        /// TextMesh Pro.
        /// </summary>
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Each character goes through onValidateInput, or else the content type's rule; then the limit applies.</summary>
        protected virtual void SetText(string value, bool sendCallback)
        {
            value ??= "";
            string result = value;
            if (onValidateInput != null || m_ContentType != ContentType.Standard)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in value)
                {
                    char r = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, c) : Validate(sb.ToString(), c);
                    if (r != '\0') sb.Append(r);
                }
                result = sb.ToString();
            }
            if (m_CharacterLimit > 0 && result.Length > m_CharacterLimit) result = result.Substring(0, m_CharacterLimit);
            if (m_Text == result) { UpdateLabel(); return; }
            m_Text = result;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        char Validate(string text, char c)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                case ContentType.Pin:
                    return char.IsDigit(c) || (c == '-' && text.Length == 0 && m_ContentType == ContentType.IntegerNumber) ? c : '\0';
                case ContentType.DecimalNumber:
                    if (char.IsDigit(c)) return c;
                    if (c == '-' && text.Length == 0) return c;
                    return (c == '.' || c == ',') && text.IndexOf('.') < 0 ? '.' : '\0';
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c) ? c : '\0';
                default:
                    return c;
            }
        }

        /// <summary>The text component shows the text (masked for passwords), the placeholder only when it is empty.</summary>
        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            // Focus is taken at once, with no caret, selection or on-screen keyboard. TextMesh Pro
            // defers activation to its next update and then shows the caret.
            isFocused = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
            eventData?.Use();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            isFocused = false;
            base.OnDisable();
        }
    }
}
