/*
 * Line chart whose serialized toggles show or hide the series at the same index. It uses the base
 * controller's day-based total and labels with a 14-point window, and its RefreshChart adds no
 * series data.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    internal class FinancialtotalChart : LineChartController
    {
        [SerializeField]
        private Toggle[] toggles = Array.Empty<Toggle>();

        protected override void Awake()
        {
            base.Awake();

            RegisterEvents();

            // This is set after base.Awake, so it overrides the serialized RangeSize before
            // OnEnable's first Refresh reads it.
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
