/*
 * Shows the school's total exam score by counting the label up from 0 to SchoolScore with
 * ChangeNumberByTime. It fills the grid view with one entry per major result, in the dictionary's
 * enumeration order, and plays a UI sound.
 */
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class ExamPerformanceScorePartPage : ExamPerformancePartPage
    {
        [SerializeField]
        GridView majorScorePanel;

        public TextMeshProUGUI totalScore;
        public ChangeNumberByTime scoreEffect;

        /// <summary>
        /// Buffer reused between calls and cleared at the start of each SetData.
        /// </summary>
        System.Collections.Generic.List<ExamNs.MajorExamResult> resultsList = new System.Collections.Generic.List<ExamNs.MajorExamResult>();
        public override void SetData(ExamNs.SchoolExamResult schoolExamResult)
        {
            // Each step of the counter writes its current int into the total score text.
            scoreEffect.InitInt(0, (s) =>
            {
                totalScore.text = s.ToString();
            });
            scoreEffect.key = totalScore.gameObject;
            scoreEffect.SetTarget(schoolExamResult.SchoolScore);
           
            resultsList.Clear();
            resultsList.AddRange(schoolExamResult.MajorResult.Values);
            majorScorePanel.UpdateContents(resultsList);
            FrameworkNs.Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/ExpBar 1");
        }
    }
}
