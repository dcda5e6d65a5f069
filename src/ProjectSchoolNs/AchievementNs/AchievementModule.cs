/*
 * Tracks which configured achievements are unlocked, tests the still-locked ones on every update
 * against statistic values, and marks newly met ones on the platform achievement channel. OnStart
 * reads the platform's unlocked achievements into achievedIds and hooks UpdateAchievements to an
 * update proxy. After an archive loads, SetupAchievements builds the active list from configs
 * whose prerequisites are all unlocked. When an active achievement's conditions pass, it moves
 * from the active set to the achieved set and is reported to the platform, and any achievement
 * waiting on it may then become active. Saving writes the achieved ids into the archive data.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ChannelNs.AchievementNs;
using FrameworkNs.ChannelNs.StatisticsNs;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.VersionNs;
using ProjectSchoolNs.StatisticsNs;

namespace ProjectSchoolNs.AchievementNs
{
    /// <summary>
    /// Declared to come after StatisticsModule, whose values UpdateAchievements reads on every
    /// update.
    /// </summary>
    [FrameworkNs.After(typeof(StatisticsModule))]
    public class AchievementModule : Module<AchievementModule>, IArchiveableModule, IArchiveAfterLoadProcessModule
    {
        /// <summary>
        /// Supplies the latest and compatible versions that SetupAchievements compares with the
        /// stored "version" statistic.
        /// </summary>
        private IAchievementVersionHolder achievementVersionHolder = new AchievementVersionHolder();
        private AchievementModuleConfig achievementModuleConfig;
        private IAchievementChannelFunction achievementChannelFunction;
        private IStatisticsChannelFunction statisticsChannelFunction;
        private MonoProxy monoProxy;
        /// <summary>
        /// Ids counted as unlocked: filled from the platform at start, grown as conditions pass,
        /// and written out on save.
        /// </summary>
        private HashSet<long> achievedIds = new HashSet<long>();
        /// <summary>
        /// Mirrors activeAchievements by id so membership checks need no list scan; the two must
        /// always be changed together.
        /// </summary>
        private HashSet<long> activeIds = new HashSet<long>();
        /// <summary>
        /// Every config by id, filled only by SetupAchievements and scanned by
        /// ActivateUnlockedDependents.
        /// </summary>
        private Dictionary<long, AchievementConfig> achievementConfigDict = new Dictionary<long, AchievementConfig>();
        /// <summary>
        /// Locked achievements whose prerequisites are all unlocked; these are the only ones
        /// UpdateAchievements tests.
        /// </summary>
        private List<AchievementConfig> activeAchievements = new List<AchievementConfig>();

        public AchievementModuleConfig AchievementModuleConfig => achievementModuleConfig;

        /// <summary>
        /// Answers from the local set, without asking the platform.
        /// </summary>
        public bool IsAchieved(long id)
        {
            return achievedIds.Contains(id);
        }
        
        
        
        public bool IsActive(long id)
        {
            return activeIds.Contains(id);
        }
        
        protected override void OnLoad()
        {
            base.OnLoad();
            achievementModuleConfig = GetConfig<AchievementModuleConfig>();
        }

        protected override void OnStart()
        {
            base.OnStart();
            achievementChannelFunction = Framework.DistributeChannel.Current.Achievement;
            statisticsChannelFunction = Framework.DistributeChannel.Current.Statistics;
            InitAchievements();
            // The proxy's update event drives UpdateAchievements until OnStop destroys the proxy.
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += UpdateAchievements;
        }

        /// <summary>
        /// Rebuilds achievedIds from the platform. A config counts as unlocked only if the channel
        /// is supported, knows its AchievementName and reports it achieved; otherwise the set stays
        /// empty.
        /// </summary>
        private void InitAchievements()
        {
            achievedIds.Clear();
            if(!achievementChannelFunction.IsSupported) return;
            var achievementElementConfigs = achievementModuleConfig.AchievementElementConfigs;
            foreach (var achievementConfig in achievementElementConfigs)
            {
                if(achievementChannelFunction.TryGetAchievement(achievementConfig.AchievementName, out var element))
                {
                    if (element.IsAchieved)
                    {
                        achievedIds.Add(achievementConfig.Id);
                    }
                }
            }
        }
        
        protected override void OnStop()
        {
            // The update hook is removed first so UpdateAchievements cannot run against the sets
            // cleared below.
            MonoProxyUtil.Destroy(ref monoProxy);
            ShuwdownAchievements();
            achievementConfigDict.Clear();
            achievedIds.Clear();
            achievementChannelFunction = null;
            base.OnStop();
        }

        /// <summary>
        /// Clears the local unlocks and the channel's stats, then rebuilds the active list, so
        /// every config with no prerequisites becomes active again.
        /// </summary>
        public void ResetAchievements()
        {
            achievedIds.Clear();
            achievementChannelFunction.ResetAllStats();
            SetupAchievements();
        }

        /// <summary>
        /// Marks every configured achievement the platform knows as achieved there, without
        /// touching achievedIds or the active list.
        /// </summary>
        public void GetAllAchievements()
        {
            var achievementElementConfigs = achievementModuleConfig.AchievementElementConfigs;
            foreach (var achievementConfig in achievementElementConfigs)
            {
                if(achievementChannelFunction.TryGetAchievement(achievementConfig.AchievementName, out var element))
                {
                    element.IsAchieved = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the active list from config: each config is indexed by id, already unlocked
        /// ones are skipped, and one is activated only when PreviousUnlocked holds. For example,
        /// with A unlocked, B requiring A and C requiring B, only B becomes active; C waits until B
        /// unlocks.
        /// </summary>
        private void SetupAchievements()
        {
            activeIds.Clear();
            activeAchievements.Clear();
            var achievementElementConfigs = achievementModuleConfig.AchievementElementConfigs;
            if (achievementElementConfigs.IsNullOrEmpty())
            {
                return;
            }

            foreach (var achievementConfig in achievementElementConfigs)
            {
                achievementConfigDict[achievementConfig.Id] = achievementConfig;
                if (achievedIds.Contains(achievementConfig.Id))
                {
                    continue;
                }
                if (PreviousUnlocked(achievementConfig))
                {
                    activeAchievements.Add(achievementConfig);
                    activeIds.Add(achievementConfig.Id);
                }
            }
            
            // The version check below runs only when something is left to unlock.
            if (activeAchievements.Count <= 0) return;
            
            if (statisticsChannelFunction.IsSupported)
            {
                IStatisticsElement versionElement = default;
                if (statisticsChannelFunction.TryGetStatistics("version", ref versionElement))
                {
                    ulong versionValue = (ulong)versionElement.IntValue;
                    // A zero stored version is treated as unset, so the latest version is written
                    // without resetting anything.
                    if (versionValue == 0)
                    {
                        versionElement.IntValue = (int)achievementVersionHolder.LatestVersion;
                    }
                    else
                    {
                        // An incompatible stored version clears all statistics before the latest
                        // version is stored.
                        if (!VersionHolderHelper.IsCompatible(achievementVersionHolder, versionValue))
                        {
                            statisticsChannelFunction.ResetAllStats();
                            versionElement.IntValue = (int)achievementVersionHolder.LatestVersion;
                        }
                    }
                }
            }
        }

        private void UpdateAchievements() {
            if (activeAchievements.Count <= 0) return;
            
            for (int i = 0; i < activeAchievements.Count; i++)
            {
                var activeAchievement = activeAchievements[i];
                int count = activeAchievement.Conditions.Length;
                int successNumber = 0;
                // An empty Conditions array leaves successNumber at 0, so that achievement is
                // never unlocked here.
                if (activeAchievement.Conditions.IsNotNullOrEmpty())
                {
                    for (int j = 0; j < activeAchievement.Conditions.Length; j++)
                    {
                        var condition = activeAchievement.Conditions[j];
                        if(ConditionUtil.Compare(Module<StatisticsModule>.Instance.GetValue(condition.StatisticsId), condition.Value, condition.CompareType))
                        {
                            successNumber++;
                        }
                    }
                }

                // With ConditionIsOr, one passing condition is enough; otherwise all must pass.
                // For example, with 3 conditions and 2 passing, an OR achievement unlocks and an
                // AND one waits.
                if (successNumber <= 0) continue;
                if (!activeAchievement.ConditionIsOr && count != successNumber) continue;
                activeIds.Remove(activeAchievement.Id);
                activeAchievements.RemoveAt(i);
                // Stepping i back keeps the item that slid into slot i from being skipped.
                // Dependents appended by ActivateUnlockedDependents lie past i and are tested
                // later in this same pass.
                i--;
                
                achievedIds.Add(activeAchievement.Id);
                GetAchievement(activeAchievement);
                ActivateUnlockedDependents();
            }
        }

        /// <summary>
        /// Adds to the eligible list every achievement whose prerequisites are now all unlocked.
        /// </summary>
        private void ActivateUnlockedDependents()
        {
            foreach (var config in achievementConfigDict.Values)
            {
                if (achievedIds.Contains(config.Id) || activeIds.Contains(config.Id)) continue;
                // Configs with no prerequisites are activated only by SetupAchievements, so they
                // are skipped here.
                if (!config.BeforeIds.IsNotNullOrEmpty()) continue;
                if (PreviousUnlocked(config))
                {
                    activeAchievements.Add(config);
                    activeIds.Add(config.Id);
                }
            }
        }

        /// <summary>
        /// True when every id in BeforeIds is unlocked; a null or empty BeforeIds has none to wait for.
        /// </summary>
        private bool PreviousUnlocked(AchievementConfig config)
        {
            if (config.BeforeIds.IsNotNullOrEmpty())
            {
                for (int i = 0; i < config.BeforeIds.Length; i++)
                {
                    if (!achievedIds.Contains(config.BeforeIds[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void GetAchievement(AchievementConfig activeAchievement)
        {
            // Only the platform flag is set here. The caller has already updated achievedIds, so
            // an unsupported channel or an unknown name still counts as unlocked locally.
            if (achievementChannelFunction.IsSupported == false) return;

            if (!achievementChannelFunction.TryGetAchievement(activeAchievement.AchievementName, out var element))
            {
                return;
            }
            element.IsAchieved = true;
        }

        private void ShuwdownAchievements()
        {
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            // The stored list is replaced rather than appended to, so repeated saves do not
            // duplicate ids.
            var data = archiveContext.GetData<AchievementModuleArchiveData>();
            data.AchievedIds.Clear();
            data.AchievedIds.AddRange(achievedIds);
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // Runs after archive loading, so the active list is built from whatever achievedIds
            // holds at that point.
            SetupAchievements();
        }
        
        /// <summary>
        /// Identity key under which the achieved ids are stored in the archive.
        /// </summary>
        [ArchiveDataIdentity("Stat.Achievement")]
        [System.Serializable]
        private class AchievementModuleArchiveData : ArchiveData
        {
            public List<long> AchievedIds = new List<long>();
        }
    }
}
