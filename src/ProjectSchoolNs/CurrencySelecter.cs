/*
 * Dialog for choosing an integer within a range through a QuantityBar: Apply passes the chosen
 * value to onApply and closes the panel, and Cancel closes it without calling back.
 */
using ProjectSchoolNs.UINs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class CurrencySelecter : UIPanelBase
    {
        public QuantityBar pointHander;
        public Button apply;
        public Button cancel;
        public int minValue = 0;
        public int maxValue;
        public int current;
        public Image icon;
        public TextMeshProUGUI title;
        /// <summary>
        /// Not set by SetData; callers assign it, and it keeps its value across SetData calls.
        /// </summary>
        public Action<int> onApply;
        public void SetData(string title, Sprite icon, int minValue = 0, int maxValue = 1, int currentValue = 0)
        {
            this.title.text = title;
            this.icon.sprite = icon;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.current = currentValue;
            // The bar gets the range as a callback, so it reads minValue and maxValue each time it
            // asks.
            pointHander.SetData(currentValue, OnValueChanged, GetMinMaxValue);
            // Listeners are replaced on each SetData call so each is registered once.
            apply.onClick.RemoveListener(Apply);
            apply.onClick.AddListener(Apply);
            cancel.onClick.RemoveListener(Cancel);
            cancel.onClick.AddListener(Cancel);
        }

        private void Cancel()
        {
            UI_Main.Instance.PopState(this);
        }

        void Apply()
        {
            onApply?.Invoke(current);
            UI_Main.Instance.PopState(this);
        }

        Vector2Int GetMinMaxValue()
        {
            return new Vector2Int(minValue, maxValue);
        }

        /// <summary>
        /// Tracks the bar so Apply reports the last chosen value.
        /// </summary>
        void OnValueChanged(int count)
        {
            current = count;
        }
    }
}
