/*
 * Staff card that fills one text slot per ability in StaffAbilityType enum order and shows "-" for
 * values of zero or below. Enum values beyond the number of slots are skipped. A character whose
 * Job is not Staff gets only the base content.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class StaffAllAbilityCard:StaffCard
    {
        public TextMeshProUGUI[] abilityTexts;
        public override void SetData(CharacterEntity character)
        {
            base.SetData(character);

            if (!(character.Job is Staff staff)) { return; }
            
            int i = 0;
            foreach (var abilityType in EnumUtil<StaffAbilityType>.values)
            {
                if (i >= abilityTexts.Length) { break; }
                float ability = staff.GetAbilityValueFromType(abilityType);
                abilityTexts[i].text = ability > 0 ? CharacterProfession.AbilityValueToString(ability):"-";
                i++;
            }
        }
    }
}
