/*
 * Tip panel that, each time it is enabled, shows how many students currently pass out of the total
 * and how many days remain. The pass result comes from the examination module, which is asked to
 * refresh first if it has none cached. Counts are colored not-good while some students fail and
 * good otherwise, with the total drawn in the same color at 60% alpha.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ExamPreparationTips : MonoBehaviour
    {
        [SerializeField]
        Transform gradeTargetMajorElementParent;

        [SerializeField]
        GradeTargetMajorElement gradeTargetMajorElementPrefab;

        SimpleElementContainer<GradeTargetMajorElement> gradeTargetMajorElements;

        [SerializeField]
        TextMeshProUGUI timeRemaining;
        [SerializeField]
        TMP_Text progressTxt, progressTotalTxt;
        private void OnEnable()
        {
            var schoolExamResult = Module<ExamNs.ExaminationModule>.Instance.PerformanceSchoolExamResult;
            if (schoolExamResult == null)
            {
                // RefreshPerformance runs only when no result is cached, and the property is read
                // again afterwards.
                Module<ExamNs.ExaminationModule>.Instance.RefreshPerformance();
                schoolExamResult = Module<ExamNs.ExaminationModule>.Instance.PerformanceSchoolExamResult;
            }
            var total = schoolExamResult.TotalCount;
            var pass = schoolExamResult.PassedCount;
            // Only progressTxt is checked; progressTotalTxt is used inside the same branch without
            // its own check.
            if (progressTxt != null)
            {
                progressTxt.text = $"{pass}";
                progressTotalTxt.text = $"/{total}";
                // A zero total counts as good, so 0/0 and 5/5 show the good color while 3/5 shows
                // not-good.
                if (pass < total && total != 0)
                {
                    progressTxt.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                    progressTotalTxt.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_notgood, 0.6f);
                }
                else
                {
                    progressTxt.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                    progressTotalTxt.color = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.6f);
                }
            }

            RefreshTimeRemaining();
        }

        private void RefreshTimeRemaining()
        {
            // Days count toward day 4, e.g. day 1 shows 3 days; on day 4 the same-day text appears
            // in the bad color, and later days give negative counts on the normal path.
            var leftDays = 4 - Module<TimeModule>.Instance.Day;
            if (leftDays == 0)
            {
                timeRemaining.text = FrameworkNs.Framework.I18nMgr.GetText("今日考试", "今日考试") ?? "";
                timeRemaining.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                return;
            }
            timeRemaining.text = $"{leftDays}{FrameworkNs.Framework.I18nMgr.GetText("天")}";
            timeRemaining.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
        }
    }

}
