/*
 * Runs an inline rename session on a TextMeshPro input field: StartRename focuses the field with
 * the current name, edits update the pending name, and ApplyRename or CancelRename close the
 * session and raise the matching event. The last committed name and the pending name are kept
 * apart so that cancel can restore the committed one and IsModify can compare the two.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class RenameWidget : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button applyNameBtn;
        [SerializeField] private Button cancelApplyNameBtn;
        private bool isRename;
        private string rawName;
        private string currentName;
        public Func<string, bool> OnValidate;
        public TMP_InputField InputField => inputField;
        public Button ApplyNameBtn => applyNameBtn;
        public Button CancelApplyNameBtn => cancelApplyNameBtn;
        public bool IsRename => isRename;

        /// <summary>
        /// True when the field text differs from the committed name and the two names are not both
        /// blank; for example, a committed "" with text "  " gives false.
        /// </summary>
        public bool IsModify => rawName != inputField.text && (!string.IsNullOrWhiteSpace(rawName) || !string.IsNullOrWhiteSpace(currentName));

        public event Action<string> OnApply;
        public event Action<string> OnErrorApply;
        public event Action<string> OnCancel;

        private void Awake()
        {
            inputField.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(string arg0)
        {
            currentName = arg0;
        }

        public void StartRename(string name)
        {
            if (isRename)
            {
                return;
            }

            rawName = name;
            // Set directly because SetTextWithoutNotify below does not raise onValueChanged.
            currentName = name;
            isRename = true;
            inputField.SetTextWithoutNotify(name);
            inputField.ActivateInputField();
        }

        public void CancelRename()
        {
            if (!isRename)
            {
                return;
            }

            isRename = false;
            currentName = rawName;
            inputField.SetTextWithoutNotify(rawName);
            inputField.DeactivateInputField();
            OnCancel?.Invoke(rawName);
        }

        public void ApplyRename()
        {
            if (!isRename)
            {
                return;
            }

            // A rejected name leaves the session and the field active so the user can correct it.
            if (OnValidate != null && !OnValidate(currentName))
            {
                OnErrorApply?.Invoke(currentName);
                return;
            }

            isRename = false;
            rawName = currentName;
            inputField.DeactivateInputField();
            OnApply?.Invoke(rawName);
        }
    }
}
