/*
 * Config asset listing the statistic definitions, which StatisticsModule turns into one element
 * each on load.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [CreateAssetMenu(menuName = "DataTable/System/StatisticsModuleConfig", fileName = "StatisticsModuleConfig")]
    public class StatisticsModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public StatisticsConfig[] StatisticsConfigs;

    }
}
