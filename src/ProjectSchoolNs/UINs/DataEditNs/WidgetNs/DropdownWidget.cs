/*
 * Wraps a TextMeshPro dropdown over a typed option list: ElementOptionData pairs each value with
 * its label and icon, and DropdownWidget keeps the selected index, builds the dropdown options
 * from the list and maps the index back to a value. A change made by the user updates the index,
 * raises OnValueChanged and refreshes the widget state.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    [Serializable]
    public struct ElementOptionData<T>
    {
        public T Value;
        public string DisplayValue;
        public Sprite Sprite;

        /// <summary>
        /// Uses value.ToString() as the label, so it requires a non-null value.
        /// </summary>
        public ElementOptionData(T value)
        {
            Value = value;
            DisplayValue = value.ToString();
            Sprite = null;
        }

        public ElementOptionData(T value, string displayValue)
        {
            Value = value;
            DisplayValue = displayValue;
            Sprite = null;
        }

        public ElementOptionData(T value, string displayValue, Sprite icon)
        {
            Value = value;
            DisplayValue = displayValue;
            Sprite = icon;
        }
    }

    public sealed class DropdownWidget : BaseWidget
    {
        [SerializeField] private TMP_Dropdown dropdown;
        public event Action<DropdownWidget, int> OnValueChanged;

        private int currentSelectIndex;
        public int CurrentSelectIndex => currentSelectIndex;
        private IList elementOptionDatas;

        /// <summary>
        /// Returns default when the index is out of range or T differs from the option type given
        /// to SetData, e.g. options set as ElementOptionData&lt;int&gt; but read with T = string.
        /// </summary>
        public T GetCurrentSelectValue<T>()
        {
            if (currentSelectIndex >= 0 && currentSelectIndex < elementOptionDatas.Count)
            {
                if (elementOptionDatas is not IList<ElementOptionData<T>> list)
                {
                    return default;
                }
                return list[currentSelectIndex].Value;
            }
            return default;
        }

        protected override void Awake()
        {
            base.Awake();
            dropdown.onValueChanged.AddListener(ValueChanged);
        }

        private void ValueChanged(int arg0)
        {
            currentSelectIndex = arg0;
            OnValueChanged?.Invoke(this, arg0);
            UpdateState(true);
        }

        /// <summary>
        /// Replaces any existing subscribers rather than adding one.
        /// </summary>
        public void SetCallback(Action<DropdownWidget, int> onValueChanged)
        {
            OnValueChanged = onValueChanged;
        }
        
        /// <summary>
        /// 根据选中值设置Widget选中项
        /// </summary>
        /// <param name="currentSelect">当前选中值</param>
        /// <param name="optionDatas">选项数据集合</param>
        /// <typeparam name="T">类型</typeparam>
        public void SetDataByValue<T>(T currentSelect, IList<ElementOptionData<T>> optionDatas)
        {
            // The index stays -1 when no option equals currentSelect, which IsValid reports as not
            // configured; e.g. options 2, 4, 6 with value 4 select index 1.
            int index = -1;
            for (var i = 0; i < optionDatas.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(optionDatas[i].Value, currentSelect))
                {
                    index = i;
                    break;
                }
            }
            SetData(index, optionDatas);
        }

        public void SetData<T>(int currentSelect, IList<ElementOptionData<T>> optionDatas)
        {
            currentSelectIndex = currentSelect;
            // If the collection does not also implement non-generic IList, this becomes null and
            // IsValid reports not configured.
            elementOptionDatas = optionDatas as IList;
            dropdown.ClearOptions();
            var options = dropdown.options;
            for (int i = optionDatas.Count, j = 0; j < i; j++)
            {
                options.Add(new TMP_Dropdown.OptionData(optionDatas[j].DisplayValue, optionDatas[j].Sprite));
            }
            dropdown.RefreshShownValue();
            // Sets the shown selection without firing onValueChanged, so a programmatic change
            // raises no OnValueChanged.
            dropdown.SetValueWithoutNotify(currentSelect);
            UpdateState(true);
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            if (elementOptionDatas == null)
            {
                hasBeenConfigured = false;
                return false;
            }

            // Configured means some index is chosen; valid also needs that index inside the option
            // list.
            hasBeenConfigured = currentSelectIndex >= 0;
            return hasBeenConfigured && currentSelectIndex < elementOptionDatas.Count;
        }
    }
}
