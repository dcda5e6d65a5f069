/*
 * Keeps the school's organization hierarchy, from templates to live instances to unlock state, and
 * gives the rest of the game lookups and change notifications for it. OnLoad gathers templates
 * from the asset table and mod assets, builds an OrganizationTree from them, and fills the id and
 * template indexes from a copy of the game mode's initial graph. OnLoadArchive then restores the
 * unlocked ids, and Init initializes every graph node and places the school president in the
 * president job slot. At runtime CreateOrganizationFromTemplate and RemoveOrganization keep
 * organizations, organizationBases and organizationsTempleteLink consistent, while job slots are
 * tracked separately by id. OnUnload releases every tracked organization and clears all of these
 * collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.SchoolNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.RedPointNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.ModNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.DynamicAssetNs;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.CharacterSystem;
using FrameworkNs.PoolNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    ///     负责管理学校的组织系统。每一个BeeModule 类都对应一个系统的开启，
    ///     直接或者间接与本系统相关的代码都写到这个类里面
    /// </summary>
    public class OrganizationModule : FrameworkNs.Module<OrganizationModule>, IArchiveableModule, IUpdatable,
        ILateUpdatable, IEventSender
    {
        protected override IReadOnlyList<ISubModule> readOnlySubModules => subModuleCollection;

        public Organization RootOrganization => rootOrganization;

        public OrganizationStressSubModule OrganizationStressSubModule => organizationStressSubModule;

        public ClassSubModule ClassSubModule { get; private set; }

        public OrganizationGraph Graph => graph;

        public List<Sprite> organizationIconSprites => dynamicAtlas?.Sprites;

        public IReadOnlyDictionary<long, OrganizationBase> OrganizationDict => organizations;

        public IReadOnlyCollection<long> UnlockOrganizationIds => unlockOrganizationIds;
        public event Action<Organization> OnOrganizationBeforeRemove;
        public event Action<OrganizationBase> OnOrganizationNameChanged;
        public event Action<OrganizationBase> OnOrganizationIconChanged;
        public event Action<OrganizationBase> OnOrganizationConnectionChanged;

        public Action<Organization, int, MoneyUseType> OnOrganizationGetMoney;
        public event Action<Organization> OnBuildNewOrganization;
        public event Action<int> OnOrganizationStarChanged;
        public event Action<Organization, Organization> OnManageOrganization;

        public Dictionary<long, JobSlot> JobSlotDict => jobSlotDict;

        /// <summary>
        /// Templates keyed by their own id. Each entry's TemplateId is set to that same id, so an
        /// instance copied from it can be traced back through TemplateId.
        /// </summary>
        private Dictionary<long, OrganizationBase> organizaztionTempleteDict = new Dictionary<long, OrganizationBase>();

        /// <summary>
        /// Live organizations in insertion order. The same list instance is handed to the frame
        /// spread updater in OnLoad, and later InitOrganizationGraph,
        /// CreateOrganizationFromTemplate and RemoveOrganization add to or remove from it.
        /// </summary>
        private List<OrganizationBase> organizationBases = new();
        /// <summary>
        /// Live organizations keyed by instance id, which differs from the template id for anything
        /// built through CreateOrganizationFromTemplate.
        /// </summary>
        private readonly Dictionary<long, OrganizationBase> organizations = new();

        /// <summary>
        /// Maps a template id to every live instance made from it. RemoveOrganization removes an
        /// instance from its list but leaves the list itself, so a key can map to an empty list.
        /// </summary>
        private readonly Dictionary<long, List<OrganizationBase>> organizationsTempleteLink = new();
        private HashSet<long> unlockOrganizationIds = new();
        /// <summary>
        /// Maps a facility type selector, built only from FacilityTypeID, to the unlocked template
        /// whose build facility has that type.
        /// </summary>
        private Dictionary<FacilityTypeSelectorV2, OrganizationBase> unlockfacility = new();

        private static readonly String organizationIconFolder =
            Path.Combine(Application.streamingAssetsPath, "Texture/OrganizationIcon");

        private Dictionary<long, JobSlot> jobSlotDict = new();

        private FrameworkNs.UtilitiesNs.FrameSpreadUpdater<OrganizationBase> organizationFrameSpreadUpdater;

        private OrganizationGraph graph;

        private ProjectSchoolNs.DynamicAssetNs.IDynamicAssetProvider dynamicAssetProvider;

        private Organization rootOrganization;
        private Organization rootOrganizationTemplate;
        private OrganizationStressSubModule organizationStressSubModule;

        private SubModuleCollection<OrganizationSubModule, OrganizationModule> subModuleCollection = new();
        public Action OnJobChanged;
        public Action OnSetShopItem;

        public readonly List<SchoolStoreItemSlot> storeSlots = new();

        public ScheduleNs.ScheduleInstance ScheduleOverWrider;

        public bool HaveJobChanged = false;

        [CharacterNs.SpecifiedCharacterSelecter]
        public string schoolPresident;

        private OrganizationModuleConfig organizationModuleConfig;
        private OrganizationTree organizationTree;
        public OrganizationModuleConfig Config => organizationModuleConfig;
        private JobSlot presidentSlot;

        public Action OnOrganizationUnlock;


        public HashSet<JobSlot> NessaryEmptyJobSlot = new HashSet<JobSlot>();
        public Action<JobSlot> onNessaryJobSlotEmpty;
        public Action<JobSlot> onNessaryJobSlotFill;
        public readonly HashSet<JobSlot> incapableJobSlots = new HashSet<JobSlot>();
        public Action<JobSlot> onJobSlotCapable, onJobSlotIncapable;
        public Action<Organization> OnOrganizationRankChanged;

        public Action<OrganizationBase> OnOrganizationCreate;
        public Action<OrganizationBase> OnOrganizationRemove;
        public Action<Organization> OnOrganizationOpen;
        public Action<Organization> OnOrganizationClose;
        public Action onAnyCannotBuild;


        protected override void OnLoad()
        {
            base.OnLoad();

            dynamicAssetProvider =
                Singleton<DynamicAssetManager>.Instance.TakeDynamicAssetProvider();

            // The updater calls UpdateOrganizations for entries of organizationBases, and its
            // Update runs from IUpdatable.OnUpdate. The Clear below empties the list the updater
            // already holds without replacing it.
            organizationFrameSpreadUpdater = new FrameSpreadUpdater<OrganizationBase>(organizationBases,
                UpdateOrganizations)
            {
                UpdateInterval = 0.2f
            };

            organizationBases.Clear();

            // The icon atlas is reused if another load already registered it under this name.
            // Otherwise it is built from the streaming assets icon folder.
            if (!Singleton<DynamicAssetManager>.Instance
                    .TryGetDynamicAtlas("OrganizationIcon", out dynamicAtlas))
            {
                dynamicAtlas = Singleton<DynamicAssetManager>.Instance.CreateDynamicAtlasByFolder(
                    "OrganizationIcon",
                    organizationIconFolder);
            }

            var commonModuleConfig = GetConfig<CommonModuleConfig>();
            schoolPresident = commonModuleConfig.SchoolPresident;

            var gameModeConfig = Module<GameModeModule>.Instance.CurGameModeConfig;
            // The root template comes from the config's graph, while the working graph is a copy
            // of it. Nodes added or removed at runtime therefore go into the copy, and
            // rootOrganization is taken from the copy further down.
            rootOrganizationTemplate = gameModeConfig.InitialOriginalGraph.GetRoot();
            graph = (OrganizationGraph)gameModeConfig.InitialOriginalGraph.Copy();

            organizationModuleConfig = GetConfig<OrganizationModuleConfig>();

            organizaztionTempleteDict.Clear();

            // The root template is stored here but not added to the pooled list below, so
            // OrganizationTree.Gen gets it as a separate root argument.
            organizaztionTempleteDict[rootOrganizationTemplate.Id] = rootOrganizationTemplate;
            rootOrganizationTemplate.TemplateId = rootOrganizationTemplate.Id;

            // Inside this block the pooled list named organizations hides the field of the same
            // name. It collects template organizations only and goes back to the pool when the
            // block ends.
            using (CollectionPool.GetCollectionScope<List<Organization>>(out var organizations))
            {
                foreach (var organization in Singleton<OrganizationAssetTable>.Instance.GetAssets())
                {
                    // Entries from the asset table go in first, so a mod asset with the same id
                    // replaces it in the dictionary. The replaced one still stays in the pooled
                    // list.
                    organizaztionTempleteDict[organization.Id] = organization;
                    organization.TemplateId = organization.Id;
                    organizations.Add(organization);
                }

                foreach (var asset in Singleton<ModManager>.Instance.GameContext.OrganizationContext
                             .OrganizationCompositionModAssets)
                {
                    asset.InitData();
                    // A mod asset counts only when it has both an organization and a facility. An
                    // asset missing either is left out of the template dictionary and the tree.
                    if (asset.Organization && asset.Facility)
                    {
                        organizaztionTempleteDict[asset.Organization.Id] = asset.Organization;
                        asset.Organization.TemplateId = asset.Organization.Id;
                        organizations.Add(asset.Organization);
                    }
                }

                foreach (var asset in Singleton<ModManager>.Instance.GameContext.OrganizationContext
                             .ClubModAssets)
                {
                    asset.InitData();
                    if (asset.Organization && asset.Facility)
                    {
                        organizaztionTempleteDict[asset.Organization.Id] = asset.Organization;
                        asset.Organization.TemplateId = asset.Organization.Id;
                        organizations.Add(asset.Organization);
                    }
                }

                rootOrganization = graph.GetRoot();
                // The copied root keeps its own Id, but its TemplateId points back to the root
                // template, which is what IsRoot checks.
                rootOrganization.TemplateId = rootOrganizationTemplate.Id;
                rootOrganization.RefreshInstanceName();

                organizationTree = new OrganizationTree();
                organizationTree.Gen(rootOrganizationTemplate, organizations);
                // This must run after the graph copy exists and the root's TemplateId is set,
                // because it indexes nodes by TemplateId.
                InitOrganizationGraph();
            }
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // Mod unlocks are applied to both new and existing archives before the archived ids
            // are merged in. They only add ids and create no unlockfacility entries.
            InitOrganizationModAssets();

            // In a new archive the unlocked set comes from the game mode's initial ids. The method
            // returns early, so OnOrganizationUnlock is not raised on this path.
            if (archiveContext.IsNewArchive)
            {
                var initialOrganizationIds = Module<GameModeModule>.Instance.CurGameModeConfig.InitialOrganizationIds;
                if (initialOrganizationIds != null)
                {
                    foreach (var organizationId in initialOrganizationIds)
                    {
                        unlockOrganizationIds.Add(organizationId);
                        // An id with no matching template still counts as unlocked but gets no
                        // facility entry.
                        if (TryGetOrganizationTemplete(organizationId, out Organization organization))
                        {
                            var facility = new FacilityTypeSelectorV2
                                { FacilityTypeID = organization.BuildFacility.facility.facilityType.FacilityTypeID };
                            unlockfacility[facility] = organization;
                        }
                    }
                }

                return;
            }

            var archiveData = archiveContext.GetData<OrganizationArchiveData>();
            var unlockIds = archiveData.UnlockOrganizationIds;
            // The id array is preferred, and the GUID array is read only when there are no ids.
            // For example, an archive holding only three GUIDs becomes three longs through
            // ConvertGuid2Int64.
            if (unlockIds == null || unlockIds.Length == 0)
            {
                if (archiveData.UnlockOrganizationGuids != null && archiveData.UnlockOrganizationGuids.Length != 0)
                {
                    var count = archiveData.UnlockOrganizationGuids.Length;
                    unlockIds = new long[count];
                    for (int i = 0; i < count; i++)
                    {
                        unlockIds[i] = Utilities.ConvertGuid2Int64(archiveData.UnlockOrganizationGuids[i]);
                    }
                }
            }

            // A null result from both arrays becomes an empty loop, so the archive then adds
            // nothing beyond the mod unlocks.
            foreach (var organizationId in unlockIds ?? Array.Empty<long>())
            {
                unlockOrganizationIds.Add(organizationId);
                if (TryGetOrganizationTemplete(organizationId, out Organization organization))
                {
                    var facility = new FacilityTypeSelectorV2
                        { FacilityTypeID = organization.BuildFacility.facility.facilityType.FacilityTypeID };
                    unlockfacility[facility] = organization;
                }
            }

            OnOrganizationUnlock?.Invoke();
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<OrganizationArchiveData>();
            // Only ids are written and the GUID array is cleared, so the next load always takes
            // the id branch above.
            archiveData.UnlockOrganizationGuids = null;
            archiveData.UnlockOrganizationIds = unlockOrganizationIds.ToArray();
        }

        protected override void OnStart()
        {
            base.OnStart();
            
            // The handler is removed again in OnStop. Each language change re-runs
            // RefreshInstanceName on every live organization.
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
        }

        private void I18nMgrOnOnLanguageChanged(Language language)
        {
            foreach (var (_, organizationBase) in organizations)
            {
                organizationBase.RefreshInstanceName();
            }
        }

        protected override void OnStop()
        {
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;

            base.OnStop();
        }

        public void TriggerOrganizationStarChanged(int star)
        {
            OnOrganizationStarChanged?.Invoke(star);
        }

        /// <summary>
        /// Does nothing when either argument is missing, when manage is the root, or when manage
        /// has ChildHoldAnyOrganization false. In every other case it raises OnManageOrganization.
        /// </summary>
        public void TriggerManageOrganization(Organization manage, Organization organization)
        {
            if (!organization || !manage)
            {
                return;
            }

            if (IsRoot(manage) || !manage.ChildHoldAnyOrganization)
            {
                return;
            }

            OnManageOrganization?.Invoke(manage, organization);
        }

        /// <summary>
        /// 是否是校长办公室
        /// </summary>
        /// <param name="organizationBase"></param>
        /// <returns></returns>
        public bool IsRoot(OrganizationBase organizationBase)
        {
            // The check compares template ids rather than instance ids, so any instance made from
            // the root template counts as the root.
            return organizationBase.TemplateId == rootOrganizationTemplate.Id;
        }

        /// <summary>
        ///     通过id获取组织
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool TryGetOrgainzation(long id, out OrganizationBase organization)
        {
            // Id 0 is treated as no organization and never looked up.
            if (id == 0)
            {
                organization = null;
                return false;
            }

            return organizations.TryGetValue(id, out organization);
        }

        /// <summary>
        /// Returns true only for a non-empty list. A template whose instances were all removed
        /// still has its empty list passed out, but the result is false.
        /// </summary>
        public bool TryGetOrgainzations(long templateId, out List<OrganizationBase> organizations)
        {
            organizations = null;
            if (templateId == 0)
            {
                return false;
            }

            if (!organizationsTempleteLink.TryGetValue(templateId, out var list))
            {
                organizations = null;
                return false;
            }

            if (list != null)
            {
                organizations = list;
            }

            return organizations is { Count: > 0 };
        }

        /// <summary>
        /// Counts live organization instances made from this template. An unknown id or 0 gives 0.
        /// </summary>
        public int GetOrganizationCount(long id)
        {
            if (id == 0)
            {
                return 0;
            }

            if (!organizationsTempleteLink.TryGetValue(id, out var list))
            {
                return 0;
            }

            return list.Count;
        }

        /// <summary>
        /// Counts the map facilities of the template's build facility rather than organization
        /// instances. An unknown template gives 0.
        /// </summary>
        public int GetBuildOrganizationCount(long id)
        {
            if (TryGetOrganizationTemplete(id, out Organization organization))
            {
                return Module<MapModule>.Instance.FacilitySubModule
                    .GetFacilityCount(organization.BuildFacility.facility.Id);
            }

            return 0;
        }

        public int GetBuildOrganizationCount(Organization organization)
        {
            return Module<MapModule>.Instance.FacilitySubModule.GetFacilityCount(organization.BuildFacility.facility.Id);
        }

        public bool HasOrganizationTemplate(long templateId)
        {
            return organizaztionTempleteDict.ContainsKey(templateId);
        }

        public OrganizationBase GetOrganizationTemplete(long id)
        {
            return organizaztionTempleteDict.GetValueOrDefault(id);
        }

        public bool TryGetOrganizationTemplete(long templateId, out OrganizationBase organizationBase)
        {
            if (templateId == 0)
            {
                organizationBase = null;
                return false;
            }

            return organizaztionTempleteDict.TryGetValue(templateId, out organizationBase);
        }

        /// <summary>
        /// Unlike the untyped overload, this returns false when the template exists but is not of
        /// type T.
        /// </summary>
        public bool TryGetOrganizationTemplete<T>(long templateId, out T organization) where T : OrganizationBase
        {
            if (templateId == 0)
            {
                organization = null;
                return false;
            }

            if (organizaztionTempleteDict.TryGetValue(templateId, out var newOrganization))
            {
                if (newOrganization is T newT)
                {
                    organization = newT;
                    return true;
                }
            }

            organization = null;
            return false;
        }

        /// <summary>
        /// Looks up live instances rather than templates. Id 0 returns false without a lookup.
        /// </summary>
        public bool TryGetOrgainzation<T>(long id, out T organization) where T : OrganizationBase
        {
            if (id == 0)
            {
                organization = null;
                return false;
            }

            if (!organizations.TryGetValue(id, out var newOrganization))
            {
                organization = null;
                return false;
            }

            organization = (T)newOrganization;

            return organization != null;
        }

        /// <summary>
        /// 获取可以被放置的组织
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool TryGetCanPlacedOrganization(Organization child, out Organization parent)
        {
            // The root template needs no parent, so the result is true with a null parent.
            if (child.TemplateId == rootOrganizationTemplate.Id)
            {
                parent = null;
                return true;
            }

            // An organization that can hold any child organization is always placed under the
            // root.
            if (child.ChildHoldAnyOrganization)
            {
                parent = rootOrganization;
                return true;
            }

            using (CollectionPool.GetCollectionScope<List<Organization>>(out var list))
            {
                // Only leaf templates in the tree look for a real parent. Each parent template
                // from GetParentTree is tried in the list's order, and so is each live instance of
                // it.
                if (organizationTree.IsLeaf(child))
                {
                    organizationTree.GetParentTree(list, child);

                    foreach (var parentOrgTemplate in list)
                    {
                        if (organizationsTempleteLink.TryGetValue(parentOrgTemplate.Id, out var realOrgsList))
                        {
                            foreach (var realOrg in realOrgsList)
                            {
                                if (realOrg is Organization org)
                                {
                                    // An instance fits when its spare capacity covers the child's
                                    // base stress. For example, a surplus of 5 and a stress of 3
                                    // leave 2, so it is chosen, while a surplus of 2 leaves -1 and
                                    // is skipped.
                                    if (org.BearStress.abilitySurplus - child.totalBaseGiveStress >= 0)
                                    {
                                        parent = org;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A template that is not a leaf goes under the root without any stress check.
                    parent = rootOrganization;
                    return true;
                }
            }

            // Reached only for a leaf when no live parent instance has enough spare capacity.
            parent = null;
            return false;
        }

        /// <summary>
        /// A MaxBuildCount of zero or less means no limit. Otherwise the number of built facilities
        /// must be below it, so a maximum of 2 with 2 built returns false.
        /// </summary>
        public bool CheckOrganizationMaxCount(Organization org)
        {
            if (org.MaxBuildCount <= 0)
            {
                return true;
            }

            return GetBuildOrganizationCount(org.TemplateId) < org.MaxBuildCount;
        }

        public bool IsUnlockOrganization(long id)
        {
            return unlockOrganizationIds.Contains(id);
        }

        public bool IsUnlockFacility(FacilityTypeSelectorV2 facility)
        {
            return unlockfacility.ContainsKey(facility);
        }

        /// <summary>
        /// Gives the same answer as IsUnlockFacility, which is whether the facility type has an
        /// unlocked template.
        /// </summary>
        public bool GetOrganizationFacilityIconByFacility(FacilityTypeSelectorV2 facility)
        {
            return unlockfacility.ContainsKey(facility);
        }


        public void RegisterJobSlot(JobSlot jobSlot)
        {
            if (jobSlot == null)
            {
                Log.OLogger.LogError("尝试注册了一个空的工作槽位");
                return;
            }

            if (jobSlot.Id == 0)
            {
                Log.OLogger.LogError($"尝试注册了一个工作槽位但是他没有唯一的id {jobSlot}");
                return;
            }

            // If this exact slot is already registered, it returns before RegisterSlot is called
            // again. A different slot with the same id is logged and then replaces the old one in
            // the dictionary.
            if (jobSlotDict.TryGetValue(jobSlot.Id, out var exitedStudentSlot))
            {
                if (exitedStudentSlot == jobSlot)
                {
                    return;
                }

                Log.OLogger.LogError("工作槽位" + jobSlot.JobSlotNameI18n.Value + "覆盖了已有的槽位" + exitedStudentSlot.JobSlotNameI18n.Value);
            }

            jobSlot.RegisterSlot();
            jobSlotDict[jobSlot.Id] = jobSlot;
        }

        public void UnregisterJobSlot(JobSlot jobSlot)
        {
            if (jobSlot == null || jobSlot.Id == 0)
            {
                return;
            }

            // The slot is also dropped from the empty required slot set and the incapable slot
            // set, so neither keeps a slot that is no longer tracked.
            jobSlot.UnregisterSlot();
            jobSlotDict.Remove(jobSlot.Id);

            NessaryEmptyJobSlot.Remove(jobSlot);
            incapableJobSlots.Remove(jobSlot);
        }

        public bool TryGetJobSlotFromGuid(long jobSlotId, out JobSlot jobSlot)
        {
            if (jobSlotId == 0)
            {
                jobSlot = null;
                return false;
            }

            return jobSlotDict.TryGetValue(jobSlotId, out jobSlot);
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Both sub-modules are created and added here, and they are exposed through
            // readOnlySubModules.
            subModuleCollection.SetOwner(this);

            subModuleCollection.AddSubModule(organizationStressSubModule = new OrganizationStressSubModule());
            subModuleCollection.AddSubModule(ClassSubModule = new ClassSubModule());
        }

        void InitOrganizationGraph()
        {
            foreach (OrganizationBase node in graph.nodes)
            {
                // Null or destroyed graph nodes are skipped through the Unity object bool check.
                if (node)
                {
                    var id = node.Id;
                    // A node whose id is already taken is logged and left out of
                    // organizationBases, but it is still added to its template's list below.
                    if (!organizations.TryAdd(id, node))
                    {
                        Log.OLogger.LogError($"{organizations[id]}和{node}guid重复");
                    }
                    else
                    {
                        organizationBases.Add(node);
                    }

                    if (!organizationsTempleteLink.ContainsKey(node.TemplateId))
                    {
                        organizationsTempleteLink.Add(node.TemplateId, new List<OrganizationBase>());
                    }

                    organizationsTempleteLink[node.TemplateId].Add(node);
                }
            }
        }

        protected override void OnUnload()
        {
            foreach (var organizationBase in organizationBases)
            {
                if (organizationBase)
                {
                    try
                    {
                        organizationBase.ReleaseOrganization(false);
                    }
                    catch (Exception e)
                    {
                        Log.OLogger.LogException(e);
                    }
                }
            }

            unlockOrganizationIds.Clear();
            unlockfacility.Clear();
            organizationBases.Clear();
            organizations.Clear();
            organizationsTempleteLink.Clear();
            jobSlotDict.Clear();

            dynamicAssetProvider?.ReleaseAll();
            base.OnUnload();
        }

        public void Init()
        {
            foreach (OrganizationBase organizationBase in graph.nodes)
            {
                if (organizationBase)
                {
                    // Graph nodes are passed false, while CreateOrganizationFromTemplate passes
                    // true when it had to create a new id.
                    organizationBase.InitOrganization(false);
                }
            }

            // The president slot must be found before the president character's job is set with it
            // just below. If the root is not a CommonOrganization, presidentSlot is left unset and
            // nothing is logged.
            InitJobSlot();

            //这个是为了让校长的特性匹配表格的数据
            var characterEntity =
                Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterEntity(schoolPresident);
            Module<CharacterModule>.Instance.SetCharacterJobIfEmpty(characterEntity, JobNumber.Main,
                presidentSlot);
        }

        void InitJobSlot()
        {
            // Looks up the slot by the literal name string, and logs an error if the root has no
            // such slot.
            var root = graph.GetRoot() as CommonOrganization;
            if (root != null && !root.TryGetJobSlot("校长", out presidentSlot))
            {
                Log.OLogger.LogError("没有找到校长工作槽位");
            }
        }

        /// <summary>
        /// 使用地图设施节点初始化组织,一般是Mod会调用这个函数
        /// 没有考虑到使用模版组织去生成
        /// 就是说直接都用同一个节点初始化
        /// </summary>
        /// <param name="newFacility"></param>
        /// <param name="organizationTemplate"></param>
        /// <param name="containerIndex"></param>
        /// <returns></returns>
        public Organization LinkMapFacility(MapFacility newFacility, OrganizationBase organizationTemplate,
            int containerIndex = -1)
        {
            // No copy is made: the given template itself is linked to the facility and returned. A
            // template that is not an Organization gives null and is left unchanged.
            Organization ret = null;
            if (organizationTemplate is Organization organizationTemplateCasted)
            {
                organizationTemplateCasted.SetMapFacility(newFacility);
                ret = organizationTemplateCasted;
            }

            return ret;
        }

        public void UnlinkMapFacility(MapFacility mapFacility, Organization organization)
        {
            organization.SetMapFacility(null);
        }


        public Organization CreateOrganizationFromTemplate(Organization templete, MapFacility mapFacility,
            long id = 0L)
        {
            var templateId = templete.Id;
            // The new node is copied into the working graph from the template. Its template id is
            // read first because Id is overwritten below.
            Organization organization = (Organization)graph.CopyNode(templete);

            dynamicAssetProvider.Register(organization);
            bool needGenGuid = false;
            // Id 0 means a fresh build, so a new id is generated and InitOrganization is told so.
            // A caller passing a stored id keeps it, with needGenGuid left false.
            if (id == 0)
            {
                needGenGuid = true;
                id = Utilities.NewUniqueLongId();
            }

            organization.Id = id;
            organization.TemplateId = templateId;

            if (!organizationsTempleteLink.TryGetValue(templateId, out var resultOrganizations))
            {
                resultOrganizations = new List<OrganizationBase>();
                organizationsTempleteLink[templateId] = resultOrganizations;
            }

            // The instance joins its template's list before the duplicate check, which does not
            // affect that list because the same object is stored even if its id changes.
            resultOrganizations.Add(organization);

            // On an id collision the existing entry is kept and the new organization gets a
            // freshly generated id instead.
            if (organizations.TryGetValue(organization.Id, out var existOrg))
            {
                Log.OLogger.LogError($"{existOrg}和{organization}guid重复");
                organization.Id = Utilities.NewUniqueLongId();
            }

            organizations[organization.Id] = organization;
            organizationBases.Add(organization);
            // The facility is linked before InitOrganization runs.
            organization.SetMapFacility(mapFacility);
            organization.InitOrganization(needGenGuid);
            return organization;
        }


        /// <summary>
        ///     移除组织
        /// </summary>
        /// <param name="removeOrganization"></param>
        public void RemoveOrganization(Organization removeOrganization)
        {
            // The root can never be removed, and no events are raised for it.
            if (IsRoot(removeOrganization))
            {
                return;
            }

            // Listeners run before ReleaseOrganization, while the organization still has its
            // parent and children.
            OnOrganizationBeforeRemove?.Invoke(removeOrganization);
            removeOrganization.ReleaseOrganization(true);
            //拿到上一级
            OrganizationBase parent = removeOrganization.parent;
            if (parent == null)
            {
                parent = rootOrganization;
            }

            //把父子断开
            removeOrganization.SetParent(null);

            //交到上一级手上
            foreach (OrganizationBase child in removeOrganization.childs.ToArray())
            {
                child.SetParent(parent);
            }

            organizations.Remove(removeOrganization.Id);
            organizationBases.Remove(removeOrganization);

            if (organizationsTempleteLink.TryGetValue(removeOrganization.TemplateId,
                    out var resultOrganizations))
            {
                resultOrganizations.Remove(removeOrganization);
            }

            // OnOrganizationRemove is raised only after the organization has left all three
            // collections.
            OnOrganizationRemove?.Invoke(removeOrganization);
        }

        /// <summary>
        ///     解锁某组织
        /// </summary>
        /// <param name="organizationId"></param>
        public void UnlockOrganization(long organizationId, bool redPoint, I_GameContentSources sources = null)
        {
            if (organizationId == 0)
            {
                return;
            }

            // Unlocking an id that is already unlocked only fills in the template's sources when
            // none are set, and raises no event.
            if (!unlockOrganizationIds.Add(organizationId))
            {
                var templateOrganization = GetOrganizationTemplete(organizationId);
                if (templateOrganization != null && templateOrganization.sources == null)
                {
                    templateOrganization.sources = sources;
                }
            }
            else
            {
                if (TryGetOrganizationTemplete(organizationId, out Organization organization))
                {
                    if (organization.sources == null)
                    {
                        organization.sources = sources;
                    }

                    var facility = new FacilityTypeSelectorV2
                        { FacilityTypeID = organization.BuildFacility.facility.facilityType.FacilityTypeID };

                    unlockfacility[facility] = organization;

                    if (redPoint)
                    {
                        // The president's office shares the general affairs department's red point
                        // key, so it has no separate prompt.
                        var redOrgType = organization.type == OrganizationType.校长室PresidentsOffice
                            ? OrganizationType.总务部GeneralAffairsDepartment
                            : organization.type;
                        Singleton<RedPointManager>.Instance.AddRedPointPrompt("Build.Facility.{0}.{1}", redOrgType,
                            organizationId);
                    }
                }

                // Raised for every new unlock, including ids that have no template.
                OnOrganizationUnlock?.Invoke();
            }
        }

        /// <summary>
        /// 重锁某个组织
        /// </summary>
        /// <param name="organizationId"></param>
        public void RelockOrganization(long organizationId)
        {
            if (organizationId == 0)
            {
                return;
            }

            // Relocking an id that was not unlocked only clears the template's sources. A real
            // relock also removes the facility mapping and raises no event.
            if (!unlockOrganizationIds.Remove(organizationId))
            {
                var templateOrganization = GetOrganizationTemplete(organizationId);
                if (templateOrganization != null)
                {
                    templateOrganization.sources = null;
                }
            }
            else
            {
                if (TryGetOrganizationTemplete(organizationId, out Organization organization))
                {
                    organization.sources = null;
                    var facility = new FacilityTypeSelectorV2
                        { FacilityTypeID = organization.BuildFacility.facility.facilityType.FacilityTypeID };
                    unlockfacility.Remove(facility);
                }
            }
        }

        private void UpdateOrganizations(float dt, OrganizationBase organization)
        {
            organization.OnUpdate();
        }

        private DynamicAtlas dynamicAtlas;


        /// <summary>
        /// Each frame only drives the updater, which in turn calls UpdateOrganizations and so each
        /// organization's OnUpdate.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            organizationFrameSpreadUpdater.Update();
        }

        void ILateUpdatable.OnLateUpdate(float dt)
        {
            // Any number of job changes within a frame raise OnJobChanged once in late update,
            // after which the flag is reset.
            if (HaveJobChanged)
            {
                OnJobChanged?.Invoke();
                HaveJobChanged = false;
            }
        }

        public void SetOverwrideSchedule(ScheduleInstance overWriderSchedule)
        {
            ScheduleOverWrider = overWriderSchedule;
        }

        public void UnlockAllOrganization(bool redPoint = true)
        {
            // Goes through UnlockOrganization for every template id, so already unlocked ones only
            // get their sources checked.
            foreach (var (_, organization) in organizaztionTempleteDict)
            {
                UnlockOrganization(organization.Id, redPoint);
            }
        }
        public void NotifyOrganizationConnectionChanged(OrganizationBase organizationBase)
        {
            OnOrganizationConnectionChanged?.Invoke(organizationBase);
        }
        public void NotifyOrganizationNameChanged(OrganizationBase organizationBase)
        {
            OnOrganizationNameChanged?.Invoke(organizationBase);
        }

        public void NotifyOrganizationIconChanged(OrganizationBase organizationBase)
        {
            OnOrganizationIconChanged?.Invoke(organizationBase);
        }

        public void NotifyBuildNewOrganization(Organization curOrganization)
        {
            OnBuildNewOrganization?.Invoke(curOrganization);
        }

        private void InitOrganizationModAssets()
        {
            foreach (var asset in Singleton<ModManager>.Instance.GameContext.OrganizationContext
                         .OrganizationCompositionModAssets)
            {
                if (asset.SerializeData.UnlockOnStart)
                {
                    unlockOrganizationIds.Add(asset.SerializeData.Organization.Id);
                }
            }

            foreach (var asset in Singleton<ModManager>.Instance.GameContext.OrganizationContext.ClubModAssets)
            {
                // Each club mod organization is added, through CheckAndAdd, to the
                // ChildHoldOrganizations of the template with this fixed id, when that template
                // exists.
                if (TryGetOrganizationTemplete(4816940632415765407L, out Organization parent))
                {
                    parent.ChildHoldOrganizations.CheckAndAdd(asset.SerializeData.Organization.Id);
                }

                if (asset.SerializeData.UnlockOnStart)
                {
                    unlockOrganizationIds.Add(asset.SerializeData.Organization.Id);
                }
            }
        }

        public string GetRandomIconName()
        {
            if (dynamicAtlas == null)
            {
                return null;
            }

            if (dynamicAtlas.Sprites.Count <= 0)
            {
                return null;
            }

            // Random.Range with integer arguments excludes the upper bound, so the index is always
            // between 0 and Count minus 1.
            return dynamicAtlas.Sprites[UnityEngine.Random.Range(0, dynamicAtlas.Sprites.Count)].name;
        }

        public Sprite GetIconByName(string name)
        {
            if (dynamicAtlas == null)
            {
                return null;
            }

            // A linear search that returns the first sprite with a matching name, or null when
            // there is none.
            for (int i = 0; i < dynamicAtlas.Sprites.Count; i++)
            {
                if (dynamicAtlas.Sprites[i].name == name)
                {
                    return dynamicAtlas.Sprites[i];
                }
            }

            return null;
        }

        public bool IsValidOrganization(OrganizationBase organizationBase)
        {
            if (organizationBase == null)
            {
                return false;
            }

            // The root counts as valid by id match even before it has been added to the
            // organizations dictionary.
            if (organizationBase.Id == rootOrganization.Id)
            {
                return true;
            }

            return organizations.ContainsKey(organizationBase.Id);
        }


        public void NotifyNeessaryEmptyJobSlot(JobSlot jobSlot)
        {
            onNessaryJobSlotEmpty?.Invoke(jobSlot);
        }

        public void NotifyNeessaryFillJobSlot(JobSlot jobSlot)
        {
            onNessaryJobSlotFill?.Invoke(jobSlot);
        }
    }
}
