/*
 * Plots exam history as four line series (total, passed, failed and normal graduates) over a
 * window of RangeSize records, and shows the latest record's counts as text. The base
 * LineChartController calls Refresh on enable, on the bracket keys and every 30 frames. Refresh
 * fills the x axis from this class's total and GetXText, then calls the RefreshChart override
 * here. That override computes the same window start and end from total and offset, so the data
 * points line up with the labels. Awake links child toggle i to series i so each series can be
 * hidden.
 */
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.ExamNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    internal class ExamChart: LineChartController
    {
        Toggle[] toggles;

        [SerializeField]
        RectTransform textParent;

        [SerializeField]
        Button showExamPerformanceButton;

        [SerializeField]
        private GameObject placeHolder;

        TextMeshProUGUI[] texts;

        /// <summary>
        /// Each exam record is one x-axis point, so the window length counts records, not days.
        /// </summary>
        protected override int total => Module<ExaminationModule>.Instance.ExamResultRecords.Count;

        /// <summary>
        /// Maps a record index to a year and a season, with four seasons per year: index 5 gives
        /// year 2 and season text 2 (5 % 4 + 1).
        /// </summary>
        protected override string GetXText(int week)
        {
            var year = 1 + week / 4;
            return $"{year}{Framework.I18nMgr.GetText("年")} {TextTable.GetSeasonShortText(week % 4 + 1)}";
        }

        protected override void Awake()
        {
            base.Awake();

            showExamPerformanceButton.onClick.AddListener(OnClickShowExam);
            toggles = GetComponentsInChildren<Toggle>();
            for (int i = 0; i < toggles.Length; i++)
            {
                // The lambda captures this copy of i, so each toggle changes its own series and
                // not the last loop value.
                int index = i;
                var serie = lineChart.series.GetSerie(i);
                // Requires each toggle label to have at least two characters, or Substring throws.
                serie.name = toggles[i].GetComponentInChildren<TextMeshProUGUI>().text.Substring(0,2);
                toggles[i].onValueChanged.AddListener((ison) =>
                {
                    lineChart.series.SetActive(index, ison);
                    lineChart.RefreshChart();
                });
            }

            // Only TMP children named "value" are kept; RefreshChart writes entries 0 to 3, so
            // four such texts are expected in series order.
            texts = textParent.GetComponentsInChildren<TextMeshProUGUI>().Where((tmp) => tmp.name == "value").ToArray();
        }

        private void OnClickShowExam()
        {
            Module<ExaminationModule>.Instance.ShowExamResualt(false);
        }

        protected override void RefreshChart()
        {
            // Old points are cleared so each refresh rebuilds the window from scratch.
            for (int i = 0; i < lineChart.series.Count; i++)
            {
                lineChart.series.GetSerie(i).ClearData();
            }

            int count = total;
            var end = count;
            // Uses the same window math as the base Refresh: with 20 records, RangeSize 14 and
            // offset -3, end is max(14, 17) = 17 and the loop adds records 3 to 16.
            if (count > RangeSize)
            {
                end = Mathf.Max(RangeSize, count + offset);
            }

            var hasData = count > 0;
            textParent.gameObject.SetActive(hasData);
            // The performance button appears only while a school exam result exists.
            showExamPerformanceButton.gameObject.SetActive(Module<ExaminationModule>.Instance.SchoolExamResult != null);

            // The placeholder replaces the value texts when there are no records.
            placeHolder.SetActive(!hasData);
            for (int j = Mathf.Max(0, end - RangeSize); j < end; j++)
            {
                var record = Module<ExaminationModule>.Instance.ExamResultRecords[j];
                lineChart.series.GetSerie(0).AddYData(record.TotalCount);
                lineChart.series.GetSerie(1).AddYData(record.PassedCount);
                lineChart.series.GetSerie(2).AddYData(record.FailCount);
                lineChart.series.GetSerie(3).AddYData(record.NormalGraduateCount);
            }

            // The value texts use ExamResultRecord, which is separate from the windowed list, and
            // keep their old values when it is null.
            var record_ = Module<ExaminationModule>.Instance.ExamResultRecord;
            if (record_ != null)
            {
                texts[0].text = record_.TotalCount.ToString() + "人";
                texts[1].text = record_.PassedCount.ToString() + "人";
                texts[2].text = record_.FailCount.ToString() + "人";
                texts[3].text = record_.NormalGraduateCount.ToString() + "人";
            }
        }
    }
}
