/*
 * Runs the dispatch system, which sends groups of characters on tasks to targets on the dispatch
 * maps and keeps at most one running task per target. OnLoad reads the config, builds the speed
 * property and subscribes to class removal; OnStart uses that config to register every configured
 * event with default runtime data, so OnLoad must run before it. Each update closes the mission of
 * a task whose target has passed its deadline, or times out the target's event when no task runs
 * there, and each game day refreshes map schedules. Saving stores site JSON, shop contents, tasks
 * and event runtime data. Loading restores them, except that tasks are held back until the
 * after-load step and re-added there only if they accept the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterBehaviour;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.Serializtion;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.VersionNs;
using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using Zennerix.School.Subject;
using Newtonsoft.Json;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.DispatchNs
{
    [After(typeof(CharacterModule))]
    [After(typeof(MissionModule))]
    [After(typeof(OrganizationModule))]
    [After(typeof(OtherForcesModule))]
    public class DispatchModule : Module<DispatchModule>, IUpdatable,
        IArchiveableModule,
        IArchiveAfterLoadProcessModule
    {
        /// <summary>
        /// Supplies the version written into each save; OnAfterLoadArchive compares a loaded
        /// archive's version against it to decide which upgrade steps to run.
        /// </summary>
        private DispatchArchiveVersionHolder archiveVersionHolder = new();

        /// <summary>
        /// 用于调试
        /// </summary>
        [Tooltip("用于调试")]
        public static float debugSpeedFactor = 1;

        /// <summary>
        /// One task per target: StartDispatch uses Add, so dispatching to a target that already has
        /// a running task throws instead of replacing it.
        /// </summary>
        public readonly Dictionary<DispatchTarget, DispatchTask> taskDic = new();

        public readonly HashSet<CharacterEntity> allDispatchers = new();

        public FrameworkNs.Property<float> speedProperty { get; private set; }
        /// <summary>
        /// Effective speed is the modified property value times the static debug factor, e.g. a
        /// value of 3 with a factor of 2 gives 6.
        /// </summary>
        public float speed => speedProperty.Value * debugSpeedFactor;

        /// <summary>
        /// Keyed by site id; save and load match site and shop data through this key, so ids must
        /// stay unique and stable between sessions.
        /// </summary>
        public readonly Dictionary<long, BigMapSite> siteDict = new();

        /// <summary>
        /// Filled in OnStart from each site's transform position at that moment; later movement of
        /// a site is not reflected here.
        /// </summary>
        public readonly Dictionary<BigMapSite, Vector3> sitePositionDict = new();

        public readonly Dictionary<long, DispatchEventV2> eventDict = new();

        /// <summary>
        /// Holds one entry per event id: OnStart creates a default entry for each registered event,
        /// and a loaded archive replaces entries by id.
        /// </summary>
        public readonly Dictionary<long, EventRuntimeData> runtimeData = new();

        /// <summary>
        /// Looked up by index in UnlockMap and LockMap; an index with no island is ignored there.
        /// </summary>
        public readonly Dictionary<int, DispatchMapIsland> islandDict = new();

        /// <summary>
        /// Filled in OnLoadArchive when a new archive is set up, mapping each assigned enemy school
        /// to the school target it was placed on.
        /// </summary>
        public readonly Dictionary<FriendlySchool, DispatchTarget> schoolDict = new();

        public event Action<DispatchEventV2> onDispatch;

        public CharacterBehaviourGroupV2 DispatcherBlockBehaviour;
        public CharacterBehaviourGroupV2 DispatcherBackBehaviour;

        public Action onDispatchFinish;

        public Action onDiscoverAnyStudentSource;

        public Action<StudentSourceInstance> onDiscoverStudentSource;

        public event Action<DispatchMapZone> onUncover;
        public event Action<DispatchMapIsland> OnUnlockMapArea;

        public bool ShowStudentScouresinvestor;

        public GameFunction DispatchFunction { get; private set; } = new();

        /// <summary>
        /// Indexed by the technology main level, so the config array needs an entry for every level
        /// that can be reached, or this throws.
        /// </summary>
        public int maxTaskCount => config.maxTaskCount[TechnologyModule.Instance.mainLevel];

        public DispatchModuleConfig Config => config;

        /// <summary>
        /// With maxTaskCount 3, two running tasks give true and three give false; StartDispatch
        /// itself does not check this.
        /// </summary>
        public bool canDispatch => maxTaskCount > taskDic.Count;

        /// <summary>
        /// Incremented once per StartDispatch call and carried through save and load.
        /// </summary>
        public int dispatchCount;
        public int matchCount;

        DispatchModuleConfig config;
        /// <summary>
        /// Tasks read from the archive wait here until OnAfterLoadArchive, which puts back only
        /// those whose OnLoad returns true.
        /// </summary>
        DispatchTask[] loadedTasks;

        protected override void OnStart()
        {
            // SpotsDic is static, so it is cleared here before maps are initialized to drop spots
            // left from an earlier run.
            BigMapClubMatchSpot.SpotsDic.Clear();
            // Seeds Unity's random generator from the current tick count cast to int, so random
            // map content differs from run to run.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            base.OnStart();

            TimeModule.Instance.OnGameDayStart += OnGameDayStart;
            foreach (var dispatchMap in UI_Main.Instance.dispatchPanel.maps)
            {
                dispatchMap.Init();
            }
            foreach (var (id, site) in siteDict)
            {
                sitePositionDict.Add(site, site.transform.position);
            }

            // When two configured events share an id, the first one is kept and gets runtime data;
            // each later one is only logged.
            foreach (var e in config.DispatchEventV2s)
            {
                if (eventDict.TryAdd(e.id, e))
                {
                    runtimeData.Add(e.id, new EventRuntimeData { eventID = e.id });
                }
                else
                {
                    Debug.LogError("派遣事件id冲突：" + e.name + " " + eventDict[e.id].name);
                }
            }
        }

        protected override void OnStop()
        {
            TimeModule.Instance.OnGameDayStart -= OnGameDayStart;
            base.OnStop();
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            // config must be set here before OnStart, archive loading or maxTaskCount read it.
            config = GetConfig<DispatchModuleConfig>();
            DispatcherBlockBehaviour = config.DispatcherBlockBehaviour;
            DispatcherBackBehaviour = config.DispatcherBackBehaviour;

            speedProperty = new();
            // The base speed enters as an additive modifier, so further modifiers registered on
            // the property stack with it.
            speedProperty.RegisterModifier(new PlusFloatPropertyModifier(config.baseSpeed));

            // Paired with the unsubscribe in OnUnload.
            OrganizationModule.Instance.ClassSubModule.OnRemoveClass += OnRemoveClass;
        }

        private void OnRemoveClass(Class curClass)
        {
            if (curClass == null)
            {
                return;
            }

            // Every task belonging to the removed class is broken; a copy of taskDic is iterated
            // so removing tasks does not change the collection being walked.
            foreach (var (dispatchTarget, dispatchTask) in taskDic.ToList())
            {
                if (dispatchTask._class == curClass)
                {
                    BreakDispatchV2(dispatchTarget, dispatchTask);
                }
            }
        }

        /// <summary>
        /// Ends a task only if its target was still in taskDic, so a task that is already removed
        /// is not ended a second time through this path. A positive hp is forced to 0 before
        /// EndDispatch, while zero or negative hp is left as it is.
        /// </summary>
        private void BreakDispatchV2(DispatchTarget dispatchTarget, DispatchTask dispatchTask)
        {
            if (dispatchTarget == null || dispatchTask == null)
            {
                return;
            }

            if (!taskDic.Remove(dispatchTarget))
            {
                return;
            }

            if (dispatchTask.hp > 0)
            {
                dispatchTask.hp = 0;
            }

            dispatchTask.EndDispatch();
        }

        protected override void OnUnload()
        {
            OrganizationModule.Instance.ClassSubModule.OnRemoveClass -= OnRemoveClass;
            base.OnUnload();
            // Tasks are dropped from the dictionary here without EndDispatch being called on them.
            taskDic.Clear();
        }

        public void UnlockMap(int index)
        {
            var island = islandDict.GetValueOrDefault(index);
            if (island == null) return;
            // OnUnlockMapArea fires only when island.Unlock() returns true.
            if (island.Unlock()) OnUnlockMapArea?.Invoke(island);
        }

        public void LockMap(int index)
        {
            var island = islandDict.GetValueOrDefault(index);
            if (island == null) return;
            island.Lock();
        }

        /// <summary>
        /// Registers a new task for the target and raises onDispatch with the target's current
        /// event. Characters whose job is Teacher are not marked IsInDispatch. The caller must
        /// check canDispatch and make sure the target has no running task, because Add throws on a
        /// duplicate target.
        /// </summary>
        public DispatchTask StartDispatch(DispatchTarget point, List<CharacterEntity> staff, float speed = 1)
        {
            ++dispatchCount;
            var task = new DispatchTask(point, staff, speed);
            foreach (var character in staff)
            {
                if (character.Job is not Teacher)
                {
                    character.IsInDispatch = true;
                }
            }
            taskDic.Add(point, task);
            onDispatch?.Invoke(point.CurrentEvent);
            return task;
        }

        /// <summary>
        /// Unlike BreakDispatchV2, this does not remove the task from taskDic itself.
        /// </summary>
        public void BreakDispatch(DispatchTask task)
        {
            if (task.hp > 0)
            {
                task.hp = 0;
            }
            task.EndDispatch();
        }

        /// <summary>
        /// dt is unused; deadlines are compared with the game's total hours on every update. For an
        /// expired target with a running task, only the task's mission is closed, and only if it is
        /// still open. With no task, the event is timed out and cleared from the target.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            foreach (var map in UI_Main.Instance.dispatchPanel.maps)
            {
                foreach (var target in map.Targets)
                {
                    if (target.HasDeadline && target.deadline <= TimeModule.Instance.TotalHours)
                    {
                        //超时
                        if (taskDic.TryGetValue(target, out var task))
                        {
                            if (!task.missionInstance.IsClose)
                            {
                                MissionModule.Instance.CloseMission(task.missionInstance);
                            }
                        }
                        else
                        {
                            target.CurrentEvent.TimeOut();
                            target.ClearEvent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Random content is refreshed only on maps whose UpdateSchedule returns true. An exception
        /// is logged rather than passed to the day-start event, but it stops the loop, so maps
        /// after the failing one are not updated that day.
        /// </summary>
        private void OnGameDayStart(int day)
        {
            try
            {
                foreach (var dispatchMap in UI_Main.Instance.dispatchPanel.maps)
                {
                    if (dispatchMap.UpdateSchedule())
                    {
                        dispatchMap.UpdateRandom();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<DispatchModuleArchiveData>();
            data.Version = archiveVersionHolder.LatestVersion;

            data.mapData = new();
            data.mapShops = new();
            foreach (var site in siteDict.Values)
            {
                // Each site is serialized whole to JSON and later written back onto the same site
                // object by id.
                data.mapData.Add(new() { item1 = site.id, item2 = JsonConvert.SerializeObject(site) });
                // Shop contents are saved separately as item ids and counts, because the item
                // objects themselves are not stored.
                if (site.force is Shop shop)
                {
                    data.mapShops.Add(new()
                    {
                        item1 = site.id,
                        item2 = new()
                        {
                            currentItem = shop.CurrentItem.value.ConvertTo(i => i.Id),
                            currentItemCount = shop.CurrentItemCount.value.ToArray(),
                            newItem = shop.NewItem.value.ConvertTo(i => i.Id)
                        }
                    });
                }
            }
            // Tasks whose target currently shows the discover-zone event are left out of the save,
            // so they are not restored on load.
            data.taskData = JsonConvert.SerializeObject(taskDic.Values.Where(t => t.point.CurrentEvent != config.discoverZoneEvent).ToArray());
            // Runtime data for event ids that are no longer registered is not saved.
            data.runtimeData = runtimeData.Values.Where(rd => eventDict.ContainsKey(rd.eventID)).ToArray();
            data.dispatchCount = dispatchCount;
            data.matchCount = matchCount;
            data.IsUnlockDispatch = DispatchFunction.IsUnlock;
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // On a new archive, each school target gets a random enemy school of matching level.
            // Each enemy is removed from the pool once chosen, so it is used at most once.
            if (archiveContext.IsNewArchive)
            {
                var dispatchTargets = new List<DispatchTarget>();
                foreach (var map in UI_Main.Instance.dispatchPanel.maps)
                {
                    dispatchTargets.AddRange(map.Targets.Where(t => t.isSchool));
                }

                var enemies = config.enemies.ToList();
                for (int i = 0; i < dispatchTargets.Count; i++)
                {
                    // The check is against the total number of configured enemies, e.g. with 4
                    // enemies and 5 school targets, the fifth target is deactivated.
                    if (i >= config.enemies.Length)
                    {
                        dispatchTargets[i].gameObject.SetActive(false);
                        Debug.LogError("学校不够");
                        continue;
                    }
                    var schoolSite = dispatchTargets[i];
                    var enemy = CollectionUtility.RandomItem(enemies.Where(s => s.level == schoolSite.schoolLevel).ToArray());
                    // When no unused enemy of the target's level remains, the target is logged and
                    // left active with no force.
                    if (!enemy)
                    {
                        Debug.LogError("没有学校：" + schoolSite.name, schoolSite);
                        continue;
                    }

                    enemies.Remove(enemy);
                    (schoolSite).SetForce(enemy);
                    schoolDict[enemy] = schoolSite;

                    OtherForcesModule.Instance.TryAddForce(enemy);

                    if (OtherForcesModule.Instance.friendlySchoolDic.TryGetValue(enemy.Id, out var instance))
                    {
                        instance.SetSite(schoolSite);

                        if (schoolSite.zone?.studentSource)
                        {
                            schoolSite.zone.studentSource.source.EnemyJoin(instance, false);
                        }
                    }
                }
            }

            // This runs for new archives as well, after the school assignment above.
            var data = archiveContext.GetData<DispatchModuleArchiveData>();
            if (data.mapData != null)
            {
                foreach (var s in data.mapData)
                {
                    if (siteDict.TryGetValue(s.item1, out var site))
                    {
                        // PopulateObject overwrites fields on the existing scene site instead of
                        // creating a new object, so references to the site stay valid.
                        JsonConvert.PopulateObject(s.item2, site);
                    }
                }
            }
            if (data.mapShops != null)
            {
                foreach (var s in data.mapShops)
                {
                    if (siteDict.TryGetValue(s.item1, out var site))
                    {
                        if (site.force is Shop shop)
                        {
                            var so = s.item2;
                            if (so.currentItem != null)
                            {
                                // Saved ids are resolved through GameItemModule, and the lambda
                                // yields null for an id with no item. Results are appended to
                                // whatever the shop already holds.
                                shop.CurrentItem.value.AddRange(so.currentItem.FilterGetWithGC(id =>
                                    GameItemModule.Instance.TryGetGameItemById(id, out var item) ? item : null));
                            }
                            if (so.currentItemCount != null)
                            {
                                shop.CurrentItemCount.value.AddRange(so.currentItemCount);
                            }
                            if (so.newItem != null)
                            {
                                shop.NewItem.value.AddRange(so.newItem.FilterGetWithGC(id =>
                                    GameItemModule.Instance.TryGetGameItemById(id, out var item) ? item : null));
                            }
                        }
                    }
                }
            }
            if (data.taskData != null)
            {
                loadedTasks = JsonConvert.DeserializeObject<DispatchTask[]>(data.taskData);
            }

            if (data.runtimeData != null)
            {
                foreach (var rd in data.runtimeData)
                {
                    // Saved entries replace the defaults created in OnStart, and any saved id with
                    // no default entry is added as well.
                    runtimeData[rd.eventID] = rd;
                }
            }

            dispatchCount = data.dispatchCount;
            matchCount = data.matchCount;
            DispatchFunction.SetDefaultState(data.IsUnlockDispatch, true);
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<DispatchModuleArchiveData>();

            if (loadedTasks != null)
            {
                foreach (var task in loadedTasks)
                {
                    if (task.OnLoad())
                    {
                        // Re-adding to taskDic throws if a restored task's point already has a
                        // task.
                        taskDic.Add(task.point, task);
                    }
                }
            }

            // Archives already at the latest version skip every upgrade step below.
            if (!VersionHolderHelper.UpgradeRequired(archiveVersionHolder, data.Version)) return;

            // Archives older than Version1 unlock dispatch when the big-map technology node is
            // already researched, unless it is already unlocked.
            if (VersionHolderHelper.UpgradeRequired(archiveVersionHolder, data.Version, archiveVersionHolder.Version1))
            {
                if (!DispatchFunction.IsUnlock)
                {
                    DispatchFunction.SetDefaultState(TechnologyModule.Instance.CheckIsResearched(config.unlockBigMapNode), true);
                }
            }
        }

        public void UncoverAllZones()
        {
            foreach (var dispatchMap in UI_Main.Instance.dispatchPanel.maps)
            {
                foreach (var dispatchTarget in dispatchMap.Targets)
                {
                    if (dispatchTarget is DispatchMapZone zone)
                    {
                        // The zone's event is cleared before it is uncovered.
                        zone.ClearEvent();
                        zone.Uncover();
                    }
                }
            }
        }

        public void NotifyUncover(DispatchMapZone dispatchMapZone)
        {
            onUncover?.Invoke(dispatchMapZone);
        }

        /// <summary>
        /// Accepts archives from Version0 and writes Version1; raising LatestVersion needs a
        /// matching upgrade step in OnAfterLoadArchive.
        /// </summary>
        class DispatchArchiveVersionHolder : IArchiveVersionHolder
        {
            public readonly ulong Version0 = 0;

            public readonly ulong Version1 = 1;

            public ulong CompatibleVersion => Version0;
            public ulong LatestVersion => Version1;
        }
    }
}
