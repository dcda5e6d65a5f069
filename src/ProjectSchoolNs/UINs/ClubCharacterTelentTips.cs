/*
 * Shows a student's club talent as a percentage. Below it is one tip element for each talent usage
 * in the member's club config, and each element gets that usage and the character's info.
 */
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class ClubCharacterTelentTips : MonoBehaviour
    {
        public TextMeshProUGUI telentValue;

        public SimpleElementContainer<ClubCharacterTelentElement> effectTips;

        public Transform root;

        public void SetData(CharacterEntity character)
        {
            var characterBase = character?.Job as Student;
            ClubMember member = characterBase?.clubMember;
            telentValue.text = TextUtil.Percent(member.talent);
            // The container is built on the first call and reused after that.
            effectTips ??= new SimpleElementContainer<ClubCharacterTelentElement>(ObjectTable.GetUIPrefab<ClubCharacterTelentElement>(), root);
            // The using declaration disposes the scope when SetData returns, after all elements
            // have been taken.
            using var scope = effectTips.InitVisibleElementByScope();
            foreach (var usage in member.ClubWidget.ClubConfig.TelentUsage)
            {
                scope.TakeOne().SetData(usage, character.CharacterInfo);
            }
        }
    }
}
