/*
 * A UI panel that shows how many students are on track to pass the school exam and reveals a tips
 * bar on hover. Changes in the student count open the panel when there is at least one student and
 * close it otherwise, and enabling it with no students switches the object off instead. While
 * enabled, it listens for the examination module's preview refresh and redraws the pass count, the
 * total and the progress slider from PerformanceSchoolExamResult. If that result is missing, it
 * asks the module to compute it first. Subscriptions made in Awake and OnEnable are removed in
 * OnDestroy and OnDisable respectively.
 */
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.UINs
{
    public class ExamPreparationPanel : UIPanelBase, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// Invoke on this event and on the hide event below has an empty body, so invoking either
        /// changes nothing by itself.
        /// </summary>
        public class GameEvent_ShowExamPreparationPanel : GameEvent
        {
            public override void Invoke()
            {
            }
        }

        public class GameEvent_HideExamPreparationPanel : GameEvent
        {
            public override void Invoke()
            {
            }
        }

        [SerializeField] private ExamPreparationGradeElement[] examPreparationGradeElements;
        [SerializeField] private SampleSlider sampleSlider;
        [SerializeField] private TMPro.TMP_Text progressTxt;
        [SerializeField] private TMPro.TMP_Text progressTotalTxt;
        [SerializeField] private ExamPreparationTips tips; // 提示栏

        /// <summary>
        /// Hooks student count changes when the character module exists, then runs the handler once
        /// so the panel starts open or closed to match the current roster.
        /// </summary>
        private void Awake()
        {
            if (Module<CharacterModule>.Instance != null)
            {
                Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += OnStudentCountChanged;
            }

            OnStudentCountChanged();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Module<CharacterModule>.Instance != null)
            {
                Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= OnStudentCountChanged;
            }
        }

        /// <summary>
        /// Any count above zero opens the panel and an empty list closes it, so losing the last
        /// student closes the panel.
        /// </summary>
        private void OnStudentCountChanged()
        {
            if (Module<CharacterModule>.Instance.StudentSubModule.studentList.Count > 0)
            {
                OpenPanel();
            }
            else
            {
                ClosePanel();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // With no students the object switches itself off and returns before subscribing, so
            // no preview refresh reaches it. If OnDisable then runs its removal, taking out a
            // delegate that was never added is a no-op for a C# event.
            if (Module<CharacterModule>.Instance.StudentSubModule.studentList.Count <= 0)
            {
                this.gameObject.SetActive(false);
                isOpen = false;
                return;
            }

            // Draws now rather than waiting for the next OnRefreshPreviewResult.
            RefreshGradePassRate();
            if (Module<ExaminationModule>.Instance != null)
            {
                Module<ExaminationModule>.Instance.OnRefreshPreviewResult += RefreshGradePassRate;
            }
        }

        protected override void OnDisable()
        {
            if (Module<ExaminationModule>.Instance != null)
            {
                Module<ExaminationModule>.Instance.OnRefreshPreviewResult -= RefreshGradePassRate;
            }

            base.OnDisable();
        }

        void RefreshGradePassRate()
        {
            // A missing result triggers RefreshPerformance and a second read. If that still yields
            // null, the counts fall back to zero and the slider is left untouched.
            SchoolExamResult result = Module<ExaminationModule>.Instance.PerformanceSchoolExamResult;
            if (result == null)
            {
                Module<ExaminationModule>.Instance.RefreshPerformance();
                result = Module<ExaminationModule>.Instance.PerformanceSchoolExamResult;
            }

            int passCount = result?.PassedCount ?? 0;

            // 计算个人主修达成率
            float rateSum = 0f;
            foreach (var item in Module<CharacterModule>.Instance.StudentSubModule.studentList)
            {
                if (item.Job is Student student)
                {
                    // Each Student job adds the sum of its values over categories 0 to 3 that
                    // carry a positive requirement, for the level returned by GetNextSmoothLevel,
                    // divided by the sum of those requirements. For example, requirements 10, 0,
                    // 5, 0 against values 8, 3, 5, 1 give 13 / 15 ≈ 0.87: category 1 is skipped on
                    // both sides, and a student above every requirement adds more than 1.
                    float nextGrade = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
                    SecondProperty requirement = student.GetMajorRequirement(nextGrade);
                    float sumRequirement = 0f;
                    float sum = 0f;
                    for (int i = 0; i < 4; i++)
                    {
                        CategoryType category = (CategoryType)i;
                        float value = requirement.GetValueFromType(category);
                        if (value <= 0f)
                        {
                            continue;
                        }

                        sumRequirement += value;
                        sum += student.SecondProperty.GetValueFromType(category);
                    }

                    // A requirement with no positive category adds zero rather than dividing by
                    // zero.
                    if (sumRequirement <= 0f)
                    {
                        rateSum += 0f;
                    }
                    else
                    {
                        rateSum += sum / sumRequirement;
                    }
                }
            }

            // Like the pass count, this line guards against a null result.
            int totalCount = result?.TotalCount ?? 0;

            // The slider shows the result's MajorProgress against a fixed target of 0.6.
            if (sampleSlider && result != null)
            {
                sampleSlider.value = Module<ExaminationModule>.Instance.PerformanceSchoolExamResult.MajorProgress;
                sampleSlider.TargetValue = 0.6f;
            }

            if (progressTxt)
            {
                progressTxt.text = string.Format("{0}", passCount);
                progressTotalTxt.text = string.Format("/{0}", totalCount);
                // Strictly fewer passes than the total uses the warning color, so 3/5 is marked
                // bad while 5/5, or 0/0 with no result, uses the good color. The total text takes
                // the same color passed through ColorHelper.ReplateA with 0.4.
                if (passCount < totalCount)
                {
                    progressTxt.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                    progressTotalTxt.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_notgood, 0.4f);
                }
                else
                {
                    progressTxt.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                    progressTotalTxt.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.4f);
                }
            }
        }

        /// <summary>
        /// Hovering plays the tips bar's TweenPlayer forward, and OnPointerExit plays it backward.
        /// </summary>
        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            tips.GetComponent<UnityExtensions.Tween.TweenPlayer>().SetForwardDirectionAndEnabled();
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            tips.GetComponent<UnityExtensions.Tween.TweenPlayer>().SetBackDirectionAndEnabled();
        }
    }
}
