/*
 * Fills a student's exam tip panel: a portrait of the student's course state, an overall verdict
 * with a colored background, and a warning block for each subject category whose requirement is
 * not yet met. SetData refreshes the portrait, builds the blocks on first use, then compares each
 * category's requirement with the estimated or current value.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace ProjectSchoolNs.UINs
{
    public class LittleGreenStudentTips : MonoBehaviour
    {
        public TMP_Text wholeStateText;
        public UnityEngine.UI.Image wholeStateBG;
        public UnityEngine.Transform subjectContainer;
        /// <summary>
        /// Built once on the first SetData and reused; index i matches Course.CategoryTypeList[i].
        /// </summary>
        private SubjectKnowledgeStateBlock[] blocks;
        public StudentStudyStatusUIElement portrait;


        public void SetData(ClassLessonPlan classLessonPlan, Student student)
        {
            RefreshPortrait(classLessonPlan, student);
            if (blocks == null)
            {
                // Any existing children are cleared before the blocks are created.
                Helpers.DestroyAllChild(subjectContainer);
                blocks = new SubjectKnowledgeStateBlock[Course.CategoryTypeList.Length];
                for (var i = 0; i < Course.CategoryTypeList.Length; i++)
                {
                    var cat = Course.CategoryTypeList[i];
                    var block = ObjectTable.GetUIDataInstanceComponment<SubjectKnowledgeStateBlock>("", UILayer.MiddleUI, subjectContainer);
                    block.Init(cat, false);
                    blocks[i] = block;
                }
            }


            var prop = student.SecondProperty;
            float[] pointEstimations = null;
            CharacterCourseState currentState = default;
            // Estimates come from the plan of the student's own class, not from the
            // classLessonPlan argument, which only feeds the portrait.
            if (student.OwnerClass && Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(student.OwnerClass, out var plan))
            {
                if (plan.CourseState.CharacterCourseStates.TryGetValue(student.CharacterEntity.Id, out currentState))
                {
                    pointEstimations = new[] {
                    currentState.EstimatedPoint0,
                    currentState.EstimatedPoint1,
                    currentState.EstimatedPoint2,
                    currentState.EstimatedPoint3 };
                }
            }
            if (!currentState.IsNormal)
            {
                wholeStateText.text = Framework.I18nMgr.GetText("预计考试不通过", null);
                wholeStateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            }
            else
            {
                // Major progress of 0.6 or more counts as already passed.
                if (student.GetMajorProgress(prop) >= 0.6f)
                {
                    wholeStateText.text = Framework.I18nMgr.GetText("考试已通过", null);
                    wholeStateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_awesomeColor;
                }
                else
                {
                    wholeStateText.text = Framework.I18nMgr.GetText("预计考试能通过", null);
                    wholeStateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                }
            }
            // The requirement comes from the factors GetNextSmoothLevel returns for the student's
            // level.
            var factors = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
            var reqire = student.GetMajorRequirementStruct(factors);
            for (var i = 0; i < Course.CategoryTypeList.Length; i++)
            {
                var cat = Course.CategoryTypeList[i];
                var req = reqire.GetValueFromType(cat);
                if (req > 0)
                {
                    // Estimates are indexed by the category's integer value, so a category must
                    // map to 0 through 3 here; without estimates the student's current property is
                    // used. Example: requirement 50 with value 42 shows the block, 55 hides it.
                    var cur = pointEstimations == null ? prop.GetValueFromType(cat) : pointEstimations[(int)cat];
                    var state = cur >= req;
                    blocks[i].gameObject.SetActive(!state);
                }
                else
                {
                    // A category with no positive requirement never shows a block.
                    blocks[i].gameObject.SetActive(false);
                }
            }
        }

        private void RefreshPortrait(ClassLessonPlan classLessonPlan, Student student)
        {
            // With no course state for the student in this plan, the portrait is emptied.
            var stateHas = classLessonPlan.CourseState.CharacterCourseStates.TryGetValue(student.CharacterEntity.Id, out var courseState);
            if (!stateHas)
            {
                portrait.SetEmpty();
                return;
            }
            portrait.SetData(student, courseState);
        }
    }
}
