/*
 * Counts custom events raised through GameControlModule whose name equals eventName, using
 * ordinal, case-sensitive string equality. Each match adds one.
 */
using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class CustomTriggerStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private string eventName;

        protected override void OnSetup()
        {
            Module<GameControlModule>.Instance.OnTriggerCustomEvent += OnTriggerCustomEvent;
        }

        protected override void OnShutdown()
        {
            Module<GameControlModule>.Instance.OnTriggerCustomEvent -= OnTriggerCustomEvent;
        }

        private void OnTriggerCustomEvent(string obj)
        {
            if (obj == eventName)
            {
                AddOne();
            }
        }
    }
}
