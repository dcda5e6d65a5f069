// Stand-in for XCharts (namespace XCharts): charts keep their series data, axis labels and palette; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace XCharts
{
    public class SerieData
    {
        public string name;
        public double value;
    }

    public class Serie
    {
        public string name;
        public bool show = true;
        public readonly List<SerieData> data = new List<SerieData>();

        public float yMax
        {
            get
            {
                double max = 0;
                foreach (var d in data) if (d.value > max) max = d.value;
                return (float)max;
            }
        }

        public void ClearData() => data.Clear();

        public void AddYData(double value, string dataName = null) => data.Add(new SerieData { value = value, name = dataName });
    }

    public class Series
    {
        readonly List<Serie> list = new List<Serie>();

        public int Count => list.Count;

        // Series are made on first use, as the chart's inspector set-up would have them.
        public Serie GetSerie(int index)
        {
            while (list.Count <= index) list.Add(new Serie());
            // The list grows to reach any index here, so AddData and SetActive never miss;
            // XCharts' GetSerie gives null for an index with no serie.
            return list[index];
        }

        public void SetActive(int index, bool active) => GetSerie(index).show = active;
    }

    public class AxisLabel
    {
        public bool show = true;
    }

    public class Axis
    {
        public int ceilRate;
        public AxisLabel axisLabel = new AxisLabel();
        public readonly List<string> data = new List<string>();

        public void ClearData() => data.Clear();

        public void AddData(string category) => data.Add(category);
    }

    public class ChartTheme
    {
        public List<Color32> colorPalette = new List<Color32>();
    }

    public abstract class BaseChart : MonoBehaviour
    {
        public Series series = new Series();
        public ChartTheme theme = new ChartTheme();
        public bool animationEnabled = true;

        public void ClearData()
        {
            for (int i = 0; i < series.Count; i++) series.GetSerie(i).ClearData();
        }

        public void AddData(int serieIndex, double value, string dataName = null) => series.GetSerie(serieIndex).AddYData(value, dataName);

        public void AnimationEnable(bool flag) => animationEnabled = flag;

        /// <summary>
        /// RefreshChart does nothing here, since nothing is drawn; in XCharts it marks the chart so
        /// that it is redrawn.
        /// </summary>
        public void RefreshChart() { }
    }

    public class PieChart : BaseChart { }

    public class LineChart : BaseChart
    {
        public Axis xAxis0 = new Axis();
        public Axis yAxis0 = new Axis();
    }
}
