/*
 * Staff card that, after the base setup, shows the character's security ability as text; a
 * character whose Job is not Staff gets only the base content.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class SimpleStaffAbilityCard:StaffCard
    {
        public TextMeshProUGUI abilityText;
        public override void SetData(CharacterEntity character)
        {
            base.SetData(character);

            if (!(character.Job is Staff staff)) { return; }
            abilityText.text = CharacterProfession.AbilityValueToString(staff.GetAbilityValueFromType(StaffAbilityType.SecurityAbility));
        }
    }
    
}
