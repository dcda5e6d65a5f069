/*
 * Wraps a Slider that edits either a float or an integer, shows the value as text and re-runs
 * validation on every change. SetData and SetIntData configure the range and mode without raising
 * events. User drags go through ValueChanged, which raises only the event that matches the current
 * mode.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class SliderWidget : BaseWidget
    {
        /// <summary>
        /// Numeric format used in float mode: 3.14159 shows as 3.14, and 2 shows as 2.
        /// </summary>
        [SerializeField]
        private string displayFormat = "0.##";
        public event Action<float> OnValueChanged;
        public event Action<int> OnIntValueChanged;

        [SerializeField]
        private TMP_Text valueTxt;

        [SerializeField]
        private Slider slider;
        private float currentValue;
        private float minValue;
        private float maxValue;
        private bool isInt;

        public float CurrentValue => currentValue;

        /// <summary>
        /// Truncates toward zero: 2.7 gives 2, and -2.7 gives -2.
        /// </summary>
        public int CurrentIntValue => (int)currentValue;

        protected override void Awake()
        {
            base.Awake();
            if (slider)
            {
                slider.onValueChanged.AddListener(ValueChanged);
            }
        }

        /// <summary>
        /// In int mode only OnIntValueChanged fires, and in float mode only OnValueChanged, so
        /// subscribers must listen to the event for the mode set last.
        /// </summary>
        private void ValueChanged(float arg0)
        {
            currentValue = arg0;
            if (valueTxt)
            {
                valueTxt.text = isInt ? CurrentIntValue.ToString() : CurrentValue.ToString(displayFormat);
            }
            if (isInt)
            {
                OnIntValueChanged?.Invoke(CurrentIntValue);
            }
            else
            {
                OnValueChanged?.Invoke(CurrentValue);
            }
            UpdateState(true);
        }

        /// <summary>
        /// Any slider value counts as configured and valid.
        /// </summary>
        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = true;
            return true;
        }

        public void SetData(float value, float min, float max)
        {
            // The stored value is clamped; for example, value 12 with range 0..10 stores 10.
            currentValue = Mathf.Clamp(value, min, max);
            minValue = min;
            maxValue = max;
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = false;
            // SetValueWithoutNotify keeps programmatic setup from calling ValueChanged and raising
            // change events.
            slider.SetValueWithoutNotify(value);
            isInt = false;
            if (valueTxt)
            {
                valueTxt.text = isInt ? CurrentIntValue.ToString() : CurrentValue.ToString(displayFormat);
            }
            UpdateState(true);
        }

        public void SetIntData(int value, int min, int max)
        {
            currentValue = Mathf.Clamp(value, min, max);
            minValue = min;
            maxValue = max;
            slider.minValue = min;
            slider.maxValue = max;
            // Whole numbers make the slider snap to integers, so the int event receives exact
            // values.
            slider.wholeNumbers = true;
            slider.SetValueWithoutNotify(value);
            isInt = true;
            if (valueTxt)
            {
                valueTxt.text = isInt ? CurrentIntValue.ToString() : CurrentValue.ToString(displayFormat);
            }
            UpdateState(true);
        }
    }
}
