/*
 * Runs the school's clubs: it builds every club, its strategy categories and its court layouts
 * from the module config and from mod assets, then links live club widgets, placed furniture and
 * schools to them. Lookups go from an organization's template id to a ClubConfig in
 * organizationClubConfigDict, then by the config id to the ClubBase in clubDict. Placing furniture
 * turns the court configs stored under its template id into training courts stored under its
 * instance id. Each day at the configured hour, students are recruited and captains are picked.
 * During a club lesson, each update pays out activity rewards at a set interval. Save and load
 * store each club's data and the proficiency of each strategy category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.MusicEditorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.TimeNs;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.VersionNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// The attributes place this module before the organization and map modules and after the music
    /// editor module, so those module types fix the order it runs in.
    /// </summary>
    [Before(typeof(OrganizationalNs.OrganizationModule), typeof(MapModule))]
    [After(typeof(MusicEditorModule))]
    public class ClubModule : FrameworkNs.Module<ClubModule>, IUpdatable, IArchiveableModule
    {
        /// <summary>
        /// The saved form of the module: whether clubs are unlocked, one record per club, and one
        /// id and proficiency pair per strategy category runtime.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentityAttribute("Organization.ClubData", Priority = 0)] [ArchiveDataIdentityAttribute("Club.Data", Priority = 1)]
        private class ClubArchiveData : ArchiveData
        {
            public bool IsUnlockClub;
            public ClubDataPO[] ClubDatas;
            public StrategyPO[] Strategys;
        }

        /// <summary>
        /// The archive version: version 1 is the latest written and version 0 is the oldest one
        /// accepted; OnLoadArchive compares a save's Version against these.
        /// </summary>
        private class ClubArchiveVersionHolder : IArchiveVersionHolder
        {
            public readonly ulong Version1 = 1;
            public readonly ulong Version0 = 0;
            public ulong CompatibleVersion => Version0;
            public ulong LatestVersion => Version1;
        }

        /// <summary>
        /// Holds the unlock state of the club feature; OnSaveArchive writes it and OnLoadArchive
        /// restores it.
        /// </summary>
        public GameFunction ClubFunction { get; } = new GameFunction();

        /// <summary>
        /// Strategy category runtimes keyed by category id, shared by all clubs; InitConfig empties
        /// it before rebuilding, and save and load read proficiency from it.
        /// </summary>
        private readonly Dictionary<long, IClubStrategyCategoryRuntime> strategyCategoryRuntimes = new();

        /// <summary>
        /// Returned by GetSchoolSafe when no school is registered under the requested id, so
        /// callers always get a non-null school.
        /// </summary>
        private static readonly ClubFakeSchoolConfig
            defaultSchool
                = new();

        /// <summary>
        /// Rival and friendly schools keyed by id, filled from friendly other forces, fake schools
        /// with a positive id, mod enemy school proxies and the current map's school; a later write
        /// under the same id replaces the earlier entry.
        /// </summary>
        public readonly Dictionary<long, ISchoolConfig> schoolDict = new();

        public bool IsMathing;

        public Action<ClubBase> OnClubMatchEnd;
        public Action<ClubBase> OnClubMatchLevelUp;

        /// <summary>
        /// One shared instance, since the version numbers do not change per module.
        /// </summary>
        private static readonly ClubArchiveVersionHolder archiveVersionHolder = new();

        /// <summary>
        /// A fractional bonus on the base match fee, read by MatchFee; 0.25 raises the fee by a
        /// quarter.
        /// </summary>
        public FrameworkNs.Property<float> matchFeeAddtion
            = new();

        /// <summary>
        /// Every club keyed by its ClubConfig id, built once in InitConfig whether or not it has
        /// been built in game; IsBuild tells the two apart.
        /// </summary>
        private Dictionary<long, ClubBase> clubDict = new();
        public Dictionary<long, ClubBase> ClubDict => clubDict;

        /// <summary>
        /// Keyed by the organization template id, so an Organization or ClubWidget can be traced to
        /// its ClubConfig and from there to clubDict.
        /// </summary>
        private readonly Dictionary<long, ClubConfig> organizationClubConfigDict = new();
        public Dictionary<long, ClubConfig> OrganizationClubConfigDict => organizationClubConfigDict;

        /// <summary>
        /// Court configs keyed by furniture template id; one template can serve several clubs,
        /// which is why each entry is a list.
        /// </summary>
        private readonly Dictionary<long, List<ClubCourtConfig>> clubCourtConfigDict = new();

        /// <summary>
        /// Live training courts keyed by furniture instance id, filled in OnPlaceFurniture and
        /// cleared in OnDestroyFurniture.
        /// </summary>
        private readonly Dictionary<long, List<IClubTrainCourt>> clubCourtDict = new();

        /// <summary>
        /// Looks up by furniture instance id; an empty list still comes back through the out value
        /// but returns false.
        /// </summary>
        public bool TryGetClubCourtsByFurnitureId(long furnitureId, out IReadOnlyList<IClubTrainCourt> clubCourts)
        {
            if (clubCourtDict.TryGetValue(furnitureId, out var value))
            {
                clubCourts = value;
                return clubCourts.Count > 0;
            }

            clubCourts = null;
            return false;
        }

        /// <summary>
        /// Scans the courts on one furniture instance for the one owned by clubId; only the first
        /// match is returned.
        /// </summary>
        public bool TryGetClubCourtByFurnitureId(long clubId, long furnitureId, out IClubTrainCourt clubCourt)
        {
            if (clubCourtDict.TryGetValue(furnitureId, out var list))
            {
                foreach (var item in list)
                {
                    if (item.ClubId == clubId)
                    {
                        clubCourt = item;
                        return true;
                    }
                }
            }
            clubCourt = null;
            return false;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, once per court the club owns, so a
        /// furniture instance holding two of the club's courts is added twice.
        /// </summary>
        public void GetClubCourtFurnituresByClub(long clubId, List<FurnitureInstance> furnitureInstances)
        {
            foreach (var item in clubCourtDict.Values)
            {
                foreach (var item1 in item)
                {
                    if (item1.ClubId == clubId)
                    {
                        furnitureInstances.Add(item1.CurrentFurniture);
                    }
                }
            }
        }

        /// <summary>
        /// The first runtime made for a category id is reused, so a second club passing the same
        /// category gets the runtime bound to the first club.
        /// </summary>
        public IClubStrategyCategoryRuntime RegisterStrategyCategory(ClubBase club, ClubStrategyCategory strategyCategory)
        {
            if (strategyCategoryRuntimes.TryGetValue(strategyCategory.Id, out var runtime))
            {
                return runtime;
            }

            runtime = new ClubStrategyCategoryRuntime(club, strategyCategory);
            strategyCategoryRuntimes[strategyCategory.Id] = runtime;
            return runtime;
        }

        /// <summary>
        /// Unlike RegisterStrategyCategory this overwrites any runtime already stored under the
        /// same id; InitConfig uses it for mod categories.
        /// </summary>
        public void RegisterStrategyCategoryRuntime(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            strategyCategoryRuntimes[strategyCategoryRuntime.Id] = strategyCategoryRuntime;
        }

        public void UnregisterStrategyCategoryRuntime(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            strategyCategoryRuntimes.Remove(strategyCategoryRuntime.Id);
        }

        /// <summary>
        /// Returns null, not an empty list, when the template has no court configs.
        /// </summary>
        public IReadOnlyList<ClubCourtConfig> GetClubCourtConfigsByFurnitureTemplate(long furnitureId)
        {
            return clubCourtConfigDict.GetValueOrDefault(furnitureId);
        }

        /// <summary>
        /// Same lookup as above, but reports an empty list as false.
        /// </summary>
        public bool TryGetClubCourtConfigsByFurnitureTemplate(long furnitureTemplateId, out IReadOnlyList<ClubCourtConfig> clubCourtConfigs)
        {
            if (clubCourtConfigDict.TryGetValue(furnitureTemplateId, out var list))
            {
                clubCourtConfigs = list;
                return list.Count > 0;
            }

            clubCourtConfigs = null;
            return false;
        }

        /// <summary>
        /// Assigned in InitConfig; the properties below read it, so they need OnLoad to have run.
        /// </summary>
        public ClubModuleConfig config { get; private set; }

        /// <summary>
        /// Picks one cooldown per game loop speed by casting the speed enum to an index, so the
        /// config array needs an entry for every speed value.
        /// </summary>
        public float MatchCoolDown =>
            config.MatchCoolDown[
                (int)Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed];

        /// <summary>
        /// The bonus multiplies the base fee and the result is truncated: a fee of 100 with a bonus
        /// of 0.15 gives (int)115.0 = 115, while a fee of 99 with a bonus of 0.1 gives (int)108.9 =
        /// 108.
        /// </summary>
        public int MatchFee
            => matchFeeAddtion != null
                ? (int)(config.matchFee * (1 + matchFeeAddtion.Value))
                : config.matchFee;

        /// <summary>
        /// Counts by scanning every club on each read.
        /// </summary>
        public int BuildClubCount => clubDict.Count(t => t.Value.IsBuild);


        /// <summary>
        /// Friendly schools are registered before InitConfig, so a fake school or mod proxy with
        /// the same id replaces them.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            foreach (var otherForces in GetConfig<OtherForcesModuleConfig>().OtherForcesList)
            {
                if (otherForces is FriendlySchool friendlySchool)
                {
                    schoolDict[friendlySchool.Id] = friendlySchool;
                }
            }

            // The hour listener drives daily recruiting, and character removal marks captains for
            // a re-check on the next update.
            Module<TimeModule>.Instance.OnHourChanged.AddListener(OnHourChange);
            Module<CharacterModule>.Instance.OnCharacterRemove += OnCharacterRemove;
            Module<MapModule>.Instance.OnLoadMapCompelete += OnLoadMapCompelete;
            Module<MapModule>.Instance.MapFurnitureSubModule.OnPlaceFurniture += OnPlaceFurniture;
            Module<MapModule>.Instance.MapFurnitureSubModule.OnDestroyFurniture += OnDestroyFurniture;
            // Runs last, after all subscriptions, and builds the clubs, courts and strategy
            // runtimes.
            InitConfig();
        }

        /// <summary>
        /// Turns the court configs of the placed furniture's template into live courts stored under
        /// its instance id.
        /// </summary>
        private void OnPlaceFurniture(FurnitureInstance obj)
        {
            var id = obj.InstanceId;
            // Furniture whose template has no court config is ignored.
            if (!clubCourtConfigDict.TryGetValue(obj.TempleteId, out var configs))
            {
                return;
            }

            // An empty config list is dropped from the dictionary so later placements of this
            // template stop at the lookup above.
            if (configs.Count <= 0)
            {
                clubCourtConfigDict.Remove(obj.TempleteId);
                return;
            }

            // An existing list for this instance is reused and appended to rather than replaced.
            if (!clubCourtDict.TryGetValue(id, out var list))
            {
                list = new List<IClubTrainCourt>(configs.Count);
                clubCourtDict[id] = list;
            }

            foreach (var config in configs)
            {
                switch (config.ClubType)
                {
                    // Built-in club courts need a ClubCourtBehaviour on the furniture; without one
                    // that config is skipped and no court is made.
                    case ClubType.Basketball or ClubType.Music:
                        if (!obj.TryGetBehaviour<ClubCourtBehaviour>(out var exBehaviour))
                        {
                            continue;
                        }

                        var internalClubCourt = new InternalClubCourt(exBehaviour, obj, config);
                        internalClubCourt.InitCourt();
                        list.Add(internalClubCourt);
                        break;
                    // Custom courts need no behaviour; any other club type falls through the
                    // switch and makes no court.
                    case ClubType.Custom:
                        var customClubCourt = new CustomClubCourt(obj, config);
                        customClubCourt.InitCourt();
                        list.Add(customClubCourt);
                        break;
                }
            }
        }

        /// <summary>
        /// Removes every court on the destroyed instance at once and detaches each from its club's
        /// widget, if the court has a club and the club has a widget.
        /// </summary>
        private void OnDestroyFurniture(FurnitureInstance obj)
        {
            if (!clubCourtDict.Remove(obj.InstanceId, out var list))
            {
                return;
            }

            foreach (var item in list)
            {
                // Courts whose club or widget is null are just dropped with the list.
                item.Club?.ClubWidget?.RemoveCourt(item);
            }
        }


        /// <summary>
        /// After a map loads, the current school instance's config is written into schoolDict under
        /// its id; with no current school nothing changes.
        /// </summary>
        private void OnLoadMapCompelete()
        {
            if (Module<OtherForcesModule>.Instance.currentSchoolInstance == null)
            {
                return;
            }

            var currentSchool = Module<OtherForcesModule>.Instance.currentSchoolInstance.config;

            //需要将城市地图的学校覆盖 学校地图
            schoolDict[currentSchool.Id] = currentSchool;
        }

        /// <summary>
        /// Custom club configs are destroyed here, assets included, while the other configs are
        /// only removed from the dictionary.
        /// </summary>
        protected override void OnUnload()
        {
            foreach (var (_, clubConfig) in organizationClubConfigDict)
            {
                // The Unity bool check also skips configs that were already destroyed.
                if (clubConfig && clubConfig.ClubType == ClubType.Custom)
                {
                    DestroyImmediate(clubConfig, true);
                }
            }

            organizationClubConfigDict.Clear();
            
            // Only the time and character subscriptions from OnLoad are removed here.
            Module<TimeModule>.Instance.OnHourChanged.RemoveListener(OnHourChange);
            Module<CharacterModule>.Instance.OnCharacterRemove -= OnCharacterRemove;
            base.OnUnload();
        }

        /// <summary>
        /// Never returns null: unknown ids fall back to the shared fake school.
        /// </summary>
        public ISchoolConfig GetSchoolSafe(long schoolID)
        {
            return schoolDict.TryGetValue(schoolID, out var school) ? school : defaultSchool;
        }

        /// <summary>
        /// The match itself is deferred through the global state module under a localized title,
        /// while the club's last match time is stamped as soon as the request is made.
        /// </summary>
        public void TriggerClubMatch(ClubBase club, int spotLevel, ClubMatchSchool rival)
        {
            Module<GlobalStateModule>.Instance.ApplyFor(() => { StartClubMatch(club, spotLevel, rival); },
                Framework.I18nMgr.GetText("key即将开始社团比赛title", "即将开始社团比赛"));
            // Because the stamp happens here, a match that StartClubMatch later refuses still
            // counts toward the club's cooldown.
            club.LastMatchTime = Module<TimeModule>.Instance.totalTime;
        }

        /// <summary>
        /// Refuses with a message box when the club is not built or has no members; otherwise it
        /// starts the match at the chosen spot with the given rival.
        /// </summary>
        private void StartClubMatch(ClubBase club, int spotLevel, ClubMatchSchool rival)
        {
            if (!club.IsBuild || club.ClubWidget.memberJobslot.MemberCount <= 0)
            {
                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("无法参加比赛"),
                    Framework.I18nMgr.GetText("社团未创建或者没有可用队伍，无法继续参加本次比赛！"), (Sprite)null,
                    new List<CommonButton.CommonButtonConfig>()
                        { CommonButton.NewConfirmConfig() }, true);
                return;
            }

            // spotLevel indexes the club's Spots array directly, so it has to lie within that
            // array's bounds.
            var spot = club.Spots[spotLevel];
            club.StartMatch(spot, true, rival);
        }

        /// <summary>
        /// Builds all runtime club data: config clubs first, then mod clubs, so a mod club whose id
        /// matches a config club replaces it in clubDict.
        /// </summary>
        private void InitConfig()
        {
            // Strategy runtimes are rebuilt from scratch, but clubCourtConfigDict and schoolDict
            // are only added to.
            strategyCategoryRuntimes.Clear();
            config = GetConfig<ClubModuleConfig>();
            foreach (var config1 in config.clubFakeSchools)
            {
                // Fake schools with an id of zero or below are left out of schoolDict.
                if (config1.id > 0)
                {
                    schoolDict[config1.id] = config1;
                }
            }

            // Court configs are grouped by furniture template id; each one is appended, so configs
            // that share an id are all kept.
            foreach (var config1 in config.ClubCourtConfigs)
            {
                if (!clubCourtConfigDict.TryGetValue(config1.FurnitureId, out var list))
                {
                    list = new List<ClubCourtConfig>();
                    clubCourtConfigDict[config1.FurnitureId] = list;
                }

                list.Add(config1);
            }

            // Each ClubConfig produces one club from the factory by club type, registered under
            // its config id and reachable through its organization template id.
            foreach (var clubConfig in config.ClubConfigs)
            {
                // The indexer assignment replaces any club already stored under the same id.
                var club = (clubDict[clubConfig.id] = Singleton<ClubFactroy>.Instance.CreateProduct(clubConfig.ClubType));
                club.Init(clubConfig);
                // Keying by OrgTemplateId means two configs with the same template leave only the
                // last one reachable from an organization.
                organizationClubConfigDict[clubConfig.OrgTemplateId] = clubConfig;
                var strategyCategoryRuntimeArray = new IClubStrategyCategoryRuntime[clubConfig.strategyCategories.Length];
                for (var i = 0; i < strategyCategoryRuntimeArray.Length; i++)
                {
                    var config = clubConfig.strategyCategories[i];
                    strategyCategoryRuntimeArray[i] = RegisterStrategyCategory(club, config);
                }

                club.StrategyCategoryRuntimes = strategyCategoryRuntimeArray;
            }

            // Mod clubs are built from their serialized data, which also supplies rival schools,
            // extended character properties, strategy categories and court configs.
            foreach (var clubModAsset in Singleton<ModManager>.Instance.GameContext.OrganizationContext.ClubModAssets)
            {
                clubModAsset.InitData();
                var clubConfig = clubModAsset?.ClubConfig;
                if (clubConfig is null)
                {
                    continue;
                }

                var data = clubModAsset.SerializeData;
                var club = (clubDict[clubConfig.id] = Singleton<ClubFactroy>.Instance.CreateProduct(clubConfig.ClubType));
                club.Init(clubConfig);
                // Only custom clubs keep the mod data and asset; for other club types the data is
                // still used below.
                if (club is CustomClub customClub)
                {
                    customClub.ClubCompositionModData = data;
                    customClub.ClubModAsset = clubModAsset;
                }

                organizationClubConfigDict[clubConfig.OrgTemplateId] = clubConfig;

                // Mod enemy schools overwrite any school already under the same id.
                foreach (var clubEnemySchoolProxy in data.Club.ClubEnemySchoolProxies)
                {
                    schoolDict[clubEnemySchoolProxy.Id] = clubEnemySchoolProxy;
                }

                // Only extended property usages are registered with the character module; other
                // usage kinds are passed over.
                foreach (var propertyUsate in data.Club.ClubPropertyUsages)
                {
                    if (propertyUsate is ExtendedPropertyDefinitionUsage extendedPropertyDefinitionUsage)
                    {
                        Module<CharacterModule>.Instance.RegisterExtendedPropertyDefinition(extendedPropertyDefinitionUsage);
                    }
                }

                {
                    // Every mod strategy category proxy gets a custom runtime and a court config
                    // that ties the category to the furniture it depends on.
                    var strategyCategoryRuntimeArray = new IClubStrategyCategoryRuntime[data.Club.StrategyCategoryProxies.Length];
                    for (var i = 0; i < strategyCategoryRuntimeArray.Length; i++)
                    {
                        var clubStrategyCategoryProxy = data.Club.StrategyCategoryProxies[i];
                        var strategyCategoryRuntime = strategyCategoryRuntimeArray[i] = new CustomClubStrategyCategoryRuntime(club, clubStrategyCategoryProxy);
                        RegisterStrategyCategoryRuntime(strategyCategoryRuntime);

                        // A synthesized court: one team whose member count equals the proxy's
                        // number of positions, so a proxy with five positions makes a court for
                        // five members.
                        var courtConfig = new ClubCourtConfig()
                        {
                            ClubId = clubConfig.id,
                            ClubType = ClubType.Custom,
                            FurnitureId = clubStrategyCategoryProxy.DependFurnitureId,
                            ClubMemberCount = clubStrategyCategoryProxy.Positions.Length,
                            TeamCount = 1,
                            AbilityTrainEffect = clubStrategyCategoryProxy.AbilityTrainEffect,
                            StrategyTrainProficiencyFactor = clubStrategyCategoryProxy.StrategyTrainProficiencyFactor,
                        };

                        if (!clubCourtConfigDict.TryGetValue(courtConfig.FurnitureId, out var list))
                        {
                            list = new List<ClubCourtConfig>();
                            clubCourtConfigDict[courtConfig.FurnitureId] = list;
                        }

                        list.Add(courtConfig);
                    }

                    club.StrategyCategoryRuntimes = strategyCategoryRuntimeArray;
                }
            }
        }

        /// <summary>
        /// Only sets a flag; OnUpdate re-runs captain selection on the next frame, so a removed
        /// captain is replaced without waiting for the daily hour.
        /// </summary>
        private void OnCharacterRemove(CharacterEntity characterEntity)
        {
            dirtyAutoRecruitManager = true;
        }

        /// <summary>
        /// Follows the chain widget, organization template id, ClubConfig, club, and returns null
        /// if any link is missing, including a widget with no organization.
        /// </summary>
        public ClubBase RegisterClubWidget(ClubWidget clubWidget)
        {
            if (clubWidget == null || !clubWidget.organization)
            {
                return null;
            }

            if (!organizationClubConfigDict.TryGetValue(clubWidget.organization.TemplateId, out var config))
            {
                return null;
            }

            if (!clubDict.TryGetValue(config.id, out var club))
            {
                return null;
            }

            club.Register(clubWidget);
            return club;
        }

        public void UnregisterClubWidget(ClubWidget clubWidget)
        {
            if (clubWidget == null || !clubWidget.organization)
            {
                return;
            }

            if (!organizationClubConfigDict.TryGetValue(clubWidget.organization.TemplateId, out var config))
            {
                return;
            }

            if (!clubDict.TryGetValue(config.id, out var club))
            {
                return;
            }

            club.Unregister(clubWidget);
        }

        /// <summary>
        /// Same lookup chain as RegisterClubWidget, and the call does nothing if the template or
        /// club is not found.
        /// </summary>
        public void SetupClubWidget(ClubWidget clubWidget)
        {
            if (!organizationClubConfigDict.TryGetValue(clubWidget.organization.TemplateId, out var config))
            {
                return;
            }

            if (!clubDict.TryGetValue(config.id, out var club))
            {
                return;
            }

            club.Setup(clubWidget);
        }

        public void ShutdownClubWidget(ClubWidget clubWidget)
        {
            // The club is found by the config.id through the organization template id, as the
            // other lookups do; it stays in clubDict, so a rebuilt widget registers with it again.
            if (!organizationClubConfigDict.TryGetValue(clubWidget.organization.TemplateId, out var config))
            {
                return;
            }

            if (!clubDict.TryGetValue(config.id, out var club))
            {
                return;
            }

            club.Shutdown(clubWidget);
        }

        /// <summary>
        /// Looks up by category id only; a category registered by another club with the same id is
        /// what comes back.
        /// </summary>
        public bool TryGetStrategyCategoryRuntime(long id, out IClubStrategyCategoryRuntime strategyCategory)
        {
            return strategyCategoryRuntimes.TryGetValue(id, out strategyCategory);
        }

        /// <summary>
        /// Returns the first runtime, in dictionary order, whose BetterThanId equals id, so the out
        /// value is the category that ranks above the given one.
        /// </summary>
        public bool TryGetBetterThanStrategyCategoryRuntime(long id, out IClubStrategyCategoryRuntime worseThan)
        {
            foreach (var (_, category) in strategyCategoryRuntimes)
            {
                if (category.BetterThanId == id)
                {
                    worseThan = category;
                    return true;
                }
            }

            worseThan = null;
            return false;
        }

        public bool TryGetClub(long id, out ClubBase club)
        {
            return clubDict.TryGetValue(id, out club);
        }

        /// <summary>
        /// Only the basketball and music clubs can be found by type; Custom and any other type
        /// return false.
        /// </summary>
        public bool TryGetClub(ClubType clubType, out ClubBase club)
        {
            switch (clubType)
            {
                case ClubType.Basketball:
                    club = GetClub<ClubNs.BasketballNs.BasketballClub>();
                    return club != null;
                case ClubType.Music:
                    club = GetClub<ClubNs.MusicClubNs.MusicClub>();
                    return club != null;
                default:
                    club = null;
                    return false;
            }
        }

        /// <summary>
        /// Returns the first club, in dictionary order, that has the requested type.
        /// </summary>
        public bool TryGetClub<TClub>(out TClub club) where TClub : ClubBase
        {
            foreach (var (_, value) in clubDict)
            {
                if (value is TClub clubCandicate)
                {
                    club = clubCandicate;
                    return true;
                }
            }

            club = null;
            return false;
        }

        /// <summary>
        /// Same scan as TryGetClub&lt;TClub&gt;, returning null when nothing matches.
        /// </summary>
        public TClub GetClub<TClub>() where TClub : ClubBase
        {
            foreach (var (_, value) in clubDict)
            {
                if (value is TClub clubCandicate)
                {
                    return clubCandicate;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据组织模板Id获取社团，不会创建
        /// </summary>
        /// <param name="organizationTemplateId">组织模板Id</param>
        /// <param name="club">社团</param>
        /// <returns></returns>
        public bool TryGetClubFromOrganizationId(long organizationTemplateId, out ClubBase club)
        {
            club = null;
            return
                organizationClubConfigDict.TryGetValue(organizationTemplateId, out var clubConfig)
                && clubDict.TryGetValue(clubConfig.id, out club);
        }

        /// <summary>
        /// A template id of 0 falls back to the organization's own id, so an organization that is
        /// its own template still resolves.
        /// </summary>
        public bool TryGetClubFromOrganization(Organization organization, out ClubBase club)
        {
            club = null;
            if (!organization)
            {
                return false;
            }

            // The resolved id keys organizationClubConfigDict, and the config's id then keys
            // clubDict.
            var temp = organization.TemplateId == 0 ? organization.Id : organization.TemplateId;
            return
                organizationClubConfigDict.TryGetValue(temp, out var clubConfig)
                && clubDict.TryGetValue(clubConfig.id, out club);
        }

        /// <summary>
        /// Resolves the inspector's last target to a club, either directly from an Organization or
        /// through the room that owns the selected furniture.
        /// </summary>
        public ClubBase GetCurrentSelected()
        {
            var n = ObjectInspectorPanel.Instance.lastTarget;
            var org = n as Organization;
            if (!org)
            {
                n = ObjectInspectorPanel.Instance.lastTarget as FurnitureInstance;
                if (n is FurnitureInstance furniture)
                {
                    // Furniture whose owner is not a Room leaves org null, and
                    // TryGetClubFromOrganization then returns false.
                    org = (furniture.Owner as Zennerix.Map.Room)?.facility.organization;
                }
            }

            if (TryGetClubFromOrganization(org, out var club))
            {
                return club;
            }

            return null;
        }

        /// <summary>
        /// Runs only on the hour equal to autoJoinTime; recruiting goes first, so clubs that gain
        /// their first members the same hour can also get a captain.
        /// </summary>
        private void OnHourChange(int pre, int cur)
        {
            if (cur == config.autoJoinTime)
            {
                AutoRecruit();
                AutoSelectCaptain();
            }
        }

        /// <summary>
        /// Recruits a share of the student body into open clubs, each student joining the candidate
        /// club picked by its talent calculation.
        /// </summary>
        private void AutoRecruit()
        {
            //1.登记社团
            var count =
                (int)(Module<CharacterModule>.Instance.StudentSubModule.studentList.Count *
                      config.autoJoinProportionPerDay);
            // The quota is truncated: 230 students at a proportion of 0.05 gives (int)11.5 = 11
            // joins, and fewer than 20 students at that proportion gives 0 and nothing happens.
            if (count <= 0)
            {
                return;
            }

            // Candidates are built clubs with auto recruit on and room for members; the pooled set
            // is returned when the scope ends.
            using var _ = CollectionPool.GetHashSetScope(out HashSet<ClubWidget> hashset);
            foreach (var club in clubDict.Values)
            {
                if (!club.IsBuild)
                {
                    continue;
                }

                var clubWidget = club.ClubWidget;
                if (clubWidget.AutoRecruit && clubWidget.memberJobslot.CanAddMember)
                {
                    hashset.Add(clubWidget);
                }
            }

            if (hashset.Count <= 0)
            {
                return;
            }

            //2.开始自动招纳
            ClubWidget targetClubWidget = null;
            foreach (var student in Module<CharacterModule>.Instance.StudentSubModule.studentList)
            {
                // Students who already hold a club job slot are not recruited again.
                if (student.Job.TryGetJobSlot(JobNumber.Club, out var _))
                {
                    continue;
                }

                // TryFindMaxOne, keyed on each candidate club's CalculateTalent for this student,
                // picks the widget to join; students for whom it picks none are skipped.
                if (!hashset.TryFindMaxOne(t =>
                        t.Club.ClubConfig.CalculateTalent(student.CharacterInfo), ref targetClubWidget))
                {
                    continue;
                }

                targetClubWidget.AutoJoin(student);

                // A club that fills up is dropped from the candidates so no later student is sent
                // to it.
                if (!targetClubWidget.memberJobslot.CanAddMember)
                {
                    hashset.Remove(targetClubWidget);
                }

                // The quota counts joins, not students checked, so skipped students do not use it
                // up.
                count--;
                if (count <= 0)
                {
                    break;
                }

                if (hashset.Count <= 0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Set by OnCharacterRemove and cleared by OnUpdate once captains are re-checked.
        /// </summary>
        private bool dirtyAutoRecruitManager = false;

        /// <summary>
        /// Gives each built club with auto captain selection and an open captain slot the member
        /// with the highest managing ability as captain, and posts a notice.
        /// </summary>
        private void AutoSelectCaptain()
        {
            using var _ = CollectionPool.GetHashSetScope(out HashSet<ClubWidget> hashset);
            foreach (var club in clubDict.Values)
            {
                if (!club.IsBuild)
                {
                    continue;
                }

                var clubWidget = club.ClubWidget;
                // Only widgets whose captain slot reports room for a member are considered.
                if (clubWidget.AutoSelectCaptain && clubWidget.captainJobSlot.CanAddMember)
                {
                    hashset.Add(clubWidget);
                }
            }

            foreach (var clubWidget in hashset)
            {
                var slot = clubWidget.captainJobSlot;
                if (slot is null)
                {
                    continue;
                }

                var muti = clubWidget.memberJobslot;
                if (muti is null)
                {
                    continue;
                }

                if (muti.MemberCount <= 0)
                {
                    continue;
                }

                // A captain who is still a valid character is kept, so removal of some other
                // character does not change an existing captain.
                if (slot.Character != null &&
                    Module<CharacterModule>.Instance.IsValidCharacter(slot.Character))
                {
                    continue;
                }

                // MaxOne over the members, keyed on managing ability, picks the new captain; the
                // MemberCount check above means the list is not empty.
                var targetCha = muti.GetMembers().MaxOne(t =>
                    t.Job.GetAbilityValueFromType(StaffAbilityType.ManagingAbility));
                slot.SetupCharacter(targetCha, false);

                var org = Module<OrganizationModule>.Instance.GetOrganizationTemplete(clubWidget.Club.ClubConfig.OrgTemplateId) as Organization;
                
                var msg = Framework.I18nMgr.GetFormartText("自动更换下一任", "{0}自动更换下一任{1}（{2}）。", org.organizationCreateNameI18n.GetText(), clubWidget.captainJobSlot.GetJobSlotName(), targetCha.CharacterInfo.CharacterName);
                CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("人员变动"), msg, org.RawBigIcon);
            }
        }


        /// <summary>
        /// Before a lesson, fills empty team seats in clubs with auto fill on, using members that
        /// have no strategy position yet, best talent first.
        /// </summary>
        private void AutoFillTeamMember()
        {
            // Each entry's field i holds the seat index within the team and index holds the team's
            // position in its court.
            using var _ = CollectionPool.GetCollectionScope(out List<(ClubTeam team, int i, int index)> pairList);
            using var __ = CollectionPool.GetCollectionScope(out List<ClubMember> clubMemberList);

            foreach (var club in clubDict.Values)
            {
                if (!club.IsBuild)
                {
                    continue;
                }

                var clubWidget = club.ClubWidget;
                if (!clubWidget.AutoFillPoint)
                {
                    continue;
                }

                pairList.Clear();
                foreach (var court in clubWidget.Courts)
                {
                    for (var i = 0; i < court.Teams.Length; i++)
                    {
                        var team = court.Teams[i];
                        for (var j = 0; j < team.students.Length; j++)
                        {
                            // An empty seat is a null entry in the team's students array.
                            if (team.students[j] == null)
                            {
                                pairList.Add((team, j, i));
                            }
                        }
                    }
                }

                if (pairList.Count <= 0)
                {
                    continue;
                }

                clubMemberList.Clear();
                foreach (var (_, clubMember) in clubWidget.MemberDict)
                {
                    if (!clubMember.HasStrategyPos)
                    {
                        clubMemberList.Add(clubMember);
                    }
                }

                if (clubMemberList.Count <= 0)
                {
                    continue;
                }

                // Members are ordered by talent, highest first.
                if (clubMemberList.Count > 1)
                {
                    clubMemberList.Sort((c1, c2) => Comparer<float>.Default.Compare(c2.talent, c1.talent));
                }

                // The key -9 × team position is compared in reverse, so seats sort by team
                // position ascending: team 0 gives 0 and team 2 gives -18, so team 0's seats come
                // first.
                if (pairList.Count > 1)
                {
                    pairList.Sort((t1, t2) =>
                        Comparer<int>.Default.Compare(-t2.index * 10 + t2.index, -t1.index * 10 + t1.index));
                }

                // Pairs the best members with the first seats: 3 free seats and 5 free members
                // fill all 3 seats with the top 3 members; 5 seats and 2 members leave 3 seats
                // empty.
                var fillCount = Mathf.Min(pairList.Count, clubMemberList.Count);
                for (var i = 0; i < fillCount; i++)
                {
                    var member = clubMemberList[i];
                    var (team, index, _) = pairList[i];
                    team.SetMember(member, index);
                }
            }
        }

        /// <summary>
        /// The DayTime at which the current lesson began; OnUpdate measures elapsed time from it.
        /// </summary>
        private int lessonStartTime;
        public bool isClubLesson { get; private set; }
        /// <summary>
        /// A lesson is split into lessonRewardCount payouts over a span of 55 DayTime units; a
        /// count of 5 gives one payout every 11 units.
        /// </summary>
        private float lessonRewardInterval => 55f / config.lessonRewardCount;

        private int lastLessonRewardTime;

        /// <summary>
        /// The share of the full lesson reward each payout is worth, 0.2 when there are five
        /// payouts, so all payouts together add up to one.
        /// </summary>
        public float lessonRewardFactor => 1f / config.lessonRewardCount;

        /// <summary>
        /// 开始社团时间
        /// </summary>
        public void StartClubLesson()
        {
            // Calls made while a lesson is already running are ignored, so the start time and
            // reward timer are not reset partway through.
            if (isClubLesson)
            {
                return;
            }

            isClubLesson = true;
            // lastLessonRewardTime is relative to this start, so resetting it to 0 makes the first
            // payout come one interval after the start.
            lessonStartTime = Module<TimeModule>.Instance.DayTime;
            lastLessonRewardTime = 0;
            // Seats are filled before the clubs start, so the filled teams take part from the
            // beginning of the lesson.
            AutoFillTeamMember();
            //让社团运行
            foreach (var clubBase in clubDict.Values)
            {
                if (clubBase.IsBuild)
                {
                    clubBase.StartClubLesson();
                }
            }
        }

        /// <summary>
        /// 结束社团时间
        /// </summary>
        public void EndClubLesson()
        {
            if (!isClubLesson)
            {
                return;
            }

            isClubLesson = false;

            //运行结束停止奖励
            foreach (var clubBase in clubDict.Values)
            {
                if (clubBase.IsBuild)
                {
                    clubBase.EndClubLesson();
                }
            }
        }

        /// <summary>
        /// Raised through OnClubLevelUp, which the clubs call.
        /// </summary>
        public event Action<ClubBase> onLevelUp;

        public void OnClubLevelUp(ClubBase club)
        {
            onLevelUp?.Invoke(club);
        }

        /// <summary>
        /// Maps the category's proficiency through the config curve and adds 1, so a curve value of
        /// 0.3 gives a factor of 1.3; a null runtime gives a neutral 1.
        /// </summary>
        public float GetStrategyPowerProficiencyFactor(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            if (strategyCategoryRuntime == null) return 1f;
            return 1 + config.strategyProficiencyEffectCurve.Evaluate(strategyCategoryRuntime.Proficiency);
        }


        public float GetStrategyPowerProficiencyFactor(IClubStrategyRuntime strategyRuntime)
        {
            if (strategyRuntime == null) return 1f;
            return 1 + config.strategyProficiencyEffectCurve.Evaluate(strategyRuntime.Category.Proficiency);
        }

        /// <summary>
        /// Adds the court's training proficiency to the category's before evaluating the curve:
        /// proficiency 40 plus a court bonus of 10 evaluates the curve at 50.
        /// </summary>
        public float GetTrainStrategyPowerProficiencyFactor(IClubStrategyCategoryRuntime strategyCategoryRuntime,
            IClubCourt clubCourt)
        {
            var proficiencyFactor = strategyCategoryRuntime.Proficiency + clubCourt.Club.GetTrainProficiency(clubCourt);
            return 1 + config.strategyProficiencyEffectCurve.Evaluate(proficiencyFactor);
        }


        /// <summary>
        /// Only the upper end is clamped: 95 plus 10 becomes 100, while a negative delta is applied
        /// without a lower limit.
        /// </summary>
        public void AddStrategyProficiency(IClubStrategyCategoryRuntime strategyCategoryRuntime, float delta)
        {
            if (strategyCategoryRuntime == null) return;
            strategyCategoryRuntime.Proficiency += delta;
            strategyCategoryRuntime.Proficiency = Mathf.Min(100, strategyCategoryRuntime.Proficiency);
        }

        /// <summary>
        /// Per frame: handles a pending captain re-check, updates interactive court mini-games, and
        /// pays out lesson rewards at the set interval.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            // The flag is cleared before captains are re-selected, so the re-check runs once per
            // batch of removals in a frame.
            if (dirtyAutoRecruitManager)
            {
                dirtyAutoRecruitManager = false;
                AutoSelectCaptain();
            }

            // Mini-games are updated before the dt check, so they keep running when dt is zero or
            // negative.
            foreach (var item in clubCourtDict.Values)
            {
                foreach (var item1 in item)
                {
                    if (item1.Game is IInteractableClubMiniGame game)
                    {
                        game.UpdateGame();
                    }
                }
            }

            // Lesson rewards need time to pass; with dt of zero or below, nothing further happens
            // this frame.
            if (dt <= 0)
            {
                return;
            }

            if (isClubLesson)
            {
                // Elapsed DayTime since the lesson began, compared with the time of the last
                // payout against the float interval.
                var timePass = Module<TimeModule>.Instance.DayTime - lessonStartTime;
                if (timePass - lastLessonRewardTime >= lessonRewardInterval)
                {
                    // The payout time is set to the current elapsed time, not advanced by one
                    // interval, so with an interval of 11 a payout seen at 13 moves the next one
                    // to 24, and a long jump still pays only once.
                    lastLessonRewardTime = timePass;

                    foreach (var club in clubDict.Values)
                    {
                        if (club.IsBuild)
                        {
                            club.UpdateActivityReward();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the latest version number along with the unlock state, each club's Save result
        /// and every strategy category's proficiency.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<ClubArchiveData>();
            data.Version = archiveVersionHolder.LatestVersion;
            data.IsUnlockClub = ClubFunction.IsUnlock;
            // One record per club in clubDict, built or not; OnLoadArchive matches them back by
            // Id.
            data.ClubDatas = clubDict.Values.Select(t => t.Save()).ToArray();
            data.Strategys = strategyCategoryRuntimes.Select(t =>
                new StrategyPO { Id = t.Value.Id, Proficiency = t.Value.Proficiency }).ToArray();
        }

        /// <summary>
        /// Restores club data and strategy proficiency into the clubs and runtimes InitConfig has
        /// already built, so it needs OnLoad to have run first.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // A new archive gives every club null data and leaves strategy proficiency at its
            // initial values.
            if (archiveContext.IsNewArchive)
            {
                foreach (var clubBase in clubDict.Values)
                {
                    clubBase.Load(null);
                }

                return;
            }

            var data = archiveContext.GetData<ClubArchiveData>();

            // The saved unlock state comes first, and older saves may then override it below.
            ClubFunction.SetDefaultState(data.IsUnlockClub, true);
            // When both upgrade checks hold for the saved version, the unlock state is taken from
            // whether a given technology has been researched rather than from the saved flag.
            if (archiveVersionHolder.UpgradeRequired(data.Version) &&
                archiveVersionHolder.UpgradeRequired(data.Version, archiveVersionHolder.Version1))
            {
                ClubFunction.SetDefaultState(Module<TechnologyModule>.Instance.CheckIsResearched(5555772828120518091), true);
            }

            // Saved records are indexed by club id; a duplicate id keeps the later record.
            using var _ = CollectionPool.GetCollectionScope(out Dictionary<long, ClubDataPO> dict);
            if (data.ClubDatas != null)
            {
                foreach (var datum in data.ClubDatas)
                {
                    dict[datum.Id] = datum;
                }
            }

            // Clubs with no saved record get null, the same as in a new archive, so clubs added
            // since the save start fresh.
            foreach (var clubBase in clubDict.Values)
            {
                clubBase.Load(dict.GetValueOrDefault(clubBase.Id));
            }

            // Proficiency is only restored for category ids that still have a runtime; saved ids
            // without one are dropped.
            if (data.Strategys is not null)
                foreach (var strategyData in data.Strategys)
                {
                    if (strategyCategoryRuntimes.TryGetValue(strategyData.Id, out var strategyCategory))
                    {
                        strategyCategory.Proficiency = strategyData.Proficiency;
                    }
                }
        }

        /// <summary>
        /// The saved proficiency of one strategy category, keyed by its runtime's Id.
        /// </summary>
        [Serializable]
        private struct StrategyPO
        {
            public long Id;
            public float Proficiency;
        }
    }
}
