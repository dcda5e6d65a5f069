using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Same setup as FinancialtotalChart: toggle i shows or hides series i, and the window is 14
    /// slots.
    /// </summary>
    internal class IncomeChart : LineChartController
    {
        [SerializeField]
        private Toggle[] toggles = Array.Empty<Toggle>();

        protected override void Awake()
        {
            base.Awake();

            RegisterEvents();

            // Overrides the inspector value before OnEnable runs its first refresh.
            RangeSize = 14;
        }

        private void RegisterEvents()
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                int index = i;
                toggles[i].onValueChanged.AddListener((ison) =>
                {
                    lineChart.series.SetActive(index, ison);
                    lineChart.RefreshChart();
                });
            }
        }

        protected override void RefreshChart()
        {
            
        }
    }
}
