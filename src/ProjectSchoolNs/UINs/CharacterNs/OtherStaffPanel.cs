/*
 * Panel over the OtherStaff sub-module. Opening a serialized tab switches the panel to category
 * display for that tab's OtherStaffType and refreshes. A refresh first gives the character table
 * the ability type from that type's definition, or clears it outside category display, and then
 * runs the base refresh. Category display names the group after the definition and keeps only
 * staff whose job is OtherStaff of the selected type.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using FrameworkNs.Serializtion;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    /// <summary>
    /// 角色总览界面,管理 标签和选项卡
    /// </summary>
    public class OtherStaffPanel : StaffPanelBase
    {
        [SerializeField] private SerializableTuple<OtherStaffType, TabTitle>[] typeTabs;

        private OtherStaffType otherStaffType;

        protected override StaffSubModuleBase subModule => Module<CharacterModule>.Instance.OtherStaffSubModule;

        #region Init

        protected override void Awake()
        {
            base.Awake();
            foreach (var typeTab in typeTabs)
            {
                // Each listener captures its own tab's type.
                var type = typeTab.item1;
                typeTab.item2.Events.OnOpened.AddListener(() => { SelectTeacherCategoryType(type); });
            }
        }

        #endregion

        #region Data

        protected override void RefreshDisplayByCategory()
        {
            currentCharacterGroup.GroupName = Module<CharacterModule>.Instance.OtherStaffSubModule.GetDefinition(otherStaffType).GetName();
            foreach (var character in staffList)
            {
                if (character.CharacterInfo.Job is OtherStaff teacher
                    && teacher.otherStaffType == otherStaffType)
                {
                    currentCharacterGroup.Add(character);
                }
            }
        }

        #endregion

        #region TabButton
        private void SelectTeacherCategoryType(OtherStaffType type)
        {
            displayType = DisplayType.CategoryType;
            otherStaffType = type;
            RefreshData();
        }
        #endregion

        public override void RefreshData()
        {
            var abilityType = displayType != DisplayType.CategoryType
                ? default(StaffAbilityType?)
                : Module<CharacterModule>.Instance.OtherStaffSubModule.GetDefinition(otherStaffType).abilityType;
            // The requirement is always 0 here. Outside category display the type is null, so the
            // table box's TryGetAbilityType reports no type.
            characterPanel.SetAbilityType(abilityType, 0f);
            base.RefreshData();
        }

        protected override void OpenRecruitPanel()
        {
            UI_Main.OpenOtherStaffRecruitPanel();
        }
    }
}
