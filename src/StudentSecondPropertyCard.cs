/*
 * Shows a student's name, portrait, target major, four subject scores and, optionally, a
 * major-progress percentage colored by a 60 threshold. SetData binds the character. For students
 * it subscribes RefreshData to the Student's second-property change event. The handler is removed
 * on rebind and in OnDestroy. Non-student characters are stored but leave the card's fields
 * unchanged.
 */
using FrameworkNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 学生成绩CardData
/// </summary>
public class StudentSecondPropertyCard : CharacterCardV2
{
    /// <summary>
    /// 角色名称
    /// </summary>
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI targetMajor;

    public TextMeshProUGUI science;

    public TextMeshProUGUI culture;

    public TextMeshProUGUI arts;
    public TextMeshProUGUI sports;

    public Image iconBg;
    public TextMeshProUGUI progress;

    public override void SetData(CharacterEntity character)
    {
        if (curCharacter != null)
        {
            if (curCharacter.Job is Student student)
                student.OnSecondPropertyChanged -= RefreshData;
        }
        curCharacter = character;

        // Stops for null or non-student characters after curCharacter is replaced, so RefreshData
        // then does nothing for them.
        if (curCharacter?.Job is not Student Tuple)
            return;

        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        icon.sprite = character.CharacterInfo.Icon;
        //科目
        Tuple.OnSecondPropertyChanged += RefreshData;
        RefreshData();

        if (iconBg != null)
        {
            // Only the student case can be reached here, because non-students returned earlier.
            switch (character.Job.JobType)
            {
                case CharacterJobType.student:
                    iconBg.color = ColorPlatteUtil.GetGradeColor((curCharacter.Job as Student).Level);
                    break;
                case CharacterJobType.teacher:
                case CharacterJobType.president:
                    iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                    break;
            }
        }

        // Always true here because of the earlier Student check; it exists to bind student1 for
        // the target major.
        if (character.Job is not Student student1)
            return;

        var targetMajor_temp = student1.TargetMajor;
        targetMajor.text = targetMajor_temp.GetName();
    }

    private void OnDestroy()
    {
        if (curCharacter != null)
        {
            if (curCharacter.Job is Student student)
                student.OnSecondPropertyChanged -= RefreshData;
        }
    }

    /// <summary>
    /// Redraws the four scores and the progress line whenever the bound student's second properties
    /// change.
    /// </summary>
    private void RefreshData()
    {
        if (curCharacter != null)
        {
            if (curCharacter.Job is Student student)
            {
#pragma warning disable CS0618
                // FloorToInt truncates, so 85.9 shows as "85", unlike the rounding used on the
                // score card.
                science.text = Mathf.FloorToInt(student.SecondProperty.Science).ToString();
                culture.text = Mathf.FloorToInt(student.SecondProperty.Culture).ToString();

                arts.text = Mathf.FloorToInt(student.SecondProperty.Arts).ToString();
                sports.text = Mathf.FloorToInt(student.SecondProperty.Sports).ToString();
#pragma warning restore CS0618

                // The progress line is optional and skipped when unassigned.
                if (progress)
                {
                    var temp = student.GetCurrentMajorProgress().PercentNoSignInt();
                    progress.text = temp.ToString();
                    // A value of 60 or more gets the good color: 60 is good, 59 is bad.
                    progress.color = temp >= 60 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }
        }
    }
}
