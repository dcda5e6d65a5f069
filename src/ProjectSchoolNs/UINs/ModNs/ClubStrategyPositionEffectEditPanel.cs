/*
 * Edits a list of property-compare conditions and returns them as an array on confirm. SetData
 * fills a working list from the given conditions and clears the cached dropdown options.
 * RefreshElements then rebuilds those options once and draws one row per condition. The options
 * are mixed enum values and usage ids, all boxed as object. Each row uses the runtime type of the
 * chosen option to decide what kind of condition it edits. New and delete buttons change the list
 * and rebuild the rows.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using ProjectSchoolNs.AssetNs;

namespace ProjectSchoolNs.UINs.ModNs {

	public class ClubStrategyPositionEffectEditPanel : UIPanelBase {

		[SerializeField] FrameworkNs.UINs.SimpleElementContainerPreset<ClubStrategyPositionEffectElementUI> elementUIs;
		[SerializeField] Button newDataBtn;
		[SerializeField] Button confirmBtn;

		ExtendedPropertyDefinitionUsage[] extendedPropertyDefinitionUsages;
		List<InternalPropertyCompareCondition> datas = new List<InternalPropertyCompareCondition>();
		System.Action<InternalPropertyCompareCondition[]> callback;

		protected override void Awake() {
			base.Awake();
			if (confirmBtn) {
				confirmBtn.onClick.AddListener(() => {
					if (!isOpen) {
						return;
					}
					PopState();
					// Returns a snapshot array of the edited conditions.
					callback?.Invoke(datas.ToArray());
				});
			}
			if (newDataBtn) {
				newDataBtn.onClick.AddListener(() => {
					NewData(new InternalPropertyCompareCondition());
				});
			}
		}

		private void NewData(InternalPropertyCompareCondition data) {
			this.datas.Add(data);
			RefreshElements();
		}

		private void DeleteData(InternalPropertyCompareCondition data) {
			// Removes the first equal condition and rebuilds the rows even when nothing matched.
			this.datas.Remove(data);
			RefreshElements();
		}

		public void SetData(InternalPropertyCompareCondition[] data, ExtendedPropertyDefinitionUsage[] extendedPropertyDefinitionUsages, System.Action<InternalPropertyCompareCondition[]> callback) {
			this.callback = callback;
			this.extendedPropertyDefinitionUsages = extendedPropertyDefinitionUsages;
			datas.Clear();
			// Null or empty input leaves the list empty. Otherwise the list is filled from the
			// result of Clone, not from the caller's array directly.
			if (data != null && data.Length > 0) {
				data = data.Clone<InternalPropertyCompareCondition>();
				datas.AddRange(data);
			}
			// Clearing the cached options makes the next refresh rebuild them from the new usages.
			this.propertyTypes = null;
			this.RefreshElements();
		}

		List<ElementOptionData<object>> propertyTypes;

		private void RefreshElements() {
			using (var scope = elementUIs.Container.InitVisibleElementByScope()) {
				// Options are built once per SetData and reused by later refreshes caused by
				// adding or deleting rows.
				if (propertyTypes == null || propertyTypes.Count <= 0) {
					propertyTypes = new List<ElementOptionData<object>>();
					// Each option value is either a boxed enum of one of three types or a usage
					// id. The row's switch on the runtime type decides which kind of condition is
					// set.
					propertyTypes.AddRange(System.Enum.GetValues(typeof(BasePropertyType)).Cast<BasePropertyType>().Select((t) => {
						return new ElementOptionData<object>(t, TextTable.BasePropertyDicText(t), SpriteTable.GetBasePropertyIcon(t)); ;
					}));
					// CategoryType.other is left out of the options.
					propertyTypes.AddRange(System.Enum.GetValues(typeof(CategoryType)).Cast<CategoryType>().Where((t) => t != CategoryType.other).Select((t) => {
						return new ElementOptionData<object>(t, TextTable.CategoryTypeText(t), SpriteTable.GetCatgoryIcon(t)); ;
					}));
					InternalExtendedPropertyConfig extendedPropertyConfig = Framework.ConfigMgr.GetConfig<InternalExtendedPropertyConfig>();
					// Of the internal extended types, only Height is offered; its name and icon
					// come from the config definition of the same type.
					propertyTypes.AddRange(System.Enum.GetValues(typeof(InternalExtendedPropertyType)).Cast<InternalExtendedPropertyType>().Where((t) => t == InternalExtendedPropertyType.Height).Select((t) => {
						return new ElementOptionData<object>(t, extendedPropertyConfig.definitions.Find((d) => d.type == t).nameI18n.GetText(), extendedPropertyConfig.definitions.Find((d) => d.type == t).icon);
					}));
					// One option per usage, keyed by its Id and with no icon; the usages must be
					// non-null at this point.
					propertyTypes.AddRange(extendedPropertyDefinitionUsages.Select((t) => {
						return new ElementOptionData<object>(t.Id, t.Name.GetText());
					}));
				}
				foreach (InternalPropertyCompareCondition data in datas) {
					ClubStrategyPositionEffectElementUI widget = scope.TakeOne(true);
					// The delete handler is assigned again on each refresh because rows are taken
					// from the container anew each time.
					widget.OnDeleteData = DeleteData;
					widget.SetData(data, propertyTypes);
				}
			}
		}
	}
}
