/*
 * Staff card that shows one ability value, chosen through a StaffAbilityFilter reached via a
 * parent IStaffAbilityFilterManager. When the filter shows an ability type, the card uses that
 * type and hides its icon. Otherwise an OtherStaff shows its main ability type with the icon. If
 * the manager has no filter yet, the card queues a callback on the manager and refreshes once a
 * filter registers. The value is raised to the module minimum for that type, and the recommend
 * marker appears when it reaches the manager's requirement.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StaffAbilityCard : StaffCard
    {
        public Image abilityIcon;
        public TextMeshProUGUI abilityText;
        public GameObject recommondGO;

        StaffAbilityFilter filter;
        /// <summary>
        /// Last type set by SetAbilityType; kept as is when RefreshData picks no new one, e.g. for
        /// a staff that is not OtherStaff while the filter shows no type.
        /// </summary>
        StaffAbilityType abilityType;

        private void SetAbilityType(StaffAbilityType type, bool showIcon)
        {
            this.abilityType = type;
            if (abilityIcon)
            {
                abilityIcon.sprite = SpriteTable.GetStaffAbilityIcon(type);
                abilityIcon.gameObject.SetActive(showIcon);
            }
        }

        public override void SetData(CharacterEntity character)
        {
            base.SetData(character);

            // The filter is cached after the first successful lookup, so later SetData calls skip
            // the parent search.
            if (!filter)
            {
                var manager = GetComponentInParent<IStaffAbilityFilterManager>();
                // With no manager above it, the card keeps only the base content.
                if(manager == null)
                {
                    return;
                }
                filter = manager.filter;
                if (!filter) {
                    manager.onFilterRegistered += (f) =>
                    {
                        // The queued lambda can outlive the card; a destroyed card compares false
                        // and is skipped.
                        if (!this)
                        {
                            return;
                        }
                        filter = f;
                        RefreshData();
                    };
                    return;
                }
            }
            RefreshData();
        }

        void RefreshData()
        {
            if (!filter)
            {
                return;
            }
            if(!(curCharacter?.Job is Staff staff))
            {
                return;
            }

            if (filter.isShowingAbilityType)
            {
                SetAbilityType(filter.abilityType, false);
            }
            else
            {
                if (staff is OtherStaff teacher)
                {
                    SetAbilityType(teacher.mainAbilityType, true);
                }
            }
            float ability = staff.GetAbilityValueFromType(abilityType);
            ability = Mathf.Max(ability, Module<CharacterModule>.Instance.OtherStaffSubModule.GetMinAbility(abilityType));
            abilityText.text = CharacterProfession.AbilityValueToString(ability);
            if (recommondGO)
            {
                // With no manager, the nullable comparison yields false and the marker is hidden.
                recommondGO.SetActive(ability >= filter.manager?.abilityRequirement);
            }

            RefreshPortraiBG();
        }
    }
}
