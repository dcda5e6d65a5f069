/*
 * Drives one category row of the exam-preparation display: a slider for current points against the
 * pass line, point and score texts, and a tips hook. Three SetData overloads choose the state. The
 * eight-argument form shows score and passed count and builds its tip on demand. The six-argument
 * form shows the score and sets preset tip text. The three-argument form switches to the no-exam
 * state with an empty slider. The later two forms null-check every optional reference, while the
 * first writes to noExamGo, scoreGo, pointTxt and scoreTxt directly, so those must be assigned.
 */
using static FrameworkNs.Framework;
using ProjectSchoolNs.CourseNs;
using UnityEngine;

using UnityEngine.UI;
using TMPro;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.ExamNs;

namespace ProjectSchoolNs.UINs
{
    public class ExamPreparationDetialElement : MonoBehaviour
    {
        public SampleSlider pointSlider;
        public TMP_Text pointTxt;
        [SerializeField]
        private TMP_Text scoreTxt;
        [SerializeField]
        private TMP_Text passedTxt;
        [SerializeField]
        private GameObject passedGo;
        [SerializeField]
        private GameObject scoreGo;
        [SerializeField]
        private GameObject noExamGo;
        public TipsBlock pointTips;
        public GameObject mark;
        public GameObject NoTarget;
        public Image expectedProgress;

        public void SetData(CategoryType categoryType, float passedLine, int curPoint, int requestPoint, int maxPoint, int score, int passedCount, int totalCount)
        {
            noExamGo.SetActive(false);
            scoreGo.SetActive(true);
            if (passedGo)
            {
                passedGo.SetActive(true);
            }
            // Casting to float before dividing keeps the fraction; integer division would turn
            // 30/120 into 0 instead of 0.25. A maxPoint of 0 gives infinity, or NaN when curPoint
            // is also 0, rather than an exception.
            pointSlider.value = (float)curPoint / maxPoint;
            // passedLine is set directly with no scaling by maxPoint, so it must already be on the
            // same 0 to 1 scale as the slider value.
            pointSlider.TargetValue = passedLine;

            pointTxt.text = $"{curPoint}";
            scoreTxt.text = I18nMgr.GetFormartText("分数：完成度组件", "{0}<size=14>分</size>", score);
            if (passedTxt)
            {
                passedTxt.text = $"{passedCount}";
            }
            if (pointTips)
            {
                // The delegate runs only when the tip is requested; it captures categoryType and
                // creates a new CommonPropertyTips on the middle UI layer on every call.
                pointTips.getTipsObject = () =>
                {
                    CommonPropertyTips tips = ObjectTable.GetUIDataInstanceComponment<CommonPropertyTips>(nameof(CommonPropertyTips), UILayer.MiddleUI);
                    tips.TitleText.text = TextTable.GetCategoryTypeText(categoryType);
                    tips.TypeText.text = I18nMgr.GetText("基础属性");
                    tips.DesText.text = TextTable.GetCategoryTypePropertyDes(categoryType);
                    return tips.gameObject;
                };
            }
        }
        public void SetData(CategoryType categoryType, float passedLine, int curPoint, int requestPoint, int maxPoint, int score)
        {
            if (noExamGo) { noExamGo.SetActive(false); }
            if (scoreGo) { scoreGo.SetActive(true); }
            if (passedGo) { passedGo.SetActive(true); }
            pointSlider.value = (float)curPoint / maxPoint;
            pointSlider.TargetValue = passedLine;
            if (pointTxt)
            {
                pointTxt.text = $"{curPoint}";
            }
            if (scoreTxt)
            {
                scoreTxt.text = I18nMgr.GetFormartText("分数：完成度组件", "{0}<size=14>分</size>", score);
            }
            if (pointTips)
            {
                // Unlike the eight-argument form, the tip here is preset category text rather than
                // an object built when requested.
                pointTips.OverrideTipsData = TextTable.CategoryTypePerpertyText(categoryType);
            }
        }
        public void SetData(CategoryType categoryType, float passedLine, int curPoint)
        {
            if (noExamGo) { noExamGo.SetActive(true); }
            if (scoreGo) { scoreGo.SetActive(false); }
            if (passedGo) { passedGo.SetActive(false); }
            // The fill is zero but the pass line is still set, so the threshold mark shows even
            // with no exam data.
            pointSlider.value = 0;
            pointSlider.TargetValue = passedLine;
            if (pointTxt)
            {
                pointTxt.text = curPoint.ToString();
            }
            if (pointTips)
            {
                pointTips.OverrideTipsData = TextTable.CategoryTypePerpertyText(categoryType);
            }
        }
    }
}
