/*
 * Edit row for one Currency: the label comes from the currency type, and an integer input writes
 * the amount and raises a change notification.
 */
using System;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 货币设置元素UI。
    /// </summary>
    public class CurrencyElementUI : BaseWidget<Currency>
    {
        /// <summary>
        /// 数值输入。
        /// </summary>
        [SerializeField] private IntInputFieldWidget valueWidget;
        
        protected override void Awake()
        {
            base.Awake();
            // Edits are written straight into the bound Currency object, so the instance passed to
            // SetData is changed in place.
            valueWidget.OnValueChanged += (_, value) =>
            {
                data.Amount = value;
                NotifyValueChanged();
            };
        }

        public override void SetData(Currency data)
        {
            base.SetData(data);
            SetLabel(TextTable.CurrencyTypeText(data.Type));
            valueWidget.SetData(data.Amount, 0, 1000000);
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            // Every amount is valid; only a non-zero amount counts as configured.
            hasBeenConfigured = data.Amount != 0;
            // 货币不存在非法情况
            return true;
        }
    }
}
