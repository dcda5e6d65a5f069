/*
 * Line chart whose toggles each show or hide the series at the same index and redraw the chart.
 * Awake sets RangeSize to 14 after the base setup and listener registration.
 */
using Zennerix.GameItemSystem;
using ProjectSchoolNs.WorldNs;
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    class CostChart : LineChartController
    {
        [SerializeField]
        Toggle[] toggles = Array.Empty<Toggle>();

        protected override void Awake()
        {
            base.Awake();
            RegisterEvents();
            RangeSize = 14;
        }


        void RegisterEvents()
        {
            for (var i = 0;i < toggles.Length;i++)
            {
                // Copies the loop index so each listener keeps its own series index instead of
                // sharing the loop variable.
                var index = i;
                toggles[i].onValueChanged.AddListener((bool ison) =>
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
