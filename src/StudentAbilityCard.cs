/*
 * Shows a character's name, portrait, four base abilities and mini tag blocks on one card, with a
 * background and job icon chosen by job type. SetData binds the card to a character and subscribes
 * RefreshData to that character's base-property change event, so ability numbers and tags redraw
 * when those properties change. Only one character's event is held at a time: the previous one is
 * unsubscribed before the new one is bound. Disabling the card drops the subscription. The target
 * major line is filled only for students.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UINs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 学生能力CardData
/// </summary>
public class StudentAbilityCard : CharacterCardV2
{
    /// <summary>
    /// 角色名称
    /// </summary>
    public TextMeshProUGUI CharacterName;
    /// <summary>
    /// 目标科目
    /// </summary>
    public TextMeshProUGUI targetMajor;

    /// <summary>
    /// 智力
    /// </summary>
    public TextMeshProUGUI Intelligence;

    /// <summary>
    /// 记忆
    /// </summary>
    public TextMeshProUGUI Memory;

    /// <summary>
    /// 洞察力
    /// </summary>
    public TextMeshProUGUI Perceptivity;

    /// <summary>
    /// 本体感觉
    /// </summary>
    public TextMeshProUGUI Corporeity;

    /// <summary>
    /// Optional; SetData skips the job icon when this is left unassigned.
    /// </summary>
    public Image jobIcon;
    public Transform TagGroup;
    /// <summary>
    /// Optional; for students its color follows grade level, while for teachers and presidents its
    /// sprite follows teaching category.
    /// </summary>
    public Image iconBg;
    public Image characterIcon;

    /// <summary>
    /// Rebinds the card to a new character, refreshes abilities and tags, then sets icons by job
    /// type.
    /// </summary>
    public override void SetData(CharacterEntity character)
    {
        // Detaches from the character shown before, so a pooled card does not keep redrawing for a
        // character it no longer shows.
        if(curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        curCharacter = character;

        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        characterIcon.sprite = character.CharacterInfo.Icon;

        // Removing before adding keeps exactly one handler when SetData is called twice with the
        // same character.
        curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;
        RefreshData();
        if(iconBg != null)
        {
            // Job types other than student, teacher and president leave the background as it was.
            switch (character.Job.JobType)
            {
                case CharacterJobType.student:
                    // The cast is taken from the job type, so a student job type is expected to
                    // carry a Student instance.
                    iconBg.color = ColorPlatteUtil.GetGradeColor((curCharacter.Job as Student).Level);
                    break;
                case CharacterJobType.teacher:
                case CharacterJobType.president:
                    iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                    break;
            }
        }
        if(jobIcon != null)
        {
            switch (curCharacter.Job.JobType)
            {
                case CharacterJobType.student:
                    jobIcon.sprite = SpriteTable.GetStudentGradeSmallSprite((curCharacter.Job as Student).Level);
                    break;
                case CharacterJobType.teacher:
                case CharacterJobType.president:
                    jobIcon.sprite = SpriteTable.GetCatgoryIcon((curCharacter.Job as Teacher).CategoryType, SpriteTable.Size.small);
                    break;
            }
        }
        // For non-students the target major text is left as it was, since only Student has a
        // TargetMajor.
        if (character.Job is not Student student)
            return;

        var targetMajor_temp = student.TargetMajor;
        targetMajor.text = targetMajor_temp.GetName();
    }

    protected override void OnDisable()
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        base.OnDisable();
    }

    private void RefreshData()
    {
        if(curCharacter == null)
        {
            return;
        }

        // Format "0" rounds to a whole number, so an intelligence of 72.6 shows as "73".
        Intelligence.text = curCharacter.CharacterInfo.baseProperty.intelligence.Value.ToString("0");
        Memory.text = curCharacter.CharacterInfo.baseProperty.memory.Value.ToString("0");
        Perceptivity.text = curCharacter.CharacterInfo.baseProperty.perceptivity.Value.ToString("0");
        Corporeity.text = curCharacter.CharacterInfo.baseProperty.corporeity.Value.ToString("0");

        // Clearing the old blocks first stops tags from piling up each time RefreshData runs on a
        // base-property change.
        CydaLin.Kit.DestoryAllChild(TagGroup);
        // Copies the tag values into a list so they can be sorted without touching the character's
        // own collection.
        var temp_list = new List<CharacterTagItem>(curCharacter.CharacterInfo.Tags.Values);
        temp_list.Sort(new CharacterTagItemCompare());
        foreach (var tagItem in temp_list)
        {
            // Each Positive, Negative, Mixed or Special tag adds one mini block under TagGroup;
            // any other tag type adds nothing.
            switch (tagItem.Tag.tagType)
            {
                case Tag.TagType.Positive:
                    var TagBlock_Positive_Mini = ObjectTable.GetUIDataInstance("TagBlock_Positive_Mini", UILayer.MiddleUI);
                    TagBlock_Positive_Mini.transform.SetParent(TagGroup);
                    break;
                case Tag.TagType.Negative:
                    var TagBlock_Negative_Mini = ObjectTable.GetUIDataInstance("TagBlock_Negative_Mini", UILayer.MiddleUI);
                    TagBlock_Negative_Mini.transform.SetParent(TagGroup);
                    break;
                case Tag.TagType.Mixed:
                    var TagBlock_Mixed_Mini = ObjectTable.GetUIDataInstance("TagBlock_Mixed_Mini", UILayer.MiddleUI);
                    TagBlock_Mixed_Mini.transform.SetParent(TagGroup);
                    break;
                case Tag.TagType.Special:
                    var TagBlock_Special_Mini = ObjectTable.GetUIDataInstance("TagBlock_Special_Mini", UILayer.MiddleUI);
                    TagBlock_Special_Mini.transform.SetParent(TagGroup);
                    break;
            }
        }
    }


}
