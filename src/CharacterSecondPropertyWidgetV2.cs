/*
 * Shows a student's current major progress score and, for each course category, a slider comparing
 * a second-property value with the pass requirement of the target major. AfterChangeData
 * subscribes RefreshUI to the student's OnSecondPropertyChanged and to the exam module's
 * OnExamEnd, and BeforeChangeData removes both. RefreshUI first builds two four-entry arrays,
 * indexed by the CategoryType cast to int, from the class lesson plan: the scaled requirement
 * maximums and the estimated points. It then walks Course.CategoryTypeList and fills the
 * detialElements entry at the same position. Non-students hide the widget.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using TMPro;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.UINs;
using Helpers2;

public class CharacterSecondPropertyWidgetV2 : DataUIBase<Character>
{
    [SerializeField] ExamPreparationDetialElement[] detialElements;

    float[] secondPropertyTargets;
    float[] secondPropertyMax;

    [LabelText("当前考试分数的TMP")]
    public TextMeshProUGUI currentScoreText;

    [LabelText("当前考试分数的进度条")]
    public Image currentScoreFill;

    protected override void BeforeChangeData(Character oldData)
    {
        base.BeforeChangeData(oldData);
        // The exam handler is removed before the student check, so it is dropped even when the old
        // character was not a student. Removing a handler twice also clears a second copy if one
        // was added.
        Module<ExaminationModule>.Instance.OnExamEnd -= RefreshUI;
        Module<ExaminationModule>.Instance.OnExamEnd -= RefreshUI;
        if (oldData == null || oldData.Job is not Student target) return;
        target.OnSecondPropertyChanged -= RefreshUI;
        target.OnSecondPropertyChanged -= RefreshUI;
    }
    protected override void AfterChangeData(Character newData)
    {
        base.AfterChangeData(newData);
        if (newData == null || newData.Job is not Student target) return;

        target.OnSecondPropertyChanged += RefreshUI;
        Module<ExaminationModule>.Instance.OnExamEnd += RefreshUI;
    }

    protected override void RefreshUI(Character data)
    {
        if (data == null || data.Job is not Student student)
        {
            gameObject.SetActive(false);
            return;
        }

        // The thresholds on the PercentNoSignInt value are: below 60 shows the bad colors, 100 or
        // above shows the awesome colors, and anything else shows the good colors.
        // currentScoreFill is used later outside this check, so it must be assigned even when the
        // text is not.
        if (currentScoreText)
        {
            currentScoreText.text = FrameworkNs.Framework.I18nMgr.GetFormartText(null, "{0}",
                student.GetCurrentMajorProgress().PercentNoSignInt());
            if (student.GetCurrentMajorProgress().PercentNoSignInt() < 60)
            {
                currentScoreText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                currentScoreFill.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            }
            else if (student.GetCurrentMajorProgress().PercentNoSignInt() >= 100)
            {
                currentScoreText.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                currentScoreFill.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
            }
            else
            {
                currentScoreText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                currentScoreFill.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
            }
        }

        // Progress above 1, such as 1.2, fills the bar completely.
        currentScoreFill.fillAmount = Mathf.Clamp01(student.GetCurrentMajorProgress());

        if (student.OwnerClass != null &&
            Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(student.OwnerClass, out var plan))
        {
            var targetMajor = student.TargetMajor;
            // Holds one requirement for each of the four estimated points. Each requirement is
            // scaled by the smooth level for the student's level divided by 3, so a requirement of
            // 30 stays 30 at level 3 and becomes 15 at 1.5.
            var targetCorrect = new float[4];
            targetMajor.FinalrequirementStruct.FillArray(targetCorrect);

            for (int i = 0; i < targetCorrect.Length; i++)
            {
                var flowOut = Module<GameLoopSpeedModule>.Instance.
                    GetNextSmoothLevel(student.Level);
                targetCorrect[i] *= flowOut / 3f;
            }

            secondPropertyMax = targetCorrect;
            // A student with no course state in the plan gets zero estimates rather than null, so
            // the expected bar still uses the estimate branch.
            if (plan.CourseState.CharacterCourseStates.
                TryGetValue(student.CharacterEntity.Id, out var state))
            {
                secondPropertyTargets = new[] { state.EstimatedPoint0,
            state.EstimatedPoint1, state.EstimatedPoint2,
            state.EstimatedPoint3 };
            }
            else
            {
                secondPropertyTargets = new float[4];
            }
        }
        else
        {
            // Without a class or plan, both arrays are cleared. The loop then falls back to the
            // per-category pass requirement, and the expected bar mirrors the current value.
            secondPropertyTargets = null;
            secondPropertyMax = null;
        }

        gameObject.SetActive(true);

        var target = student.TargetMajor;
        // detialElements is indexed by position, but the arrays are indexed by (int)categoryType.
        // The array needs at least as many entries as CategoryTypeList, and the cast values must
        // stay within 0..3 when the arrays exist.
        for (int i = 0; i < Course.CategoryTypeList.Length; i++)
        {
            CategoryType categoryType = Course.CategoryTypeList[i];
            float value = student.SecondProperty.GetValueFromType(categoryType);
            float flow = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
            float passRequirement = target.FinalrequirementStruct.GetValueFromType(categoryType) *
                flow / 3f;

            float requireMax = passRequirement;
            if (secondPropertyMax != null)
            {
                requireMax = secondPropertyMax[(int)categoryType];
            }

            // Dividing by 0.6 places the requirement at 60% of the slider, which matches
            // TargetValue 0.6 below. For example, a requirement of 30 gives requireMax 50, so a
            // value of 25 shows 0.5.
            requireMax /= 0.6f;

            var detialElement = detialElements[i];

            var slider = detialElement.pointSlider;

            slider.value = value / requireMax;
            slider.ShowTargetProgress = false;
            slider.targetProgress = null;
            if (secondPropertyTargets != null)
            {
                var estimate = secondPropertyTargets[(int)categoryType];
                detialElement.expectedProgress.fillAmount =
                    Mathf.Clamp01(estimate / requireMax);
                // Ratios strictly between 0.6 and 1 use the good material, ratios of 1 or more use
                // the awesome material, and anything up to 0.6 uses the bad material. For example,
                // an estimate of 40 against requireMax 50 gives 0.8, which is good.
                if (estimate / requireMax > 0.6f && estimate / requireMax < 1)
                {
                    detialElement.expectedProgress.material = ColorPlatteUtil.GlobalTable.goodMatBig;
                }
                else if (estimate / requireMax >= 1)
                    detialElement.expectedProgress.material = ColorPlatteUtil.GlobalTable.awesomeMatBig;
                else
                    detialElement.expectedProgress.material = ColorPlatteUtil.GlobalTable.badMatBig;
            }
            else
            {
                detialElement.expectedProgress.fillAmount = Mathf.Clamp01(value / requireMax);
            }

            slider.TargetValue = 0.6f;

            // The value and the pass requirement are truncated to int, and the "/requirement" part
            // uses a smaller, semi-transparent black style.
            detialElement.pointTxt.text = $"{(int)value}<size=16><color=#000000B4>/{(int)passRequirement}";

            // A positive requireMax marks a category the student is tested on. The mark appears
            // once the value reaches requireMax, not merely the pass requirement.
            if (requireMax > 0)
            {
                if (detialElement.mark != null)
                {
                    detialElement.mark.SetActive(value >= requireMax);
                }
                detialElement.pointSlider.gameObject.SetActive(true);

                detialElement.pointTips.OverrideTipsData = $"{TextTable.CategoryTypePerpertyText(categoryType)}：{(int)value}/{(int)passRequirement}";
                // The tip object is built lazily when the tip opens. categoryType, value and
                // passRequirement are declared inside the loop, so each closure keeps its own
                // category's numbers.
                detialElement.pointTips.getTipsObject = () =>
                {
                    var uiObject = Zennerix.ObjectTable.GetUIDataInstanceComponment<ProjectSchoolNs.CommonPropertyTips>("CommonPropertyTips", UILayer.MiddleUI);
                    uiObject.TitleText.text = $"{TextTable.CategoryTypePerpertyText(categoryType)}：{(int)value}/{(int)passRequirement}";
                    uiObject.TypeText.text = FrameworkNs.Framework.I18nMgr.GetText("基础属性");
                    uiObject.DesText.text = TextTable.GetCategoryTypePropertyDes(categoryType);

                    return uiObject.gameObject;
                };
            }
            else
            {
                if (detialElement.mark != null)
                {
                    detialElement.mark.SetActive(false);
                }

                // A category with zero or negative requirement hides its slider, and its text
                // shows a localized label in place of the requirement.
                detialElement.pointSlider.gameObject.SetActive(false);

                detialElement.pointTips.OverrideTipsData = TextTable.CategoryTypePerpertyText(categoryType);
                    detialElement.pointTips.getTipsObject = () => {
                        var uiObject = Zennerix.ObjectTable.GetUIDataInstanceComponment<ProjectSchoolNs.CommonPropertyTips>("CommonPropertyTips", UILayer.MiddleUI);
                        uiObject.TitleText.text = TextTable.GetCategoryTypeText(categoryType);
                        uiObject.TypeText.text = FrameworkNs.Framework.I18nMgr.GetText("基础属性");
                        uiObject.DesText.text = TextTable.GetCategoryTypePropertyDes(categoryType);

                        return uiObject.gameObject;
                    };
                    if (detialElement.pointTxt)
                {
                    detialElement.pointTxt.text = $"{(int)value}<size=16><color=#000000B4>/{FrameworkNs.Framework.I18nMgr.GetText("不考")}";
                }
            }

            if (detialElement.NoTarget != null)
            {
                detialElement.NoTarget.SetActive(requireMax <= 0);
            }
        }
    }
}
