/*
 * Wraps a labelled TMP input field for the settings pages. Values are pushed in without raising
 * the field's change event, and the stored callback fires only when editing ends, with the final
 * text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs
{
    public class SettingElement_Input : MonoBehaviour
    {
        [SerializeField] private TMP_Text lableTxt;
        [SerializeField] private TMP_InputField inputField;
        /// <summary>
        /// Holds one callback; the three-argument SetData replaces it instead of adding to it.
        /// </summary>
        public Action<string> OnValueChanged;

        public string Value => inputField.text;

        private void Awake()
        {
            inputField.onEndEdit.AddListener(OnEndEdit);
        }

        private void OnEndEdit(string arg0)
        {
            OnValueChanged?.Invoke(arg0);
        }

        public void SetData(string title, string value)
        {
            if (lableTxt)
            {
                lableTxt.text = title;
            }

            // This overload keeps any callback already set.
            inputField.SetTextWithoutNotify(value);
        }

        public void SetData(string title, string value, Action<string> callback)
        {
            if (lableTxt)
            {
                lableTxt.text = title;
            }

            inputField.SetTextWithoutNotify(value);
            OnValueChanged = callback;
        }

        /// <summary>
        /// Updates only the text, leaving label and callback unchanged.
        /// </summary>
        public void SetData(string value)
        {
            inputField.SetTextWithoutNotify(value);
        }
    }
}
