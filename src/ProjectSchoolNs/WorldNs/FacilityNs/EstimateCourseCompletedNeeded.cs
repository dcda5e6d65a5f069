/*
 * Implements an open condition that holds only when the facility's class has no members whose
 * course estimate is abnormal. While the facility is open it listens to the class lesson plan's
 * OnAbnormalMemberChanged, so each change re-runs Check; closing the facility or OnEnd removes
 * that handler. CheckCondition and OnGetMessage both read AbnormalCount and treat a non-class
 * organization or a missing lesson plan as zero.
 */
namespace ProjectSchoolNs.WorldNs.FacilityNs;

using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UINs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;

public class EstimateCourseCompletedNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.EstimateCourseCompletedNeeded;

    public override void OnStart()
    {
        this.currentFacility.OnOpenStateChanged += this.OnOpenStateChanged;
    }

    /// <summary>
    /// Only a Class organization has a lesson plan here; any other organization adds or removes no
    /// handler.
    /// </summary>
    private void OnOpenStateChanged(bool isOpen)
    {
        if (this.currentFacility.organization is not Class cls)
            return;

        // Branches on the facility's current IsOpen, not on the isOpen argument.
        if (this.currentFacility.IsOpen)
        {
            Module<LessonModule>.Instance.GetClassLessonPlanFromClass(cls).CourseState.OnAbnormalMemberChanged +=
                this.Check;
        }
        else
        {
            if (Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(cls, out var lessonPlan))
            {
                lessonPlan.CourseState.OnAbnormalMemberChanged -= this.Check;
            }
        }
    }

    public override void OnEnd()
    {
        this.currentFacility.OnOpenStateChanged -= this.OnOpenStateChanged;
        // Drops the open-state handler and, if present, the lesson plan handler, so no event keeps
        // calling Check after the condition ends.
        if (this.currentFacility.organization is Class cls &&
            Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(cls, out var lessonPlan))
        {
            lessonPlan.CourseState.OnAbnormalMemberChanged -= this.Check;
        }
    }

    protected override CheckConditionResult CheckCondition()
    {
        var abnormCount = 0;

        if (this.currentFacility.organization is Class cls &&
            Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(cls, out var lessonPlan))
        {
            abnormCount = lessonPlan.CourseState.AbnormalCount;
        }

        var hitCondition = abnormCount == 0;
        // Zero abnormal members gives progress (1,1); for example, three abnormal members gives
        // (0,3) and the condition fails.
        var currentOpenLimit = abnormCount == 0 ? new Vector2Int(1, 1) : new Vector2Int(0, abnormCount);

        return new CheckConditionResult(hitCondition, currentOpenLimit, false);
    }

    protected override Sprite OnGetIcon() => SpriteTable.GetSprite("I_icon_ToggleGraduate_00");

    protected override string OnGetMessage()
    {
        var abnormCount = 0;

        if (this.currentFacility.organization is Class cls &&
            Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(cls, out var lessonPlan))
        {
            abnormCount = lessonPlan.CourseState.AbnormalCount;
        }

        // Wraps the abnormal count in a red color tag between two localized texts, so a count of 0
        // still produces a full message.
        return Framework.I18nMgr.GetText("预计考试不达标") + "<color=#CD1616>" + abnormCount + "</color>" +
               Framework.I18nMgr.GetText("人");
    }

    protected override string OnGetTips()
    {
        // The tips show the same text as the message.
        return this.OnGetMessage();
    }

    public override void OnUIClick()
    {
        if (this.currentFacility.organization is Class cls)
        {
            UI_Main.Instance.CoursePanel.EditClass(cls);
        }
    }
}
