/*
 * Edits one property-compare condition as a row: the property, the comparison, the reference value
 * and the addition. SetData binds the condition and selects the matching options in the dropdowns.
 * The handlers registered in Awake then write each change straight into the bound condition.
 * Delete hands the condition to whatever handler the owner has assigned.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs {

	public class ClubStrategyPositionEffectElementUI : BaseWidget {
		[SerializeField] DropdownWidget propertyTypeWidget;
		[SerializeField] DropdownWidget compareWidget;
		[SerializeField] FloatInputFieldWidget compareValueWidget;
		[SerializeField] FloatInputFieldWidget effValueWidget;
		[SerializeField] Button deleteBtn;

		InternalPropertyCompareCondition data;

		/// <summary>
		/// Set by the owning panel; it receives this row's condition when delete is pressed.
		/// </summary>
		public System.Action<InternalPropertyCompareCondition> OnDeleteData;

		protected override void Awake() {
			base.Awake();
			if (deleteBtn) {
				deleteBtn.onClick.AddListener(() => {
					OnDeleteData?.Invoke(data);
				});
			}
			propertyTypeWidget.OnValueChanged += (widget, _) => {
				object val = widget.GetCurrentSelectValue<object>();
				// The selected value's runtime type picks the usage type and which field is
				// filled. A long is stored as an extended property id, and a value of any other
				// type leaves the condition unchanged.
				switch (val) {
					case BasePropertyType basePropertyType:
						data.UsageType = InternalPropertyCompareCondition.Type.Base;
						data.BasePropertyType = basePropertyType;
						break;
					case CategoryType categoryType:
						data.UsageType = InternalPropertyCompareCondition.Type.Second;
						data.CategoryType = categoryType;
						break;
					case InternalExtendedPropertyType extendedPropertyType:
						data.UsageType = InternalPropertyCompareCondition.Type.InternalExtended;
						data.InternalExtendedPropertyType = extendedPropertyType;
						break;
					case long courseId:
						data.UsageType = InternalPropertyCompareCondition.Type.Extended;
						data.ExtendedPropertyId = courseId;
						break;
				}
			};
			compareWidget.OnValueChanged += (widget, _) => {
				data.comparision = widget.GetCurrentSelectValue<Comparision>();
			};
			compareValueWidget.OnValueChanged += (widget, value) => {
				data.refValue = value;
			};
			effValueWidget.OnValueChanged += (widget, value) => {
				data.Addition = value;
			};
		}

		public void SetData(InternalPropertyCompareCondition data, IList<ElementOptionData<object>> propertyTypes) {
			this.data = data;
			// The comparison options list every Comparision value with its display text and are
			// rebuilt on each call.
			compareWidget.SetDataByValue(data.comparision, System.Enum.GetValues(typeof(Comparision)).Cast<Comparision>().Select((t) =>new ElementOptionData<Comparision>(t, TextTable.ComparisionDicText(t))).ToArray());
			// The selected property comes from the field that matches UsageType; for example,
			// Type.Second selects data.CategoryType, and an unrecognised type selects null.
			propertyTypeWidget.SetDataByValue(data.UsageType switch {
				InternalPropertyCompareCondition.Type.Base => data.BasePropertyType,
				InternalPropertyCompareCondition.Type.Second => data.CategoryType,
				InternalPropertyCompareCondition.Type.InternalExtended => data.InternalExtendedPropertyType,
				InternalPropertyCompareCondition.Type.Extended => data.ExtendedPropertyId,
				_ => null,
			}, propertyTypes);
			compareValueWidget.SetData(data.refValue);
			effValueWidget.SetData(data.Addition, 0, 10);
		}

		/// <summary>
		/// Each row always reports itself as valid and configured.
		/// </summary>
		protected override bool IsValid(out bool hasBeenConfigured) {
			hasBeenConfigured = true;
			return true;
		}
	}
}
