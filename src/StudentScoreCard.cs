/*
 * Shows a student's name, four subject scores, a gender-colored background and a job icon. SetData
 * binds the card to a character. For students it also subscribes RefreshData to the Student's
 * second-property change event, so scores redraw when they change. The previous student's handler
 * is removed on rebind and again on destroy.
 */
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// 学生成绩CardData
/// </summary>
public class StudentScoreCard : CharacterCardV2
{
    /// <summary>
    /// 角色名称
    /// </summary>
    public TextMeshProUGUI CharacterName;

    public TextMeshProUGUI science;

    public TextMeshProUGUI culture;

    public TextMeshProUGUI arts;
    public TextMeshProUGUI sports;

    /// <summary>
    /// 职业图标
    /// </summary>
    public Image jobIcon;
    public Image sexBG;

    /// <summary>
    /// Unhooks the previous student, binds the new character and, for students only, fills name,
    /// scores and icons.
    /// </summary>
    public override void SetData(CharacterEntity character)
    {
        if(curCharacter != null) 
        {
            if (curCharacter.Job is Student student)
                student.OnSecondPropertyChanged -= RefreshData;
        }
        curCharacter = character;

        // A non-student or null character is still stored as curCharacter, but the card is left
        // showing its earlier text and icons.
        if (curCharacter?.Job is not Student Tuple)
            return;

        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        //科目
        Tuple.OnSecondPropertyChanged += RefreshData;
        RefreshData();

        if(sexBG != null)
        {
            // Sex values outside the three cases keep the current background color.
            switch (curCharacter.CharacterInfo.Sex)
            {
                case Sex.male:
                    sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_male;
                    break;
                case Sex.female:
                    sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_female;
                    break;
                case Sex.other:
                    sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_othergender;
                    break;
            }
        }

        if(jobIcon != null)
        {
            // Only the student case can be reached here, because non-students returned earlier.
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
    }

    /// <summary>
    /// The only place besides SetData that removes the handler, so the subscription stays live
    /// while the card is merely disabled.
    /// </summary>
    private void OnDestroy()
    {
        if (curCharacter != null)
        {
            if (curCharacter.Job is Student student)
                student.OnSecondPropertyChanged -= RefreshData;
        }
    }

    private void RefreshData()
    {
        if (curCharacter != null)
        {
            if (curCharacter.Job is Student student)
            {
                // Format "0" rounds: a science score of 85.5 shows as "86".
                science.text = student.SecondProperty.Science.ToString("0");
                culture.text = student.SecondProperty.Culture.ToString("0");

                arts.text = student.SecondProperty.Arts.ToString("0");
                sports.text = student.SecondProperty.Sports.ToString("0");
            }
        }
    }
}
