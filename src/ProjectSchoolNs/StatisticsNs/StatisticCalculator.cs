/*
 * Base for event-driven counters: Setup stores the statistics element and then calls the derived
 * OnSetup to attach handlers, and Shutdown calls OnShutdown to detach them. Handlers write through
 * SetValue, AddOne or AddValue, and the add methods saturate at ulong.MaxValue.
 */
using System;
using FrameworkNs;
using UnityEngine;
using ProjectSchoolNs.StatisticsNs;
namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public abstract class StatisticCalculator : IStatisticCalculator
    {
        protected StatisticsElement StatisticsElement;

        protected abstract void OnSetup();

        protected abstract void OnShutdown();

        public void Setup(StatisticsElement statisticsElement)
        {
            StatisticsElement = statisticsElement;
            OnSetup();
        }

        public void Shutdown()
        {
            OnShutdown();
        }

        public void SetValue(ulong value)
        {
            StatisticsElement.SetValue(value, true);
        }
        
        public void AddOne()
        {
            // Saturates instead of wrapping, so at ulong.MaxValue the value stays unchanged.
            if (StatisticsElement.Value >= ulong.MaxValue) return;
            StatisticsElement.SetValue(StatisticsElement.Value + 1, true);
        }

        public void AddValue(ulong value)
        {
            if (value == 0) return;
            var diff = ulong.MaxValue - StatisticsElement.Value;
            // Clamps to the remaining headroom; e.g. Value MaxValue-3 plus 10 gives diff 3 and
            // ends at MaxValue.
            if (value > diff)
            {
                value = diff;
            }
            StatisticsElement.SetValue(StatisticsElement.Value + value, true);
        }
        
        public void AddValue(int value)
        {
            // Zero and negative ints are dropped before the cast, so a negative value never wraps
            // to a huge ulong.
            if (value <= 0) return;
            AddValue((ulong)value);
        }
    }
}
