/*
 * Presents a list of typed options in a horizontal switch and reports the chosen index. The option
 * list is stored untyped so the class needs no type parameter, and GetCurrentSelectValue recovers
 * a value by testing the stored list against the requested element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class SwitchWidget : BaseWidget
    {
        public event Action<int> OnValueChanged;

        public int CurrentSelectIndex => currentSelectIndex;

        private int currentSelectIndex;

        /// <summary>
        /// Returns default when the index is outside the list, or when T differs from the type used
        /// in SetData, because the type test on the stored list then fails.
        /// </summary>
        public T GetCurrentSelectValue<T>()
        {
            if (currentSelectIndex >= 0 && currentSelectIndex < elementOptionDatas.Count)
            {
                if (elementOptionDatas is IList<ElementOptionData<T>> list)
                {
                    return list[currentSelectIndex].Value;
                }
                return default;
            }
            return default;
        }

        private IList elementOptionDatas;

        [SerializeField]
        private CommonUIHorizontalSwitch switchElement;

        protected override void Awake()
        {
            base.Awake();
            switchElement.onValueChanged.AddListener(ValueChanged);
        }

        private void ValueChanged(int arg0)
        {
            // The index is recorded before the event fires, so handlers reading CurrentSelectIndex
            // see the new value.
            currentSelectIndex = arg0;
            OnValueChanged?.Invoke(arg0);
            UpdateState(true);
        }

        public void SetDataByValue<T>(T currentSelect, IList<ElementOptionData<T>> optionDatas)
        {
            // Picks the first option whose Value matches under the default equality comparer,
            // falling back to index 0: with values A, B, C, selecting B gives 1 and selecting D
            // gives 0.
            int index = -1;
            for (int i = 0; i < optionDatas.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(optionDatas[i].Value, currentSelect))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                index = 0;
            }
            SetData(index, optionDatas);
        }


        public void SetData<T>(int currentSelect, IList<ElementOptionData<T>> optionDatas)
        {
            elementOptionDatas = optionDatas as IList;
            // Only the display strings reach the switch control; the values stay in
            // elementOptionDatas for GetCurrentSelectValue.
            switchElement.SetData(optionDatas.Select((t) => t.DisplayValue).ToArray(), currentSelect, 0, -1);
            UpdateState(true);
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = true;
            return true;
        }
    }
}
