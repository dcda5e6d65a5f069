/*
 * Shows, for the bound lesson slot layer, the teacher's ability against the course's required
 * ability, the classroom's efficiency as a percentage, and a teaching-evaluation label and icon,
 * each colored from the global palette. It listens to the lesson module's course and teacher
 * change events while enabled and redraws only when the changed slot is the one it displays.
 * RefreshUI returns early when the layer, lesson plan, class major, teacher or classroom is
 * missing, so the widgets keep whatever they showed last.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CharacterSystem;

public class CourseValueModifyerShower : DataUIBase<LessonSlot.Layer>
{
    [SerializeField]
    private CommonContentValueUIWidget teacherAbilityUI;
    [SerializeField]
    private CommonContentValueUIWidget EfficiencyUI;
    [SerializeField]
    private TMP_Text appraiseTxt;
    [SerializeField]
    private Image appraiseImg;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Both events share one handler; the matching removals in OnDisable keep a disabled panel
        // from being refreshed.
        Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.OnSlotCourseChanged += OnSlotChanged;
        Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.OnSlotTeacherChanged += OnSlotChanged;
    }
    protected override void OnDisable()
    {
        Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.OnSlotCourseChanged -= OnSlotChanged;
        Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.OnSlotTeacherChanged -= OnSlotChanged;
        base.OnDisable();
    }
    
    private void OnSlotChanged(LessonSlot obj)
    {
        // Events fire for every slot, so the refresh is limited to the slot of the currently bound
        // layer.
        if (GenericData != null && GenericData.LessonSlot == obj)
        {
            RefreshUI();
        }
    }
    protected override void RefreshUI(LessonSlot.Layer data)
    {
        // Unity's overloaded bool check is false for a destroyed component, so an event arriving
        // after destruction does nothing.
        if (!this)return;

        if (data == null)
        {
            return;
        }

        if (!data.LessonSlot.TryGetPlan(out ClassLessonPlan lessonPlan)) return;

        // The major and character found here are discarded; only whether the lookup succeeds
        // decides if the panel updates.
        if (!Module<LessonModule>.Instance.TryGetMaxMajor(lessonPlan.CurClass, out CharacterEntity _, out TargetMajorItem _)) return;

        var teacherEntity = data.GetTeacher();

        if (teacherEntity==null||teacherEntity.Job is not Teacher teacher) return;

        var classroom = data.GetFacility();

        if (classroom == null) return;

        //更新需求和能力
        float teacherAbility = Mathf.FloorToInt(teacher.TeachingAbility.Value);
        float needAbility = lessonPlan.CourseState.GetRequiredAbility(data.CategoryType); 

        // Ability is floored before display and comparison, so 9.8 against a requirement of 10
        // shows "9/10" with the bad colors, while exactly 10 counts as good.
        teacherAbilityUI.SetValue(string.Format("{0}/{1}", teacherAbility, needAbility));
        teacherAbilityUI.BgImg.color = teacherAbility >= needAbility
            ? ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor : ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
        teacherAbilityUI.ValueTxt.color = teacherAbility >= needAbility ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;

        //更新效率
        float efficiency = classroom.organization.efficiency;
        // Efficiency 1.234 becomes RoundToInt(123.4) = 123, shown as "123" with a smaller percent
        // sign.
        EfficiencyUI.SetValue(Mathf.RoundToInt(efficiency*100).ToString()+"<size=14>%</size>");
        // Above 1 is good and below 1 is bad; exactly 1 gets the normal image color first.
        if (efficiency > 1)
        {
            EfficiencyUI.BgImg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
            EfficiencyUI.ValueTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
        }
        else if (efficiency == 1)
        {
            EfficiencyUI.BgImg.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
            EfficiencyUI.ValueTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
        }
        else
        {
            EfficiencyUI.BgImg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            EfficiencyUI.ValueTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }

        // This runs after the branch above, so any value within Mathf.Epsilon of 1 ends with the
        // not-good background, replacing the color set for exact equality.
        if (Math.Abs(efficiency - 1) < Mathf.Epsilon)
        {
            EfficiencyUI.BgImg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_notgoodColor;
            EfficiencyUI.ValueTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;

        }

        //更新评价
        LevelRank appraise = data.GetTeachingEvaluations();
        // The rank picks a localized text key; a rank outside the three cases gives empty text and
        // black.
        appraiseTxt.text = appraise switch 
        {
            LevelRank.low =>  Framework.I18nMgr.GetText("教不动"),
            LevelRank.middle => Framework.I18nMgr.GetText("能教过"),
            LevelRank.high => Framework.I18nMgr.GetText("教得好"),
            _=>"",
        };
        appraiseTxt.color = appraise switch 
        {
            LevelRank.low => ColorPlatteUtil.GlobalTable.KeyColor_bad,
            LevelRank.middle => ColorPlatteUtil.GlobalTable.KeyColor_good,
            LevelRank.high => ColorPlatteUtil.GlobalTable.KeyColor_awesome,
            _=>Color.black,
        };
        // The icon comes from the same rank, so label, color and icon always agree.
        appraiseImg.sprite = SpriteTable.GetCourseDifficutyIcon(appraise);
    }
}
