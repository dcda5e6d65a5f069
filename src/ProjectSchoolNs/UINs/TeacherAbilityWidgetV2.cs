/*
 * Shows a teacher's four abilities in CommonPropertyCellV2 cells, each on a 0–100 range with the
 * bonus over the raw value, and gives each cell a tips delegate for its ability. SetData either
 * redraws for the same character or switches to a new one and deactivates its own GameObject.
 * OnDisable removes Refresh from the character's base-property event.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;
using System;

namespace ProjectSchoolNs.UINs
{
	 [System.Obsolete]
	public class TeacherAbilityWidgetV2 : UIInfoWidget<Character> {
		public CommonPropertyCellV2 teachingAbility;
		public CommonPropertyCellV2 researchingAbility;
		public CommonPropertyCellV2 cultivatingAbility;
		public CommonPropertyCellV2 managingAbility;
		public override void SetData(Character data) {
            // Passing the character already held only redraws the cells.
            if (this.data == data)
            {
                Refresh();
                return;
            }
            if (this.data != null)
            this.data.OnBasePropertyChanged -= Refresh;
            
            base.SetData(data);
            // Deactivating here triggers OnDisable, which runs the unsubscribe against the new
            // data.
            this.gameObject.SetActive(false);
		}
		private void OnDisable() {
            if (data != null)
            {
                data.OnBasePropertyChanged -= Refresh;
            }
		}

       public void Refresh()
        {
            if (data == null) return;
            // Only a Teacher job fills the cells; any other job leaves them unchanged.
            if(data.Job is Teacher teacher){
	            teachingAbility.SetValue(teacher.TeachingAbility.Value,
		            teacher.TeachingAbility.Value - teacher.TeachingAbility.RawValue,
		            null,
		            0, 100, true);
	            researchingAbility.SetValue(teacher.ResearchingAbility.Value,
		            teacher.ResearchingAbility.Value-teacher.ResearchingAbility.RawValue,
		            null,
		            0, 100, true);
	            cultivatingAbility.SetValue(teacher.CultivatingAbility.Value,
		            teacher.CultivatingAbility.Value-teacher.CultivatingAbility.RawValue,
		            null,
		            0, 100, true);
	            managingAbility.SetValue(teacher.ManagingAbility.Value,
		            teacher.ManagingAbility.Value-teacher.ManagingAbility.RawValue,
		            null,
		            0, 100, true);

	            // Tips delegates are reassigned on each refresh, and each captures its own ability
	            // type for GetTips.
	            teachingAbility.overwrideGetTips = () => {
		            return GetTips(StaffAbilityType.TeachingAbility);
	            };
	            researchingAbility.overwrideGetTips  = () => {
		            return GetTips(StaffAbilityType.ResearchingAbility);
	            };
	            cultivatingAbility.overwrideGetTips = () => {
		            return GetTips(StaffAbilityType.CultivatingAbility);
	            };
	            managingAbility.overwrideGetTips = () => {
		            return GetTips(StaffAbilityType.ManagingAbility);
	            };
            }
        }
        
        /// <summary>
        /// Builds a CommonPropertyTips object on the middle UI layer. Its title is the ability
        /// name, its type label is the localized "基础属性" text, and its description comes from the
        /// text table.
        /// </summary>
        GameObject GetTips(StaffAbilityType basePropertyType) {
            var component = Zennerix.ObjectTable.GetUIDataInstanceComponment< ProjectSchoolNs.CommonPropertyTips>(
                "CommonPropertyTips", ProjectSchoolNs.UINs.UILayer.MiddleUI);
            component.TitleText.text =  TextTable.StaffAbilityTypeDicText(basePropertyType);
            component.TypeText.text = FrameworkNs.Framework.I18nMgr.GetText( "基础属性");
            component.DesText.text = TextTable.StaffAbilityTypeDesDicText(basePropertyType);
            return component.gameObject;
        }
	}
}
