/*
 * Staff card that adds the staff's small job icon and cultivating ability value to the base
 * content; for a character whose Job is not Staff nothing beyond the base is shown.
 */
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StaffCultivatingAbilityCard : StaffCard
    {
        public Image jobIcon;
        public TextMeshProUGUI abilityText;

        public override void SetData(CharacterEntity character)
        {
            base.SetData(character);

            if (!(character.Job is Staff staff)) { return; }

            jobIcon.sprite = staff.GetJobIcon(SpriteTable.Size.small);
            abilityText.text = CharacterProfession.AbilityValueToString(staff.CultivatingAbility.Value);
        }
    }
}
