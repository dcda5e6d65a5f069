/*
 * Counts finished exams whose overall assessment compares to examAssess under compareType, as
 * reported by ExaminationModule.
 */
using System;
using ProjectSchoolNs.ExamNs;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class ExamEvaluationStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private CompareType compareType = CompareType.GreaterThanOrEqual;

        [SerializeField] private ExamAssess examAssess;

        protected override void OnSetup()
        {
            Module<ExaminationModule>.Instance.OnFinishExam += OnCalcExam;
        }

        protected override void OnShutdown()
        {
            Module<ExaminationModule>.Instance.OnFinishExam -= OnCalcExam;
        }

        private void OnCalcExam(SchoolExamResult schoolExamResult)
        {
            // Exams with no attended students add nothing.
            if (schoolExamResult.AttendedStudents.Count <= 0)
            {
                return;
            }

            // Both assessments become scores of 10 minus their enum value. An assessment with
            // value 2 scores 8 and one with value 4 scores 6, so a lower enum value gives a higher
            // score. ConditionUtil.Compare runs on these scores rather than on the raw enum
            // values.
            var examinationScore = 10 - (int)schoolExamResult.ExamAssess;
            var lesScore = 10 - (int)examAssess;

            if (!ConditionUtil.Compare(examinationScore, lesScore, compareType))
            {
                return;
            }

            AddOne();
        }
    }
}
