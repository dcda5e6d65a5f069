/*
 * List-view cell that shows one StudentExamResult: name, job, icon, per-category score against the
 * scaled requirement of the target major, school score gained, major name and a pass status. The
 * student data comes from the character's job, which is read as a Student. RefreshScoreText
 * formats and colours each category line.
 */
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using UnityEngine;
using TMPro;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.GameItemNs;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using System.Collections.Generic;

public class StudentExamScoureCard : ListViewCell<StudentExamResult>
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI ClassName;
    public TextMeshProUGUI cultureScore;
    public TextMeshProUGUI scienceScore;
    public TextMeshProUGUI artsScore;
    public TextMeshProUGUI sportsScore;
    public TextMeshProUGUI rank;
    public TextMeshProUGUI score;
    public TextMeshProUGUI majorText;
    public UnityEngine.UI.Image sexBG;
    public UnityEngine.UI.Image charactericon;

    TMP_Text[] categoryTexts;
    /// <summary>
    /// Built once on first use. Position i is cast to CategoryType i, so the order science,
    /// culture, sports, arts must match the enum's numeric values.
    /// </summary>
    TMP_Text[] CategoryTexts
    {
        get
        {
            if (categoryTexts == null)
            {
                categoryTexts = new TMP_Text[] { scienceScore, cultureScore, sportsScore, artsScore };
            }
            return categoryTexts;
        }
    }

    public override GameObject GetUIPanel()
    {
        return gameObject;
    }
    protected override void OnSetData(StudentExamResult data)
    {
        // A null result leaves the previous contents in place.
        if (data == null) return;
        CharacterName.text = data.character.CharacterInfo.CharacterName;
        ClassName.text = data.character.CharacterInfo.Job.JobName;
        charactericon.sprite = data.character.CharacterInfo.Icon;
        // The major, level and examination result below all come from this Student.
        var student = data.character.CharacterInfo.Job as Student;
        var specialMajor = student.TargetMajor;
        var dic = new HashSet<ProjectSchoolNs.CourseNs.CategoryType>();
        specialMajor.FinalrequirementStruct.GetCategoryTypes(dic);
        for (int i = 0; i < CategoryTexts.Length; i++)
        {
            var text = CategoryTexts[i];
            var type = (ProjectSchoolNs.CourseNs.CategoryType)i;
            // Each requirement shown is the major's final requirement for that category,
            // multiplied by rate / 3. The rate comes from the student's level.
            var rate = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
            RefreshScoreText(text, student.ExaminationResult.CategoryValue.Get(type), specialMajor.FinalrequirementStruct.GetValueFromType(type) * (rate / 3));
        }
        // The school score is always shown with a leading "+".
        score.text = "+" + data.SchoolScore.ToString();
        majorText.text = student.TargetMajor.GetName();
        // A passing result shows the perfect-score text and awesome colour if perfect, otherwise
        // the pass text and good colour.
        if (student.ExaminationResult.IsPass)
        {
            var isPerfect = student.ExaminationResult.IsPerfect;
            rank.text = isPerfect ? FrameworkNs.Framework.I18nMgr.GetText("满分") : FrameworkNs.Framework.I18nMgr.GetText("通过");
            rank.color = isPerfect ? ColorPlatteUtil.GlobalTable.KeyColor_awesome : ColorPlatteUtil.GlobalTable.KeyColor_good;
            sexBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_awesomeColor;
        }
        else if (student.ExaminationResult.IsPassDotSix)
        {
            rank.text = FrameworkNs.Framework.I18nMgr.GetText("未通过");
            rank.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            sexBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
        }
        else
        {
            rank.text = FrameworkNs.Framework.I18nMgr.GetText("未通过");
            rank.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            sexBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
        }
    }

    /// <summary>
    /// Scores and maxima are floored before display, but the colour compares the raw values.
    /// Example: score 29.6 and max 29.4 show "29/29" in awesome. A maximum of 0 or less shows "-"
    /// in half-transparent black.
    /// </summary>
    void RefreshScoreText(TMP_Text text, float score, float max)
    {
        int intScore = Mathf.FloorToInt(score);
        int intMax = Mathf.FloorToInt(max);
        if (max > 0)
        {
            text.text = string.Format("{0}/{1}",intScore, intMax);
            if (score >= max)
            {
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
            }
            else
            {
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
        else
        {
            text.text = "-";
            text.color = new Color(0, 0, 0, 0.5f);
        }
    }
}
