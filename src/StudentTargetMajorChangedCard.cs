/*
 * Shows a student's change of target major: the new major's name and difficulty icon next to the
 * previous major's, plus name, portrait and portrait background. The base card's SetData runs
 * first, and non-students stop after it.
 */
using global::System.Collections;
using global::System.Collections.Generic;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using FrameworkNs;
using Zennerix.CharacterSystem;

public class StudentTargetMajorChangedCard : CharacterCardV2
{
    public TextMeshProUGUI characterName;
    public TextMeshProUGUI majorName;
    public Image majorLevelIcon;
    public Image iconBg;
    
    public TextMeshProUGUI oldmajorName;
    public Image oldmajorLevelIcon;
    
    public override void SetData(CharacterEntity character)
    {
        base.SetData(character);
        Student student = character.Job as Student;
        if (student == null)
            return;

        icon.sprite = character.CharacterInfo.Icon;

        characterName.text = curCharacter.CharacterInfo.CharacterName;
        ProjectSchoolNs.MajorNs.TargetMajorItem target = student.TargetMajor;
        majorName.text = target.GetName();
        majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelSmallIcons[target.difficulty];
        majorLevelIcon.SetNativeSize();

        // A null LastTargetMajor means there is no previous major. The old name is then blanked
        // and its icon hidden, so a reused card shows no stale data.
        ProjectSchoolNs.MajorNs.TargetMajorItem oldtarget = student.LastTargetMajor;
        if (oldtarget == null)
        {
            oldmajorName.text = "";
            oldmajorLevelIcon.enabled=false;
        }
        else
        {
            // Re-enabling is needed because an earlier SetData on this card may have hidden the
            // icon.
            oldmajorLevelIcon.enabled = true;
            oldmajorName.text = oldtarget.GetName();
            // Unlike the new-major icon, this one is not resized with SetNativeSize, so it keeps
            // its layout size.
            oldmajorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelSmallIcons[oldtarget.difficulty];
        }

        if (iconBg != null)
        {
            // Grade color for students, and a category background sprite for teachers and the
            // president.
            switch (character.Job.JobType)
            {
                case CharacterJobType.student:
                    iconBg.color = ColorPlatteUtil.GetGradeColor((curCharacter.Job as Student).Level);
                    break;
                case CharacterJobType.teacher:
                    iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                    break;
                case CharacterJobType.president:
                    iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                    break;
            }
        }
    }
}
