/*
 * Shows one power addition condition as an icon with its text, both taken from the condition
 * passed to SetData.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubPositionAbilityUIBlock : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI nameTMP;
        [SerializeField] private RectTransform arrowContainer;

        public void SetData(PowerAddtionCondition ability)
        {
            icon.sprite = ability.GetIcon();
            nameTMP.text = ability.GetText();
        }
    }
}
