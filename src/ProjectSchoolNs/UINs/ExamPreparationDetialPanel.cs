/*
 * Shows one grade's exam-preparation summary: a grade icon, a pass-rate status text and one detail
 * element per course category. SetGrade first resets the header through SetEmptyCharacter. It then
 * either fills every category with zeros, when ExaminationModule has no
 * PerformanceSchoolExamResult, or passes that grade's result on. SetClass computes a class's
 * result only when it is missing before passing it on. ExamPreparationGradeElement creates this
 * panel as its tip and calls SetGrade.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using static FrameworkNs.Framework;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ExamPreparationDetialPanel : MonoBehaviour
    {
        [SerializeField]
        private Image gradeIcon;
        [SerializeField]
        private TextMeshProUGUI statusTxt;
        [SerializeField]
        private ExamPreparationDetialElement[] detialElements;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private GameObject emptyCharacterGo;
        public void SetClass(Class curClass)
        {
            // The result is computed only when absent, so an existing examinationResult is passed
            // on as it is.
            if (curClass.examinationResult == null)
            {
                Module<ExaminationModule>.Instance.CalculateClassExamResult(curClass);
            }
            // gridLevel minus one gives a zero-based index, so level 1 maps to index 0.
            SetExamResultGroup(curClass.gridLevel - 1, curClass.examinationResult);
        }

        public void SetExamResultGroup(int gradeIndex, ExamResultGroup examResultGroup)
        {
        }
        public void SetGrade(int grade)
        {
            // This runs before the null check, so the icon, default status text and full
            // visibility are set even when SetEmpty then overwrites the status.
            SetEmptyCharacter(grade, false);
            int gradeIndex = grade - 1;
            SchoolExamResult schoolExamResult = Module<ExaminationModule>.Instance.PerformanceSchoolExamResult;
            if (schoolExamResult == null)
            {
                SetEmpty();
                return;
            }
            GradeExamResult curGradeResult = schoolExamResult.GetGradeExamResult(grade);

            SetExamResultGroup(gradeIndex, curGradeResult);
        }

        private void SetEmpty()
        {
            // All three placeholders receive "0", so the status reads as a zero rate with zero of
            // zero students.
            statusTxt.text = $"{I18nMgr.GetFormartText("通过率/人", "{0}%（{1}/{2}人）", "0", "0", "0")}";
            statusTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
            float passLine = Module<ExaminationModule>.Instance.PassLine;
            for (int i = 0; i < detialElements.Length; i++)
            {
                // Elements are paired with categories by position, so CategoryTypeList needs at
                // least as many entries as detialElements.
                CategoryType categoryType = Course.CategoryTypeList[i];
                detialElements[i].SetData(categoryType, passLine, 0);
            }
        }

        public void SetEmptyCharacter(int grade, bool isEmpty)
        {
            if (gradeIcon)
            {
                gradeIcon.sprite = SpriteTable.GetStudentGradeSprite(grade);
            }
            if (statusTxt)
            {
                statusTxt.text = I18nMgr.GetText("无");
                statusTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
            }

            if (canvasGroup)
            {
                // When isEmpty is false the content is fully visible at alpha 1; when it is true
                // the content is faded to 0 and emptyCharacterGo is shown instead.
                canvasGroup.alpha = isEmpty ? 0 : 1;
            }
            if (emptyCharacterGo)
            {
                emptyCharacterGo.SetActive(isEmpty);
            }
        }
    }
}
