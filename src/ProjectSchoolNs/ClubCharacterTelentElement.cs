/*
 * Fills one UI row for a club property: its icon and name, the character's raw value, and the
 * final value for that character shown as a signed percentage.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ClubCharacterTelentElement : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI PPTName;
        public TextMeshProUGUI value;
        public TextMeshProUGUI effectAdd;
        public void SetData(ClubPropertyUsage usage, Character character)
        {
            icon.sprite = usage.GetSprite();
            PPTName.text = usage.GetPropertyName();
            value.text = usage.GetRawValueText(character);
            effectAdd.text = usage.GetFinalValue(character).SignedPercent();
        }
    }
}
