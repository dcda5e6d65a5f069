/*
 * Resets player-editable names across the game. Every listed character and every recruitable
 * student, teacher and other staff member gets a new name from the current random name library,
 * chosen by sex. Organizations go back to their template names, job slot name overrides are
 * cleared, and text-input furniture loses its stored text.
 */
using UnityEngine;
using FrameworkNs;

using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using Zennerix.OrganizationSystem;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;
namespace ProjectSchoolNs
{
    public class ResetText : MonoBehaviour
    {
        public void ChangeText()
        {
            foreach (CharacterEntity character in Module<CharacterModule>.Instance.characterList)
            {
                // If the name library has no current entry, the null-conditional yields null, and
                // the name is set to null.
                character.CharacterInfo.Name.Value = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetCharacter(character.CharacterInfo.Sex);
            }
            foreach (RecruitableCharacter character in Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList)
            {
                character.Character.Name.Value = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetCharacter(character.Character.Sex);
            }
            foreach (RecruitableCharacter character in Module<CharacterModule>.Instance.teacherRecruitSubModule.RecruitableStaffList)
            {
                character.Character.Name.Value = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetCharacter(character.Character.Sex);
            }
            foreach (RecruitableCharacter character in Module<CharacterModule>.Instance.otherStaffRecruitSubModule.RecruitableStaffList)
            {
                character.Character.Name.Value = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetCharacter(character.Character.Sex);
            }
            foreach (var item in Module<OrganizationModule>.Instance.OrganizationDict)
            {
                // The organization's own template name is passed back in as its custom name.
                item.Value.SetCustomName(item.Value.GetOrganizationTemplateName(), false);
            }
            foreach (var item in Module<OrganizationModule>.Instance.JobSlotDict)
            {
                // An empty overridenName is what this reset writes for every job slot.
                item.Value.overridenName = "";
            }
            // FindObjectsOfType returns only active objects in loaded scenes, so inactive
            // furniture keeps its text.
            foreach (var item in FindObjectsOfType<TextInputFurniture>())
            {
                item.data.data = "";
            }
        }
    }
}
