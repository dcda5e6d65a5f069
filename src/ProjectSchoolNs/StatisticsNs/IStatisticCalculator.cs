/*
 * Statistic calculator with Setup on an element and Shutdown.
 */
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    public interface IStatisticCalculator
    {
        void Setup(StatisticsElement statisticsElement);
        void Shutdown();
    }
}
