/*
 * Keeps the game's statistics: one element per configured statistic, each fed by its own
 * calculator, plus a set of plain counters saved with the module. OnLoad builds the elements from
 * StatisticsModuleConfig and hooks organization creation to count new classes. OnStart fetches the
 * distribution channel's statistics function, which ResetStatistics uses. On a load, saved
 * counters and element values are written back first, and calculators are created afterwards in
 * OnAfterLoadArchive. OnUnload shuts the calculators down and unhooks the organization event.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ChannelNs.StatisticsNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using static ProjectSchoolNs.LogNs.Log;
using static UnityEngine.Rendering.DebugUI;

namespace ProjectSchoolNs.StatisticsNs
{
    [After(typeof(CharacterModule))]
    [After(typeof(MapModule))]
    [After(typeof(MissionNs.MissionModule))]
    [After(typeof(DisasterNs.DisasterModule))]
    [After(typeof(TechnologyModule))]
    public class StatisticsModule : Module<StatisticsModule>, IArchiveableModule, IArchiveAfterLoadProcessModule
    {
        public int highestExamRank = 1000;   // 考试的最高名次，默认最好的学生的名次为1000
        public int punishmentCount = 0;  //处罚学生的人数
        public int solveViciousEventCount = 0;  //解决继承者的恶性事件数
        public int graduatesCount = 0; //所有毕业生的数
        public int graduateTimes = 0; //重缴过次数
        public int examGoodCount = 0; //达线情况
        public int clubChampionCount = 0;  //社团冠军
        public int fireCount = 0;  //火灾频次
        public int earthquakeCount = 0;  //地震频次
        public int cultureAwardCount = 0;    //文化奖获奖人数
        public int scienceAwardCount = 0;    //科技奖获奖学华生人数
        public int sportsAwardCount = 0;     //体育奖获奖学华生人数
        public int artAwardCount = 0;        //艺术奖获奖人数
        public int hireStaffCount = 0;       //雇佣员工人数
        public int buildClassCount = 0;        //班级数量

        private bool debug { get; set; } = false;

        private IStatisticsChannelFunction statisticsChannelFunction;

        private StatisticsModuleConfig statisticsModuleConfig;

        /// <summary>
        /// Holds the calculators copied from the config whose setup succeeded, so that OnUnload can
        /// shut each one down.
        /// </summary>
        private List<IStatisticCalculator> runtimeStatisticians = new List<IStatisticCalculator>();

        private Dictionary<long, StatisticsConfig> statisticsConfigs = new Dictionary<long, StatisticsConfig>();
        private Dictionary<long, StatisticsElement> statisticsElements = new Dictionary<long, StatisticsElement>();

        protected override void OnLoad()
        {
            base.OnLoad();

            statisticsModuleConfig = GetConfig<StatisticsModuleConfig>();

            // Both maps are keyed by config id; a repeated id replaces the earlier config and
            // element, and a null or empty config list leaves both maps empty.
            statisticsConfigs.Clear();
            statisticsElements.Clear();

            if (CollectionUtility.IsNotNullOrEmpty(statisticsModuleConfig.StatisticsConfigs))
            {
                foreach(var config in statisticsModuleConfig.StatisticsConfigs)
                {
                    statisticsConfigs[config.Id] = config;

                    var statisticsElement = new StatisticsElement(config);
                    statisticsElements[config.Id] = statisticsElement;
                }
            }
            Module<OrganizationalNs.OrganizationModule>.Instance.OnBuildNewOrganization += HandleBuildNewOrganization;
        }

        private void HandleBuildNewOrganization(object org)
        {
            // Only organizations that are Class instances are counted.
            if (org is OrganizationalNs.Class)
            {
                buildClassCount++;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            statisticsChannelFunction = Framework.DistributeChannel.Current.Statistics;
        }

        protected override void OnUnload()
        {
            ShutdownStatisticians();

            Module<OrganizationalNs.OrganizationModule>.Instance.OnBuildNewOrganization -= HandleBuildNewOrganization;

            base.OnUnload();
        }

        /// <summary>
        /// Zeroes every element without raising change events, then resets the channel's stats, so
        /// it needs the channel that OnStart sets.
        /// </summary>
        public void ResetStatistics()
        {
            foreach(var (_, element) in statisticsElements)
            {
                element.SetValue(0ul, false);
            }
            statisticsChannelFunction.ResetAllStats();
        }

        private void SetupStatisticians()
        {
            foreach(var (id, element) in statisticsElements)
            {
                if (element.StatisticsConfig.StatisticCalculator != null)
                {
                    // The config's calculator is round-tripped through JsonUtility into a new
                    // instance of the same concrete type. Runtime state therefore lives in a copy,
                    // not in the config asset, and only fields that Unity serializes are carried
                    // over.
                    var type = element.StatisticsConfig.StatisticCalculator.GetType();
                    var json = JsonUtility.ToJson(element.StatisticsConfig.StatisticCalculator);
                    var statisticCalculator = JsonUtility.FromJson(json, type) as IStatisticCalculator;

                    if (statisticCalculator != null)
                    {
                        // If Setup throws, the exception is logged, the element gets no
                        // calculator, and the copy is not tracked for shutdown.
                        try
                        {
                            statisticCalculator.Setup(element);
                            element.InitStatisticCalculator(statisticCalculator);

                            runtimeStatisticians.Add(statisticCalculator);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        private void ShutdownStatisticians()
        {
            foreach(var statistician in runtimeStatisticians)
            {
                // Each Shutdown has its own try, so one failing calculator does not stop the rest.
                try
                {
                    statistician.Shutdown();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public ulong GetValue(long id)
        {
            // An unknown id returns 0; the error is logged only when debug is set.
            if (!statisticsElements.TryGetValue(id, out var statisticsElement))
            {
                if (debug)
                {
                    Logger.LogError($"没有指定的统计项:{id}");
                }

                return 0ul;
            }

            return statisticsElement.Value;
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<StatisticsModuleData>();

            // JsonUtility writes the module's serializable fields, such as the public counters,
            // into one JSON string.
            data.data = JsonUtility.ToJson(this);

            // The list is cleared first, so a repeated save into the same data does not duplicate
            // entries.
            data.StatisticalElements.Clear();

            foreach (var (id, element) in statisticsElements)
            {
                data.StatisticalElements.Add(new StatisticalElement_PO
                {
                    Id = element.Id,
                    Value = element.Value
                });
            }
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // A new save keeps the field defaults, such as highestExamRank at 1000, and leaves
            // every element value at 0.
            if (archiveContext.IsNewArchive)
            {
                return;
            }

            var data = archiveContext.GetData<StatisticsModuleData>();

            // Overwrites the counters from the saved JSON; fields missing from it keep their
            // current values.
            JsonUtility.FromJsonOverwrite(data.data, this);

            foreach(var item in data.StatisticalElements)
            {
                // Saved ids that are no longer in the config are skipped, and values are set
                // without change events.
                if (statisticsElements.TryGetValue(item.Id, out var element))
                {
                    element.SetValue(item.Value, false);
                }
            }
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // Calculators are set up only here, once the saved counters and element values are in
            // place.
            SetupStatisticians();
        }
    }

    [Serializable]
    [ArchiveDataIdentity("StatisticsModuleData")]
    public class StatisticsModuleData : ArchiveData
    {
        /// <summary>
        /// JSON of the module's serialized fields, written in OnSaveArchive and read back with
        /// FromJsonOverwrite.
        /// </summary>
        public string data;

        public List<StatisticalElement_PO> StatisticalElements = new List<StatisticalElement_PO>();
    }
}
