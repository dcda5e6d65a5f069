/*
 * Gathers every student's result from all majors, passed and failed together, and sorts them by
 * MajorProgress from highest to lowest. It then shows them in the grid view and plays a UI sound.
 */
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class ExamPerformanceStudentScorePartPage : ExamPerformancePartPage
    {
        [SerializeField]
        GridView studentScorePanel;

        /// <summary>
        /// Reused buffer, cleared first so students from an earlier call do not remain.
        /// </summary>
        List<ExamNs.StudentExamResult> resultsList = new List<ExamNs.StudentExamResult>();
        public override void SetData(ExamNs.SchoolExamResult schoolExamResult)
        {

            resultsList.Clear();
            // 汇集学生结果
            foreach (ExamNs.MajorExamResult item in schoolExamResult.MajorResult.Values)
            {
                resultsList.AddRange(item.PassedResults);
                resultsList.AddRange(item.FailResults);
            }
            // 排序学生结果
            resultsList.Sort((ExamNs.StudentExamResult a, ExamNs.StudentExamResult b) => b.MajorProgress.CompareTo(a.MajorProgress));
            // Comparing b to a sorts in descending order, e.g. progress 0.9 comes before 0.4;
            // List.Sort is not stable, so equal progress values have no fixed order.
            studentScorePanel.UpdateContents(resultsList);
            FrameworkNs.Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/ExpBar 1");
        }
    }
}
