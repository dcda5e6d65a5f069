/*
 * Shows a student's name, portrait, target major name and a small icon for the major's difficulty.
 * The base card runs its shared setup first.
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

public class StudentTargetMajorCard : CharacterCardV2
{
    public TextMeshProUGUI characterName;
    public TextMeshProUGUI majorName;
    public Image majorLevelIcon;
    public Image iconBg;
    
    public override void SetData(CharacterEntity character)
    {
        // Base SetData runs before the Student check, so a non-student gets only the base setup
        // and none of this card's fields.
        base.SetData(character);
        Student student = character.Job as Student;
        if (student == null)
            return;

        icon.sprite = character.CharacterInfo.Icon;

        characterName.text = curCharacter.CharacterInfo.CharacterName;
        ProjectSchoolNs.MajorNs.TargetMajorItem target = student.TargetMajor;
        majorName.text = target.GetName();
        // The target major's difficulty indexes majorLevelSmallIcons directly. SetNativeSize then
        // resizes the image to that sprite's own pixel size.
        majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelSmallIcons[target.difficulty];
        majorLevelIcon.SetNativeSize();

        if (iconBg != null)
        {
            // Students get a grade color, and teachers and the president get a category background
            // sprite. Other job types leave the background unchanged.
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
