/*
 * Base class for line charts that show a sliding window of RangeSize points out of total points.
 * offset is zero or negative and moves the window back in time. The left and right bracket keys
 * step it, and OnEnable resets it to 0. Refresh also runs every 30 frames. Refresh rebuilds the
 * x-axis labels through GetXText, calls the subclass's RefreshChart to fill series data, then
 * scales the y-axis ceiling from series 0's maximum.
 */
using FrameworkNs;
using UnityEngine;
using XCharts;

namespace ProjectSchoolNs
{
    [DisallowMultipleComponent]
    abstract class LineChartController : MonoBehaviour
    {
        [SerializeField]
        protected LineChart lineChart;
        [SerializeField]
        protected int RangeSize;

        protected int offset;

        [SerializeField]
        protected Mode mode;

        protected enum Mode
        {
            Floor,
            Ceil10
        }

        protected abstract void RefreshChart();

        /// <summary>
        /// The default total is TotalDay plus one, so the current day is included.
        /// </summary>
        protected virtual int total => Module<TimeNs.TimeModule>.Instance.TotalDay + 1;

        protected virtual string GetXText(int x)
        {
            return (x+1).ToString();
        }

        protected virtual void Awake()
        {
            if (lineChart is null)
            {
                lineChart = GetComponentInChildren<LineChart>();   
            }
            // Initial ceiling only; RefreshYCeil replaces it on every refresh.
            lineChart.yAxis0.ceilRate = 10;
        }

        protected virtual void OnEnable()
        {
            offset = 0;
            Refresh();
        }

        protected virtual void Update()
        {
            if (Input.GetKeyDown(KeyCode.LeftBracket))
            {
                offset -= 1;
                // Keeps the window start at or after zero: total 20 and RangeSize 14 give a lower
                // bound of -6. When total is below RangeSize the bound is positive, and the next
                // Min keeps offset at 0.
                offset = Mathf.Max(RangeSize - total, offset);
                offset = Mathf.Min(offset, 0);
                Refresh();
            }
            else if (Input.GetKeyDown(KeyCode.RightBracket))
            {
                // Stepping right is only capped at 0, the newest window.
                offset += 1;
                offset = Mathf.Min(offset, 0);
                Refresh();
            }
            else if (Time.frameCount % 30 == 0)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            lineChart.xAxis0.ClearData();

            var count = total;
            int end = count;
            // At or below RangeSize points, the window covers them all. Otherwise end = count +
            // offset, floored at RangeSize: 20 points, RangeSize 14 and offset -3 give end 17 and
            // start 3.
            if (count > RangeSize)
            {
                end = Mathf.Max(RangeSize, count + offset);
            }
            int start = Mathf.Max(0, end - RangeSize);

            // Always adds RangeSize labels, even past the last point: 5 days with RangeSize 14 are
            // labelled 1 to 14.
            for (int i = 0; i < RangeSize; i++)
            {
                var d = start + i;
                lineChart.xAxis0.AddData(GetXText(d));
            }

            RefreshChart();
            RefreshYCeil();
        }

        private void RefreshYCeil()
        {
            // Series 0's maximum is floored at 1, so empty or small data gives a log of 0.
            var log = Mathf.Log10(Mathf.Max(lineChart.series.GetSerie(0).yMax, 1f));
            // Floor rounds down and keeps the exponent at least 1; Ceil10 rounds up. For yMax 350
            // the log is about 2.54, giving ceilRate 100 in Floor and 1000 in Ceil10.
            int exp = mode switch
            {
                Mode.Floor => Mathf.Max(1, Mathf.FloorToInt(log)),
                Mode.Ceil10 => Mathf.CeilToInt(log),
            };
            lineChart.yAxis0.ceilRate = (int)Mathf.Pow(10f, exp);

            lineChart.yAxis0.axisLabel.show = false;
            lineChart.yAxis0.axisLabel.show = true;
        }
    }
}
