/*
 * Holds the runtime value of one configured statistic and exposes its config id, its value and the
 * calculator that StatisticsModule assigns after setup.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using System;

namespace ProjectSchoolNs.StatisticsNs
{
    public class StatisticsElement
    {
        public long Id
        {
            get
            {
                return statisticsConfig.Id;
            }
        }

        public StatisticsConfig StatisticsConfig
        {
            get
            {
                return statisticsConfig;
            }
        }

        public ulong Value
        {
            get
            {
                return value;
            }
        }

        public IStatisticCalculator StatisticCalculator
        {
            get
            {
                return statisticCalculator;
            }
        }

        public event System.Action<long> OnValueChanged;

        private StatisticsConfig statisticsConfig;

        private IStatisticCalculator statisticCalculator;

        private ulong value;

        public StatisticsElement(StatisticsConfig statisticsConfig)
        {
            this.statisticsConfig = statisticsConfig;
        }

        /// <summary>
        /// An unchanged value does nothing; otherwise the value is stored and, only when
        /// notifyChanged is true, OnValueChanged fires with the config id. StatisticsModule passes
        /// false when resetting and loading, so those raise no event.
        /// </summary>
        public void SetValue(ulong value, bool notifyChanged)
        {
            if (this.value == value) return;
            this.value = value;

            if (notifyChanged)
            {
                OnValueChanged?.Invoke(statisticsConfig.Id);
            }
        }

        /// <summary>
        /// Only stores the calculator; StatisticsModule calls this after the calculator's Setup has
        /// succeeded.
        /// </summary>
        public void InitStatisticCalculator(IStatisticCalculator statisticCalculator)
        {
            this.statisticCalculator = statisticCalculator;
        }
    }
}
