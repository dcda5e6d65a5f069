/*
 * Wraps a Toggle whose state is read straight from the control. SetData changes it silently, while
 * user clicks re-run validation first and then raise OnValueChanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class ToggleWidget : BaseWidget
    {
        public event Action<bool> OnValueChanged;

        [SerializeField]
        private Toggle toggle;

        public bool IsOn => toggle.isOn;

        protected override void Awake()
        {
            base.Awake();
            toggle.onValueChanged.AddListener(ValueChanged);
        }

        private void ValueChanged(bool arg0)
        {
            UpdateState(true);
            OnValueChanged?.Invoke(arg0);
        }

        public void SetData(bool isOn)
        {
            // The change goes through without notify, so loading saved data raises no change
            // event.
            toggle.SetIsOnWithoutNotify(isOn);
            UpdateState(true);
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = true;
            return true;
        }
    }
}
