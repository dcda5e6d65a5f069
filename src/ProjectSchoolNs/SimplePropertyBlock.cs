/*
 * Shows one staff ability as its small icon and the text CharacterProfession.AbilityValueToString
 * makes from the float value.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class SimplePropertyBlock : MonoBehaviour
    {
        public Image icon;

        public TextMeshProUGUI valueTMP;

        public void SetStaffAbility(StaffAbilityType type, float value)
        {
            icon.sprite = SpriteTable.GetStaffAbilityIcon(type, SpriteTable.Size.small);
            valueTMP.text = CharacterProfession.AbilityValueToString(value);
        }
    }
}
