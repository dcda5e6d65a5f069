/*
 * Defines the serialized mod data for a custom club and the asset that turns that data into
 * runtime club configuration. On reset, the Creator fills missing values from a fixed built-in
 * organization template and a fixed club config entry, then resolves stored file names to sprite
 * paths. On save it copies the chosen images into the mod's local folder, and on clone it issues
 * fresh ids and repoints references to them. At load, InitData reshapes the organization and
 * facility built by the base class, then builds a ClubConfig ScriptableObject from ClubModData and
 * passes each object and sprite it creates through RegisterObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public class ClubCompositionModData : OrganizationCompositionModData
    {
        /// <summary>
        /// Starts non-null for new data; OnReset still guards against a null Club before using it.
        /// </summary>
        public ClubModData Club = new ClubModData();
    }
    public class ClubModAsset : OrganizationCompositionBaseModAsset<ClubCompositionModData>
    {
        public const string TypeString = "Club";
        /// <summary>
        /// Id of the built-in organization used as the source of defaults in OnReset and of
        /// furniture requirements in InitData.
        /// </summary>
        private const long orgTemplateId = 5017961274776993308L;
        /// <summary>
        /// Id of the ClubModuleConfig entry whose recommendSchools seed the recommend-school
        /// proxies; First throws if no entry has this id.
        /// </summary>
        private const long clubTemplateId = 5498522803418133393L;

        public class Creator : OrganizationCompositionBaseModAsset<ClubCompositionModData>.Creator<ClubModAsset>
        {
            public override string AssetType => TypeString;

            protected override void OnReset()
            {
                base.OnReset();
                ClubCompositionModData modData = SerializeData;
                var orgModData = modData.Organization;
                // The TryGet result is not checked; organization is read by both template branches
                // below.
                Singleton<OrganizationAssetTable>.Instance.IdIndex.TryGet(orgTemplateId, out Organization organization);
                // A TemplateId of zero marks organization data that was never filled, so the
                // template id, a clone of its levels and proxies for its modules are copied in
                // once.
                if (orgModData.TemplateId == 0)
                {
                    orgModData.TemplateId = organization.Id;
                    orgModData.Override.LevelConfig = JsonUtilityEx.Clone(organization.levels);
                    orgModData.Override.WidgetProxies = new List<OrganizationWidgetProxy>();
                    OrganizationWidgetProxyUtil.ConvertToProxy(organization.modules, orgModData.Override.WidgetProxies);
                }

                // A single null entry discards the whole proxy list, which is then rebuilt from
                // the template modules.
                if (orgModData.Override.WidgetProxies.Any(t => t == null))
                {
                    orgModData.Override.WidgetProxies = new List<OrganizationWidgetProxy>();
                    OrganizationWidgetProxyUtil.ConvertToProxy(organization.modules, orgModData.Override.WidgetProxies);
                }

                var facilityModData = modData.Facility;
                Facility fac = organization.BuildFacility.facility;
                // Texture names are taken from the facility icons only on first fill, so names the
                // user chose later survive a reset.
                if (facilityModData.TemplateId == 0)
                {
                    facilityModData.TemplateId = fac.Id;
                    facilityModData.Override.MaintenanceCost = fac.maintenanceCost;
                    facilityModData.Override.BuyPrice = fac.BuyPrice;
                    modData.SmallTextureName = fac.Icon.ToSpritePathString();
                    modData.LargeTextureName = fac.IconBig.ToSpritePathString();
                    modData.PreviewTextureName = fac.Pic.ToSpritePathString();
                }
                
                var clubConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<ClubModuleConfig>().ClubConfigs.First(t => t.id == clubTemplateId);
                modData.Club ??= new();
                var clubModData = modData.Club;
                bool isAllNew = false;
                // A default ClubId marks a brand-new club; it gets a fresh id and forces the
                // recommend-school proxies to be rebuilt.
                if (clubModData.ClubId == default)
                {
                    clubModData.ClubId = Utilities.NewUniqueLongId();
                    isAllNew = true;
                }

                // The proxies are rebuilt when new, missing or a different length from the config,
                // and every rebuilt entry starts with empty rewards. Example: config has 3 schools
                // and saved data has 2, so all 3 are recreated and the 2 edited entries are lost.
                if (isAllNew || clubModData.ClubRecommendSchoolProxies == null || clubModData.ClubRecommendSchoolProxies.Length != clubConfig.recommendSchools.Length)
                    clubModData.ClubRecommendSchoolProxies = Helpers.ConvertTo(clubConfig.recommendSchools, t => new ClubModData.ClubRecommendSchoolProxy(t) { Rewards = Array.Empty<Currency>() });
                // Paths are derived from the stored names on every reset; OnSave runs the reverse
                // and turns paths back into names.
                foreach (var t in clubModData.ClubRecommendSchoolProxies)
                {
                    t.IconPath = modAsset.GetExistSpritePathOrEmpty(t.Icon);
                    t.SmallIconPath = modAsset.GetExistSpritePathOrEmpty(t.SmallIcon);
                }
                
                // SerializeData is the same object as modData here, so SerializeData.Club is
                // clubModData.
                foreach (var t in SerializeData.Club.ClubEnemySchoolProxies) t.IconPath = modAsset.GetExistSpritePathOrEmpty(t.IconName);

                foreach (var tmpl in clubModData.ClubPropertyUsages)
                {
                    if (tmpl is ExtendedPropertyDefinitionUsage extendedPropertyDefinitionUsage) extendedPropertyDefinitionUsage.IconPath = modAsset.GetExistSpritePathOrEmpty(extendedPropertyDefinitionUsage.IconName);
                }
                
                SerializeData.Club.MatchImagePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.Club.MatchImageName);
                SerializeData.Club.MatchFilePath = GetExistFilePathOrEmpty(SerializeData.Club.MatchFileName);
                SerializeData.SmallTexturePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.SmallTextureName);
                SerializeData.LargeTexturePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.LargeTextureName);
                SerializeData.PreviewTexturePath = modAsset.GetExistSpritePathOrEmpty(SerializeData.PreviewTextureName);
            }

            /// <summary>
            /// Each path is copied into the mod's local folder and the resulting file name is
            /// written back through the out argument. This runs before base.OnSave, so the base
            /// implementation sees the updated names.
            /// </summary>
            protected override void OnSave()
            {
                var clubData = SerializeData;
                foreach (var tmpl in clubData.Club.ClubPropertyUsages)
                {
                    if (tmpl is ExtendedPropertyDefinitionUsage extendedPropertyDefinitionUsage) extendedPropertyDefinitionUsage.IconPath = modAsset.TryCopySpriteToLocalByFileName(extendedPropertyDefinitionUsage.IconPath, out extendedPropertyDefinitionUsage.IconName);
                }

                foreach (var t in clubData.Club.ClubRecommendSchoolProxies)
                {
                    t.IconPath = modAsset.TryCopySpriteToLocalByFileName(t.IconPath, out t.Icon);
                    t.SmallIconPath = modAsset.TryCopySpriteToLocalByFileName(t.SmallIconPath, out t.SmallIcon);
                }

                foreach (var t in clubData.Club.ClubEnemySchoolProxies) t.IconPath = modAsset.TryCopySpriteToLocalByFileName(t.IconPath, out t.IconName);

                SerializeData.Club.MatchImagePath = modAsset.TryCopySpriteToLocalByFileName(SerializeData.Club.MatchImagePath, out SerializeData.Club.MatchImageName);
                // Unlike the sprite copies, this passes the name by ref, so the current
                // MatchFileName is an input as well as an output.
                SerializeData.Club.MatchFilePath = TryCopyFileToLocalByFileName(SerializeData.Club.MatchFilePath, ref SerializeData.Club.MatchFileName);
                base.OnSave();
            }

            /// <summary>
            /// Gives the copy new ids so it does not share the club, strategy, property or
            /// enemy-school ids of its source.
            /// </summary>
            protected override void OnClone()
            {
                base.OnClone();
                if (SerializeData?.Club != null)
                {
                    SerializeData.Club.ClubId = Utilities.NewUniqueLongId();
                    if (SerializeData.Club.StrategyCategoryProxies != null && SerializeData.Club.StrategyCategoryProxies.Length > 0)
                    {
                        foreach (var t in SerializeData.Club.StrategyCategoryProxies) t.Id = Utilities.NewUniqueLongId();
                    }

                    // Maps each extended property's old id to its new one, so member-job
                    // conditions that point at those properties can follow them.
                    Dictionary<long, long> oldNewMap = new Dictionary<long, long>();
                    if (SerializeData.Club.ClubPropertyUsages != null && SerializeData.Club.ClubPropertyUsages.Length > 0)
                    {
                        foreach (var tmpl in SerializeData.Club.ClubPropertyUsages)
                        {
                            // The indexer key is read before the assignment, so the map is keyed
                            // by the old id. Example: a property with id 10 gets 77, giving map
                            // {10→77} and Id 77.
                            if (tmpl is ExtendedPropertyDefinitionUsage extended) extended.Id = oldNewMap[extended.Id] = Utilities.NewUniqueLongId();
                        }
                    }

                    if (SerializeData.Club.ClubEnemySchoolProxies != null && SerializeData.Club.ClubEnemySchoolProxies.Length > 0)
                    {
                        foreach (var t in SerializeData.Club.ClubEnemySchoolProxies) t.Id = Utilities.NewUniqueLongId();
                    }

                    if (SerializeData.Club.MemberJobDefinitionProxies != null && SerializeData.Club.MemberJobDefinitionProxies.Length > 0)
                    {
                        foreach (var t in SerializeData.Club.MemberJobDefinitionProxies)
                        {
                            if (t.PAC != null && t.PAC.Length > 0)
                            {
                                foreach (var pac in t.PAC)
                                {
                                    if (pac.UsageType == InternalPropertyCompareCondition.Type.Extended)
                                    {
                                        // Conditions whose id is not in the map, such as ones
                                        // pointing at non-extended usages, keep their id.
                                        if (oldNewMap.TryGetValue(pac.ExtendedPropertyId, out var newPId))
                                        {
                                            pac.ExtendedPropertyId = newPId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Built anew on each InitData from the serialized club data.
        /// </summary>
        public ClubConfig ClubConfig;
        public Sprite MatchImage;

        /// <summary>
        /// Exceptions are caught and logged, so a failure part-way leaves the club partly
        /// initialized instead of stopping the load.
        /// </summary>
        public override void InitData()
        {
            base.InitData();
            try
            {
                // Custom clubs drop seat-provider widgets and unbind every multi-job slot's
                // interactive slot.
                this.Organization.modules.RemoveAll(t => t is SeatProviderWidget);
                foreach (var jobSlot in Organization.JobSlotDict.Values)
                {
                    if (jobSlot is MutiplyJobSlot mutiplyJobSlot) mutiplyJobSlot.BindInteractiveSlot = default;
                }

                // Collects the furniture ids this mod's facility already requires, so template
                // requirements are not duplicated.
                using var setScope = CollectionPool.GetHashSetScope<long>(out var set);
                foreach (var t in Facility.OperatingConditions)
                {
                    if (t is SpecificFurnitureNeeded sp) set.Add(sp.furniture);
                }

                // Rebuilds the conditions in order: missing template furniture as necessary with
                // count 1 and no limit, then one SeatNeeded at betterFor, then the mod's own
                // conditions minus any SeatNeeded. Example: template needs A and B, mod has B plus
                // SeatNeeded, result is A, seat, B. ToArray copies the list before the pooled
                // scope returns it.
                using var listPoolScope = CollectionPool.GetCollectionScope(out List<FacilityOpenConditions> list);
                {
                    Singleton<OrganizationAssetTable>.Instance.IdIndex.TryGet(orgTemplateId, out var t1);
                    foreach (var t in t1.BuildFacility.facility.OperatingConditions)
                    {
                        if (t is SpecificFurnitureNeeded sp && !set.Contains(sp.furniture)) list.Add(new SpecificFurnitureNeeded { Level = FacilityOperationState.necessary, furniture = sp.furniture, Count = 1, noLimit = true });
                    }

                    list.Add(new SeatNeeded { Level = FacilityOperationState.betterFor });
                    list.AddRange(Facility.OperatingConditions.Where(t => t is not SeatNeeded));
                    Facility.OperatingConditions = list.ToArray();
                }

                // RecommendFurniture is copied to a new array; the other three are assigned from
                // the ClubModule config as references.
                Facility.RecommendFurniture = Module<ClubModule>.Instance.config.RecommendFurniture.ToArray();
                Facility.FacilityFurniture = Module<ClubModule>.Instance.config.FacilityFurniture;
                Facility.FacilityWindow = Module<ClubModule>.Instance.config.FacilityWindow;
                Facility.FacilityDoor = Module<ClubModule>.Instance.config.FacilityDoor;

                var clubModData = SerializeData;
                var club = clubModData.Club;
                var org = clubModData.Organization;
                {
                    // A new ScriptableObject is created on each call and registered with the
                    // asset.
                    ClubConfig = ScriptableObject.CreateInstance<ClubConfig>();
                    var cfg = ClubConfig;
                    RegisterObject(cfg);
                    cfg.id = club.ClubId;
                    cfg.ClubType = ClubType.Custom;
                    (cfg.OrgTemplateIDs ??= new()).Add(org.Id);

                    cfg.basePropertyType = club.BasePropertyType;
                    cfg.FreeTrainSecondPropertyType = club.BasePropertyType.BasePropertyToCagegory();
                    cfg.freeTrainvalue = Array.Empty<float>();
                    cfg.freeTrainMaxValuePerDay = Array.Empty<float>();
                    // The loader's lateInit flag is passed inverted to RegisterObject; the same
                    // pattern is used for every sprite in this class.
                    MatchImage = RegisterObject(TextureUtility.LoadSpriteWithFolder(club.MatchImageName, Folder, out var lateInit), !lateInit);
                    // AboutFakeSchoolRank defers each enemy school's icon load into a closure.
                    cfg.fakeSchoolRanks = club.ClubEnemySchoolProxies.Select(AboutFakeSchoolRank).ToArray();
                    // Each proxy condition is converted to PowerAddtionCondition by explicit cast;
                    // a null PAC becomes an empty array.
                    cfg.jobDefinitions = club.MemberJobDefinitionProxies.Select(t => new MemberJobDefinition { color = t.Color, nameI18n = t.NameI18n, descriptionI18n = t.DescI18n, PAC = t.PAC?.Select(t => (PowerAddtionCondition)t).ToArray() ?? Array.Empty<PowerAddtionCondition>() }).ToArray();
                    // One level per configured match spot, each with an empty reward list, so the
                    // level count follows the ClubModule config rather than the mod data.
                    cfg.levels = Module<ClubModule>.Instance.config.matchSpots.Select(t => new ClubLevelConfig { rewards = new List<GameEvent>(0) }).ToArray();
                    cfg.Unlock = true;
                    // Capacity matches the strategy count; each strategy contributes its
                    // DependFurnitureId in order.
                    cfg.CourtFurnitureIds = new(club.StrategyCategoryProxies.Length);
                    foreach (var t in club.StrategyCategoryProxies) cfg.CourtFurnitureIds.Add(t.DependFurnitureId);
                    cfg.shortNameI18n = clubModData.NameI18n;
                    // Builds the same result as AboutClubRecommendSchool: a 64×64 icon, a 32×32
                    // small icon and every reward applied.
                    cfg.recommendSchools = club.ClubRecommendSchoolProxies.Select(t =>
                    {
                        var tmpl = new ClubRecommendSchool { pointNeeded = t.PointNeeded, nameI18n = t.NameI18n, icon = RegisterObject(TextureUtility.LoadSpriteWithFolder(t.Icon, Folder, 64, 64, out var lateInit1), !lateInit1), smallIcon = RegisterObject(TextureUtility.LoadSpriteWithFolder(t.SmallIcon, Folder, 32, 32, out lateInit1), !lateInit1) };
                        foreach (var reward in t.Rewards)
                        {
                            tmpl.reward.Set(reward, false);
                        }

                        return tmpl;
                    }).ToArray();
                    // TelentUsage holds the same array, so icons set here are visible through the
                    // config.
                    InitClubPropertyUsages(club);
                    cfg.TelentUsage = club.ClubPropertyUsages;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        /// <summary>
        /// Loads a 32×32 icon only where Icon is null, so repeat calls keep icons that are already
        /// loaded.
        /// </summary>
        public void InitClubPropertyUsages(ClubModData clubModData)
        {
            foreach (var tmpl in clubModData.ClubPropertyUsages)
            {
                if (tmpl is ExtendedPropertyDefinitionUsage extendedPropertyDefinitionUsage)
                {
                    if (extendedPropertyDefinitionUsage.Icon == null)extendedPropertyDefinitionUsage.Icon = RegisterObject(TextureUtility.LoadSpriteWithFolder(extendedPropertyDefinitionUsage.IconName, Folder, 32, 32, out var lateInit), !lateInit);
                }
            }
        }

        /// <summary>
        /// Stores a closure in InitIcon rather than loading now; when called, it resolves the path
        /// against this asset and loads the sprite from Folder.
        /// </summary>
        ClubFakeSchoolRankConfig AboutFakeSchoolRank(ClubModData.ClubEnemySchoolProxy t)
        {
            t.InitIcon = () =>
            {
                var path = TextureUtility.GetExistSpritePathOrEmpty(this, t.IconName);
                return RegisterObject(TextureUtility.LoadSpriteWithFolder(path, Folder, out var lateInit), !lateInit);
            };
            // Spot is cast straight to MatchSpotEnum without a range check.
            return new ClubFakeSchoolRankConfig { schoolID = t.Id, spot = (MatchSpotEnum)t.Spot };
        }
        
        /// <summary>
        /// Builds a recommend school with 64×64 and 32×32 icons and applies each reward in order
        /// with Set(reward, false).
        /// </summary>
        ClubRecommendSchool AboutClubRecommendSchool(ClubModData.ClubRecommendSchoolProxy t)
        {
            var tmpl = new ClubRecommendSchool { pointNeeded = t.PointNeeded, nameI18n = t.NameI18n, icon = RegisterObject(TextureUtility.LoadSpriteWithFolder(t.Icon, Folder, 64, 64, out var lateInit), !lateInit), smallIcon = RegisterObject(TextureUtility.LoadSpriteWithFolder(t.SmallIcon, Folder, 32, 32, out lateInit), !lateInit) };
            foreach (var reward in t.Rewards)
            {
                tmpl.reward.Set(reward, false);
            }

            return tmpl;
        }
    }
}
