/*
 * Line chart that uses the base controller's day count and labels; its RefreshChart adds no series
 * data.
 */
using FrameworkNs;

namespace ProjectSchoolNs
{
    internal class StudentCountChart: LineChartController
    {
        protected override void RefreshChart()
        {
        }
    }
}
