/*
 * Registers every configured map field layer on load, builds one runtime record per facility
 * service to track its capacity and population, and refreshes those records a few at a time across
 * frames. OnLoad walks the config layers, puts each into the map field module's id table, and
 * creates a ServiceRuntimeData for every FacilityService; both frame-spread updaters walk that one
 * shared list. Capacity comes in through the two ModifyCapacity overloads when sources or capacity
 * furniture are added or removed. Population is recounted from staff and students that pass the
 * service condition. Each reminder pass recomputes sufficiency and raises
 * onServiceCheckSufficient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.RemindNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;
using Random = UnityEngine.Random;

namespace ProjectSchoolNs
{
    
    /// <summary>
    /// Module singleton that owns the service runtime records; OnLoad reaches into
    /// MapModule.Instance and its mapFieldModule, so both must exist by the time this module loads.
    /// </summary>
    [Before(typeof(WorldNs.MapModule))]
    public class FacilityServiceModule : Module<FacilityServiceModule>, IUpdatable
    {
        /// <summary>
        /// Only services with a nonzero interactive slot type ID are added; if two services share
        /// an ID, the one later in config.layers wins.
        /// </summary>
        public readonly Dictionary<int, FacilityService> slotServiceDict = new Dictionary<int, FacilityService>();

        /// <summary>
        /// Both updaters are built over the same serviceRuntimeDatas list, so adding a record to
        /// that list enrols it in both passes.
        /// </summary>
        FrameSpreadUpdater<ServiceRuntimeData> serviceReminderFrameSpreadUpdater;
        FrameSpreadUpdater<ServiceRuntimeData> servicePopFrameSpreadUpdater;
        /// <summary>
        /// Holds the same ServiceRuntimeData objects as the runtimeData values, in config order.
        /// </summary>
        List<ServiceRuntimeData> serviceRuntimeDatas = new List<ServiceRuntimeData>();
        
        
        /// <summary>
        /// Maps a furniture template Id to the displayed service of the first layer that lists it;
        /// TryAdd keeps the first mapping when a later layer lists the same furniture.
        /// </summary>
        public readonly Dictionary<long, FacilityService> furnitureServiceDict = new Dictionary<long, FacilityService>();
        /// <summary>
        /// Filled only for layers that gave no displayed service and are RangeFieldLayers; unlike
        /// furnitureServiceDict, a later layer overwrites an earlier one.
        /// </summary>
        public readonly Dictionary<long, RangeFieldLayer> furnitureRangeFieldDict = new Dictionary<long, RangeFieldLayer>();
        /// <summary>
        /// Keyed by FacilityService.Id; every ModifyCapacity call looks services up here.
        /// </summary>
        public readonly Dictionary<long, ServiceRuntimeData> runtimeData = new Dictionary<long, ServiceRuntimeData>();

        /// <summary>
        /// Raised once per record on each reminder pass, right after isSufficient is recomputed,
        /// whether or not the service shows a reminder.
        /// </summary>
        public event Action<ServiceRuntimeData> onServiceCheckSufficient;

        public FacilityServiceModuleConfig Config;
        /// <summary>
        /// Keeps the first subject category registered for each furniture id.
        /// </summary>
        public readonly Dictionary<long, CategoryType> furnitureSubjects = new Dictionary<long, CategoryType>();

        protected override void OnLoad()
        {
            base.OnLoad();
            // The reminder pass uses a 0.5 interval, while the population pass uses 0.3 and at
            // most one element per update because each population recount walks every staff member
            // and student.
            serviceReminderFrameSpreadUpdater = new FrameSpreadUpdater<ServiceRuntimeData>(serviceRuntimeDatas, UpdateServiceReminder)
            {
                UpdateInterval = 0.5f,
                UpdateDuration = 0.001f
            };
            servicePopFrameSpreadUpdater = new FrameSpreadUpdater<ServiceRuntimeData>(serviceRuntimeDatas, UpdateServicePopulation)
            {
                UpdateInterval = 0.3f,
                UpdateDuration = 0.0005f,
                MaxElementsPerUpdate = 1,
                MaxDurationFrame = 1,
            };
            // Cached so ServiceRuntimeData.GetSpeedFactor can read the shared interactSpeedCurve
            // through the module instance.
            var config = GetConfig<FacilityServiceModuleConfig>();
            Config = config;
            // Clearing keeps a second load from doubling the entries the updaters walk;
            // runtimeData and slotServiceDict are overwritten by key instead.
            serviceRuntimeDatas.Clear();
            foreach (var fieldLayer in config.layers)
            {
                // Every layer is registered here, not only services, and in config order;
                // TryGetFacilityServicesById and the furniture ModifyCapacity overload resolve ids
                // through this table.
                Module<WorldNs.MapModule>.Instance.mapFieldModule.idDict[fieldLayer.Id] = fieldLayer;
                FacilityService facilityService = null;
                if (fieldLayer is FacilityService service)
                {
                    // A slot type ID of zero means the service is not tied to an interactive slot.
                    if (service.slotTypeV2.InteractiveSlotTypeID != 0)
                    {
                        slotServiceDict[service.slotTypeV2.InteractiveSlotTypeID] = service;
                    }
                    
                    ServiceRuntimeData serviceRuntimeData = new ServiceRuntimeData(service);
                    runtimeData[service.Id] = serviceRuntimeData;
                    serviceRuntimeDatas.Add(serviceRuntimeData);
                    // displayedService resolves a displayAs id through idDict, which is filled in
                    // this loop, so a target listed later in config.layers resolves to null here
                    // and its furniture falls through to the range-field branch.
                    facilityService = service.displayedService;
                }

                if (fieldLayer.furnitureIds != null)
                {
                    foreach (var id in fieldLayer.furnitureIds)
                    {
                        // Furniture ids without a template are skipped.
                        if (Module<WorldNs.MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var template))
                        {
                            if (template is WorldNs.Furniture furniture)
                            {
                                if (facilityService)
                                {
                                    furnitureServiceDict.TryAdd(furniture.Id, facilityService);
                                    // Logs an error for furniture that belongs to a service layer
                                    // and also names addCapacityToService, but the mapping above
                                    // is still kept.
                                    if (furniture.addCapacityToService > 0)
                                    {
                                        Debug.LogError("有服务的家具不要配置addCapacityToService: " + furniture.name, furniture);
                                    }
                                }
                                else if (fieldLayer is RangeFieldLayer rangeFieldLayer)
                                {
                                    furnitureRangeFieldDict[furniture.Id] = rangeFieldLayer;
                                }
                            }
                        }
                    }
                }
                
                // Resource layers get a fresh FurnitureResourceRuntime on each load.
                if (fieldLayer is WorldNs.FurnitureResourceLayer layer)
                {
                    Module<WorldNs.MapModule>.Instance.mapFieldModule.furnitureResourceLayers[layer.Id] = layer;
                    Module<WorldNs.MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData[layer.Id] = new FurnitureResourceRuntime(layer);
                }
            }
        }

        protected override void OnUnload()
        {
            // Only idDict is cleared here; this module's own dictionaries keep their entries until
            // the next OnLoad overwrites them.
            Module<WorldNs.MapModule>.Instance.mapFieldModule.idDict.Clear();
            base.OnUnload();
        }
        
        /// <summary>
        /// The first course to claim a furniture fixes its category; a later course with the same
        /// category is accepted, and one with a different category logs an error and leaves the
        /// entry unchanged.
        /// </summary>
        public void AddSubjectFurniture(long furnitureID, Course course)
        {
            if (furnitureSubjects.TryGetValue(furnitureID, out var categoryType))
            {
                if (categoryType != course.categoryType)
                {
                    Debug.LogError("不同科目的课程配置了相同的家具", course);
                    return;
                }
            }

            furnitureSubjects[furnitureID] = course.categoryType;
        }

        /// <summary>
        /// Returns false both for an unknown id and for a layer that is not a FacilityService,
        /// because the as-cast gives null, which converts to false.
        /// </summary>
        public bool TryGetFacilityServicesById(long id, out FacilityService facilityService)
        {
            if (Module<WorldNs.MapModule>.Instance.mapFieldModule.idDict.TryGetValue(id, out var layer))
            {
                facilityService = layer as FacilityService;
                return facilityService;
            }
            facilityService = null;
            return false;
        }

        /// <summary>
        /// The service must be one of the configured layers; otherwise the runtimeData indexer
        /// throws KeyNotFoundException. A source with capacity 4 adds 4 on add and subtracts 4 on
        /// remove.
        /// </summary>
        public void ModifyCapacity(I_ServiceSource source, FacilityService service, bool add)
        {
            if (service)
            {
                var srd = runtimeData[service.Id];
                srd.capacity += source.capacity * (add ? 1 : -1);
                srd.onCapacityChange?.Invoke();
            }
        }
        /// <summary>
        /// Adds the furniture's serviceCapacity to the service named by its addCapacityToService
        /// id. The per-record set makes repeated adds and removes of one instance no-ops, so a
        /// furniture placed twice counts once. Example: serviceCapacity 3 moves capacity by +3 or
        /// -3.
        /// </summary>
        public void ModifyCapacity(FurnitureInstance furniture, bool add)
        {
            // A layer found here that is not a facility service is skipped at the next check,
            // because runtimeData holds only services.
            if (!Module<WorldNs.MapModule>.Instance.mapFieldModule.idDict.TryGetValue(furniture.furniture.addCapacityToService, out var service))
            {
                return;
            }
            // 该家具提供的服务不在runtimeData里
            if (!runtimeData.TryGetValue(service.Id, out var srd))
            {
                return;
            }
            if (add)
            {
                if (!srd.additionalCapacitySet.Add(furniture))
                {
                    return;
                }
            }
            else
            {
                if (!srd.additionalCapacitySet.Remove(furniture))
                {
                    return;
                }
            }
            srd.capacity += furniture.furniture.serviceCapacity * (add ? 1 : -1);
            srd.onCapacityChange?.Invoke();
        }

        
        /// <summary>
        /// Writes the recount into the base record's usage field.
        /// </summary>
        void UpdateServicePopulation(float dt, ServiceRuntimeData srd)
        {
            srd.UpdatePopulation();
        }
        
        
        /// <summary>
        /// The reminder widget is created lazily once both RemindModule and ReminderUIPanel exist;
        /// until then each pass tries again, and once created it gets only UpdateSlow.
        /// </summary>
        void UpdateServiceReminder(float dt, ServiceRuntimeData srd)
        {
            if (srd.layer && srd.layer.showReminder)
            {
                if (!srd.reminder)
                {
                    if (Module<RemindModule>.Instance != null)
                    {
                        if (ReminderUIPanel.Instance)
                        {
                            // Creates the widget, binds it to this record and registers it with
                            // the remind module before its first refresh.
                            srd.reminder = Zennerix.ObjectTable.GetUIDataInstanceComponment<ServiceReminder>("", UILayer.MiddleUI);
                            srd.reminder.SetData(srd);
                            Module<RemindModule>.Instance.AddReminder(srd.reminder);
                            srd.reminder.UpdateSlow(); 
                        }
                    }
                }
                else
                {
                    srd.reminder.UpdateSlow();
                }
            }

            // Runs for every record, including those without a reminder, so subscribers get every
            // service.
            srd.isSufficient = srd.CheckIsSufficient();
            onServiceCheckSufficient?.Invoke(srd);
        }
        

        /// <summary>
        /// The population pass runs before the reminder pass, so a sufficiency check made later in
        /// the same frame follows any usage written earlier in it.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            servicePopFrameSpreadUpdater.Update(0);
            serviceReminderFrameSpreadUpdater.Update(0);
        }
    }

    /// <summary>
    /// Per-service runtime state on top of the map field record: sufficiency, a capacity change
    /// callback and the furniture that added capacity.
    /// </summary>
    public class ServiceRuntimeData : WorldNs.MapFieldRuntimeData<FacilityService>
    {
        public ServiceRuntimeData(FacilityService layer) : base(layer)
        {
            
        }
        
        public FacilityService service => layer;
        public bool isSufficient;
        /// <summary>
        /// Invoked after every capacity change from either ModifyCapacity overload.
        /// </summary>
        public Action onCapacityChange;
        /// <summary>
        /// Furniture instances whose serviceCapacity is currently counted, used to reject double
        /// adds and unknown removes.
        /// </summary>
        public readonly HashSet<WorldNs.FurnitureInstance> additionalCapacitySet = new HashSet<WorldNs.FurnitureInstance>();

        /// <summary>
        /// With no capacity, the service is sufficient only while nobody uses it; otherwise
        /// Population must not exceed capacity. Example: capacity 10 and Population 10 gives 1.0,
        /// which is sufficient, while 11 gives 1.1, which is not.
        /// </summary>
        public bool CheckIsSufficient()
        {
            if (capacity <= 0)
            {
                return Population == 0;
            }
            return Population / (float) capacity <= 1;
        }
        
        /// <summary>
        /// Population is clamped to at least 1 to avoid dividing by zero. Capacity 6 with
        /// Population 3 gives 2; with Population 0 it gives 6.
        /// </summary>
        public float GetProportion()
        {
            var population = Mathf.Max(1, Population);
            return capacity / (float) population;
        }
        

        /// <summary>
        /// A service's own override curve wins when it has keys; otherwise the module-wide curve is
        /// used. Both are evaluated on the capacity-to-population ratio.
        /// </summary>
        public float GetSpeedFactor(FacilityService service)
        {
            if (service.overwrideInteractSpeedCurve != null && service.overwrideInteractSpeedCurve.length > 0)
            {
                return service.overwrideInteractSpeedCurve.Evaluate(GetProportion());
            }
            else
            {
                return Module<FacilityServiceModule>.Instance.Config.interactSpeedCurve.Evaluate(GetProportion());
            }
        }

        public void UpdatePopulation()
        {
            usage = GetPopulationReal();
        }

        /// <summary>
        /// Rents a pooled condition context and result that are returned when the scopes end, then
        /// sums the weighted count of staff followed by students under one shared condition.
        /// </summary>
        public int GetPopulationReal()
        {
            using (ConditionContext.Pool.TakeScope(out var c))
            {
                using (c.TakeResultScope(out var r))
                {
                    // A null condition means no filter, so every character is counted.
                    var con = layer.clientConditionV2.Condition;
                    var count = 0;
                    // 员工
                    var staffs = Module<CharacterModule>.Instance.StaffSubModule.allStaffList;
                    if (staffs.Count > 0)
                    {
                        count += GetPopulation(staffs, con, c, r, false);    
                    }

                    // 学生
                    var students = Module<CharacterModule>.Instance.StudentSubModule.studentList;
                    if (students.Count > 0)
                    {
                        count += GetPopulation(students, con, c, r, true);    
                    }
                    return count;
                }
            }
        }

        /// <summary>
        /// Each character that passes the property requirement and condition adds its buffered
        /// usage for this service plus weights from the enabled property flags, or a flat 1 when no
        /// flag is enabled.
        /// </summary>
        int GetPopulation(List<CharacterEntity> characterEntities, ConditionnGroup con, ConditionContext conditionContext, ConditionResult conditionResult, bool isStudent)
        {
            var count = 0;
            var serviceId = layer.Id;
            // 是否使用精神状态修改人数
            var enableWorkStress = false;
            // 是否使用流感状态修改人数
            var enableInfluenza = false;
            // 是否使用娱乐度修改人数
            var enableRecreation = false;
            
            // The scan stops early once all three flags are set; property types other than these
            // three set no flag.
            if (layer.showCharacterPropertTypes != null)
            {
                for (var index = 0; index < layer.showCharacterPropertTypes.Length; index++)
                {
                    switch (layer.showCharacterPropertTypes[index])
                    {
                        case CharacterCustomPropertyType.WorkEnergy:
                            enableWorkStress = true;
                            break;
                        case CharacterCustomPropertyType.Influenza:
                            enableInfluenza = true;
                            break;
                        case CharacterCustomPropertyType.RecreationProperty:
                            enableRecreation = true;
                            break;
                    }
                    if (enableWorkStress && enableInfluenza && enableRecreation)
                    {
                        break;
                    }
                }
            }

            foreach (var characterEntity in characterEntities)
            {
                var characterInfo = characterEntity.CharacterInfo;
                // The character needs at least one of the listed property types, so
                // showCharacterPropertTypes must be set when requireProperty is on.
                if(layer.requireProperty)
                {
                    var contains = false;
                    foreach (var propertyType in layer.showCharacterPropertTypes)
                    {
                        if (characterInfo.HaveProperty(propertyType))
                        {
                            contains = true;
                            break;
                        }
                    }
                    // 需要有层的任意一个属性才能使用
                    if(!contains)
                        continue;
                }

                if (con != null)
                {
                    // The context and result are shared across characters, so both are reset
                    // before each check.
                    conditionContext.Init(characterEntity);
                    conditionResult.IsPassed = false;
                    if (!con.IsPassed(conditionContext, conditionResult))
                    {
                        continue;
                    }
                }

                // 先走统一的逻辑 将可以使用的缓存计算出来
                count += characterEntity.GetBufferedServiceUsageValue(serviceId);
                
                // 计算是否累加属性值
                if (enableWorkStress)
                {
                    // Weights by work stress stage: VeryGood 0, Good and Normal 1, Bad 2, VeryBad
                    // 3, Crash 6. One Bad and one Crash character add 8.
                    if (characterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress, out WorkStress workStressProperty))
                    {
                        switch (workStressProperty.WorkStressStageEnum)
                        {
                            case WorkStressStageEnum.VeryGood:
                                // 不作为服务使用 区域不应该影响上课
                                break;
                            case WorkStressStageEnum.Good:
                                count += 1;
                                break;
                            case WorkStressStageEnum.Normal:
                                count += 1;
                                break;
                            case WorkStressStageEnum.Bad:
                                count += 2;
                                break;
                            case WorkStressStageEnum.VeryBad:
                                count += 3;
                                break;
                            case WorkStressStageEnum.Crash:
                                count += 6;
                                break;
                        }
                    }
                }
                // Uses the same work stress weights, but a character with no work stress property
                // still adds 1 here.
                if (enableRecreation)
                {
                    if (characterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress,
                            out WorkStress workStressProperty))
                    {
                        switch (workStressProperty.WorkStressStageEnum)
                        {
                            case WorkStressStageEnum.VeryGood:
                                break;
                            case WorkStressStageEnum.Good:
                                count += 1;
                                break;
                            case WorkStressStageEnum.Normal:
                                count += 1;
                                break;
                            case WorkStressStageEnum.Bad:
                                count += 2;
                                break;
                            case WorkStressStageEnum.VeryBad:
                                count += 3;
                                break;
                            case WorkStressStageEnum.Crash:
                                count += 6;
                                break;
                        }
                    }
                    else
                    {
                        count += 1;
                    }
                }
                // Having the influenza property adds 1, and a value above the base satisfaction
                // threshold adds 1 more, so one character adds at most 2.
                if (enableInfluenza)
                {
                    if (characterInfo.HaveProperty(CharacterCustomPropertyType.Influenza))
                    {
                        count += 1;
                    }

                    if (characterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.Influenza,
                            out InfluenzaProperty influenzaProperty))
                    {
                        if (influenzaProperty.Value > influenzaProperty.config.baseSatisfactionThreshold)
                        {
                            count += 1;
                        }
                    }
                }
                // 没启用任何功能则**额外**计算1人
                if (!(enableWorkStress || enableInfluenza || enableRecreation))
                {
                    // With no flag enabled, each counted character adds its buffered usage plus 1;
                    // with any flag enabled, the flags take the place of this 1.
                    count += 1;
                }
            }

            return count;
        }
        
        /// <summary>
        /// Opens the build panel on whatever can raise this service. Recommended organizations take
        /// precedence over recommended furniture, and nothing happens while the build panel is
        /// editing or while none of the recommended items is unlocked.
        /// </summary>
        public override void HighlightBuildingPanel()
        {
            if (UI_BuildMode_BasePanel.current && UI_BuildMode_BasePanel.current.isEditing)
            {
                return;
            }
            if (layer.recommondedOrgIds is { Length: > 0 })
            {
                var any = layer.recommondedOrgIds.Any(o => Module<OrganizationalNs.OrganizationModule>.Instance.IsUnlockOrganization(o));
                if (!any)
                    return;
                // Clears the UI state stack so the build panel becomes the only pushed state.
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                UI_Main.Instance.BuildPanel.SetPage("设施面板");
                var facilityPage = UI_Main.Instance.BuildPanel.facilityPartPage;
                UI_Main.Instance.BuildPanel.roomTabPage.SelectTab(layer.recommonedOrgTab);
                // Scrolls to the first listed organization whether or not that one is unlocked.
                facilityPage.ShowElement(layer.recommondedOrgIds[0].ToString());
                foreach (var orgId in layer.recommondedOrgIds)
                {
                    // Build buttons are found by an alias built from the organization id; a
                    // missing button or widget is skipped.
                    var entities =
                        SceneObjectLibrary.GetAliasEntities($"设施建造按钮{orgId}");
                    if (entities is { Count: > 0 } && entities.First().TryGetComponent(out FacilityUIWidget facilityUIWidget))
                    {
                        facilityUIWidget.Highlight();
                    }
                }

            }else if (layer.recommondedFurniture != 0)
            {
                // True when at least one listed furniture has a template and is unlocked.
                var any = layer.furnitureIds.Any(f =>
                    {
                        var result =
                            Module<WorldNs.MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(f,
                                out var furnitureTemplate);
                        return result && Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(furnitureTemplate as WorldNs.Furniture);
                    }
                );
                if (!any)
                    return;
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
                UI_Main.Instance.BuildPanel.SetPage("家具面板");
                UI_Main.Instance.furnitureBuildPanel.SelectTab(layer.recommondedFurniture);
                FurnitureUIWidget.Highlight(layer.furnitureIds);
            }
        }
    }
    
    /// <summary>
    /// Config asset read by FacilityServiceModule.OnLoad and GetSpeedFactor.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MapData/Facility/FacilityServiceModuleConfig",
        fileName = "FacilityServiceModuleConfig", order = 0)]
    public class FacilityServiceModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        /// <summary>
        /// Every layer the module registers on load; FacilityService entries also get runtime
        /// records.
        /// </summary>
        public List<WorldNs.MapFieldLayer> layers = new List<WorldNs.MapFieldLayer>();
        public FacilityService publicToilet;
        public FacilityService maleToilet;
        public FacilityService femaleToilet;
        /// <summary>
        /// The dormitories are stored as service ids, while the toilets are direct references.
        /// </summary>
        [FacilityServiceSelector]
        public long maleDormitory;
        [FacilityServiceSelector]
        public long femaleDormitory;
        /// <summary>
        /// Fallback speed curve for services without their own override curve.
        /// </summary>
        public AnimationCurve interactSpeedCurve;
        public WorldNs.MapFieldLayer clean;
        public WorldNs.MapFieldLayer security;
        public WorldNs.MapFieldLayer fireControl;
        public WorldNs.MapFieldLayer temperatrue;
        public float normalServicePriority;
        public float ugentServicePriority;
        public float finalServicePriority;
    }
    
    /// <summary>
    /// Marker attribute with no members, placed on fields that hold facility service ids.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class FacilityServiceSelectorAttribute : Attribute
    {
    }
}
