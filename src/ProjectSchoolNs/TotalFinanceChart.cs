/*
 * Line chart that uses the base controller's day count and labels; its RefreshChart adds no series
 * data.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    internal class TotalFinanceChart : LineChartController
    {
        protected override void RefreshChart()
        {
        }
    }
}
