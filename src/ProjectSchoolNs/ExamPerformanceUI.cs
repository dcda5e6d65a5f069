/*
 * Shows one major's exam result as an animated card and, as its tips, a per-grade breakdown. The
 * card keeps the last result it was given, staggers its entry tween by the result's display index,
 * counts the score up, and colours the pass and perfect counts by assessment. Its tips build an
 * ExamPerformanceMajorCardTips from that stored result, and tips stay off while the entry tween is
 * still playing.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.OrganizationSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.UINs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.ExamNs;
using UnityExtensions.Tween;
using static Zennerix.TaskRunner;
using ProjectSchoolNs.HighlightFrameNs;

#nullable enable
namespace ProjectSchoolNs
{
    public class ExamPerformanceMajorCard : DataUIWidgetBase<MajorExamResult>
    {
        public TextMeshProUGUI examAssessText;
        public TextMeshProUGUI passCount;
        public TextMeshProUGUI bestCount;
        public TextMeshProUGUI score;
        public TargetSchoolMajorUIBlock majorShower;
        public TweenPlayer tween;
        public ChangeNumberByTime scoreEffect;
        public TweenPlayer prefectTween;

        protected override void OnSetData(MajorExamResult data)
        {
            if (GenericData == null)
                return;
            RefreshUI(data);
        }
        TaskObj? tweenTask;
        int taskVersion;
        /// <summary>
        /// Last data passed to RefreshUI, reused by GetTipsData.
        /// </summary>
        MajorExamResult? result;
        protected override void RefreshUI(MajorExamResult data)
        {
            if (data == null)
                return;
            result = data;
            // The entry tween is scheduled only while it has not yet finished, so refreshing a
            // card already shown does not replay it.
            if (tween.normalizedTime < 1)
            {
                // Cards are staggered half a second apart by display index, so index 3 starts
                // after 1.5 seconds; the out version lets OnDisable cancel this exact task.
                tweenTask = TaskRunner.Instance.RunDelayTask(out taskVersion, data.displayIndex * 0.5f, true, () =>
                {
                    tween.SetForwardDirectionAndEnabled();
                    if (data.ExamAssess == ExamAssess.perfect)
                    {
                        // For a perfect result the extra tween starts only once the entry tween
                        // reaches its end.
                        tween._onForwardArrived.AddListener(() =>
                        {
                            prefectTween.SetForwardDirectionAndEnabled();
                        });
                    }
                });
            }
            var t = TextTable.GetExamAssess(data.ExamAssess);
            majorShower.SetData(data.studentSource, data.studentSource.targetMajor);
            scoreEffect.InitInt(data.SchoolScore, (s) =>
            {
                score.text = "+" + s;
            });
            scoreEffect.key = score.gameObject;
            scoreEffect.SetTarget(data.SchoolScore);
            // The total is failed plus passed, so 7 passed and 3 failed shows as 7/10.
            var count = data.FailCount + data.PassedCount;
            passCount.text = (data.PassedCount).ToString() + "/" + (count).ToString();
            passCount.color = t.color;
            bestCount.text = data.PerfectCount.ToString();
            bestCount.color = TextTable.GetExamAssess(ExamAssess.perfect).color;
            examAssessText.text = t.text;
            examAssessText.color = t.color;

        }
        void RefreshScore()
        {

        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Cancelling the pending delayed task keeps the entry tween from starting on a card
            // that has been disabled.
            if (tweenTask != null)
            {
                TaskRunner.Instance.CancelTask(tweenTask, taskVersion);
            }
        }
        protected override bool Tipsable
        {
            get
            {
                // Returns false while the entry tween is enabled and unfinished, so tips do not
                // open mid-animation.
                if (tween != null && tween.isActiveAndEnabled && tween.normalizedTime < 1)
                    return false;
                return true;
            }
        }
        protected override GameObject GetTipsData()
        {
            // The tips widget is created on the middle UI layer and filled with the stored result.
            var componment = ObjectTable.GetUIDataInstanceComponment<ExamPerformanceMajorCardTips>("ExamPerformanceMajorCardTips", UILayer.MiddleUI);
            componment.SetData(result);
            return componment.gameObject;
        }
    }
    /// <summary>
    /// Per-grade breakdown: entry i of GradeResult is written into gradeConfig[i], so gradeConfig
    /// needs at least as many entries as there are grade results.
    /// </summary>
    public class ExamPerformanceMajorCardTips : DataUIWidgetBase<MajorExamResult>
    {

        public TargetSchoolMajorUIBlock majorShower;
        [Serializable]
        public struct GradeShower
        {
            public GameObject empty;
            public TextMeshProUGUI examAssessText;
            public TextMeshProUGUI passCount;
            public TextMeshProUGUI bestCount;
            public TextMeshProUGUI score;
            public TextMeshProUGUI detialData;
        }
        public GradeShower[] gradeConfig;
        protected override void OnSetData(MajorExamResult data)
        {
            if (GenericData == null)
                return;
            RefreshUI(data);
        }
        protected override void RefreshUI(MajorExamResult data)
        {
            if (data == null)
                return;
            majorShower.SetData(data.studentSource, data.studentSource.targetMajor);
            for (int i = 0; i < data.GradeResult.Count; i++)
            {
                var t = TextTable.GetExamAssess(data.GradeResult[i].ExamAssess);
                var count = data.GradeResult[i].TotalCount;
                // The empty marker shows for grades with no students counted.
                gradeConfig[i].empty.SetActive(data.GradeResult[i].TotalCount == 0);
                gradeConfig[i].passCount.text = (data.GradeResult[i].PassedCount).ToString() + "/" + (count).ToString();
                gradeConfig[i].passCount.color = t.color;
                gradeConfig[i].bestCount.text = data.GradeResult[i].PerfectCount.ToString();
                gradeConfig[i].bestCount.color = TextTable.GetExamAssess(ExamAssess.perfect).color;
                gradeConfig[i].examAssessText.text = t.text;
                gradeConfig[i].examAssessText.color = t.color;
                gradeConfig[i].score.text = "+" + data.GradeResult[i].SchoolScore;
                // The detail text is hidden for every grade row filled here.
                gradeConfig[i].detialData.gameObject.SetActive(false);
            }
        }
    }


}
