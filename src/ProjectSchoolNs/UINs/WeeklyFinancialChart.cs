/*
 * Fills a line chart with the net money change for each day of the current week so far. Every
 * series is cleared, five x-axis labels are added, and series 0 gets a point for each day index up
 * to the current day. Each point is the net change divided by 1000, and that value also appears in
 * the point's label.
 */
using ProjectSchoolNs.DataNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 近一周财务图表
    /// </summary>
    class WeeklyFinancialChart : LineChartController
    {
        protected override void RefreshChart()
        {
            // 先清理数据
            for (int i = 0; i < lineChart.series.Count; i++)
            {
                lineChart.series.GetSerie(i).ClearData();
            }

            // 刷新表格数据
            for (var i = 0; i < 5; i++)
            {
                var day = GetXText(i);
                lineChart.xAxis0.AddData(day);


                // For example, when Day is 2, points are added for indices 0 to 2; indices 3 and 4
                // get an axis label but no point, and weekHistory is never read for them.
                if (i <= FrameworkNs.Module<TimeModule>.Instance.Day)
                {
                    var data = i<=FrameworkNs.Module<TimeModule>.Instance.Day?FrameworkNs.Module<DataModule>.Instance.weekHistory[i].netChange:0;
                    data /= 1000;
                    lineChart.series.GetSerie(0).AddYData(data, $"{i}天 {data}元");
                }
            }
        }
    }
}
