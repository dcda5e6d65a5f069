/*
 * Runs mission graph instances through their lifecycle and keeps them across saves. OnLoad fills
 * path, obsolete and replacement tables from config; OpenGraphMission resolves an id, loads and
 * caches its template, and opens a copy under a fresh instance id. openedMissions holds Opened and
 * Deactived instances, activedMissions Actived ones, and instanceIdDict maps each mission id to
 * its live instance ids; activate, deactivate and close calls move instances between these tables
 * and raise paired events around the mission's own call. Saving writes live instances and
 * completed ids; after an archive loads, instances are rebuilt and read back, then new missions
 * and upgrades run.
 */
using FrameworkNs.ArchiveNs;
using FrameworkNs.AssetNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Common;
using Zennerix.MissionSystem;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.Subgraph;
using ProjectSchoolNs.UtilitiesNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.MissionNs
{
    public class MissionModule : FrameworkNs.Module<MissionModule>
        , FrameworkNs.ArchiveNs.IArchiveableModule
        , FrameworkNs.ArchiveNs.IArchiveAfterLoadProcessModule
    {
        /// <summary>
        /// Key under which OpenGraphMission stores the graph instance inside its own
        /// DynamicPorperty, so code holding only the property bag can reach the mission; nothing is
        /// stored when no bag is given.
        /// </summary>
        public const string MissionPropertyKey = "mission";

        private MissionModuleConfig missionModuleConfig;

        /// <summary>
        /// Taken in OnLoad and handed back in OnUnload; every graph copy, whether opened or
        /// restored from an archive, is registered with it.
        /// </summary>
        private IDynamicAssetProvider dynamicAssetProvider;

        [System.Serializable]
        [ArchiveDataIdentity("Mission.MissionData")]
        class MissionModuleArchiveData : ArchiveData
        {
            public Mission_PO[] Missions = new Mission_PO[0];

            public long[] CompletedMissionIds = Array.Empty<long>();
        }

        /// <summary>
        /// Keyed by instance id, not mission id; use the ById lookups to get from a mission id to
        /// an instance.
        /// </summary>
        public IReadOnlyDictionary<long, IMission> ActivedMissions => activedMissions;

        /// <summary>
        /// Holds Deactived instances as well as Opened ones, since deactivating moves an instance
        /// back into this table.
        /// </summary>
        public IReadOnlyDictionary<long, IMission> OpenedMissions => openedMissions;

        /// <summary>
        /// Each present-tense event fires before the mission's own Open, Active, Deactive or Close
        /// call and its past-tense pair after it; all three share one try, so a throwing handler or
        /// mission call skips the rest and is only logged.
        /// </summary>
        public event Action<IMission> OnMissionOpen;

        public event Action<IMission> OnMissionActive;

        public event Action<IMission> OnMissionDeactive;

        public event Action<IMission> OnMissionClose;

        public event Action<IMission> OnMissionOpened;

        public event Action<IMission> OnMissionActived;

        public event Action<IMission> OnMissionDeactived;

        public event Action<IMission> OnMissionClosed;

        /// <summary>
        /// Clears and refills the lookup tables from config so a second load keeps no stale
        /// entries; for a repeated MissionId or OldMissionId the last config entry wins.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            dynamicAssetProvider = DynamicAssetManager.Instance.TakeDynamicAssetProvider();

            missionGraphPathDict.Clear();
            obsoleteMissionIds.Clear();
            missionReplacementItems.Clear();

            missionModuleConfig = GetConfig<MissionModuleConfig>();
            if (missionModuleConfig.MissionConfigPaths != null)
            {

                for (int i = 0; i < missionModuleConfig.MissionConfigPaths.Count; i++)
                {
                    MissionConfigReference reference = missionModuleConfig.MissionConfigPaths[i];
                    missionGraphPathDict[reference.MissionId] = reference.Path;
                }
            }

            obsoleteMissionIds.AddRange(missionModuleConfig.ObsoleteMissionIds);
            foreach (var item in missionModuleConfig.MissionReplacementItems)
            {
                this.missionReplacementItems[item.OldMissionId] = item;
            }
        }

        /// <summary>
        /// Releases every opened and actived instance without Close, so no close events fire and no
        /// id is marked completed; each release has its own try so one failure doesn't stop the
        /// rest. Completed ids survive unload and are only reset by OnLoadArchive.
        /// </summary>
        protected override void OnUnload()
        {
            IMission graphMission;

            foreach (var (_, mission) in openedMissions)
            {
                graphMission = mission;

                try
                {
                    graphMission.Release();
                }
                catch (Exception e)
                {
                    Log.MLogger.LogException(e);
                }
            }
            openedMissions.Clear();

            foreach (var (_, mission) in activedMissions)
            {
                graphMission = mission;

                try
                {
                    graphMission.Release();
                }
                catch (Exception e)
                {
                    Log.MLogger.LogException(e);
                }
            }
            activedMissions.Clear( );
            instanceIdDict.Clear();

            UnloadAllMissionAssets();
            DynamicAssetManager.Instance.RecycleDynamicAssetProvider(ref dynamicAssetProvider);
            base.OnUnload();
        }

        private void UnloadAllMissionAssets()
        {
            // Drops only the cached templates, so the next TryGetMissionGrphAsset loads each one
            // again from its path.
            loadedMissionGraph.Clear();
        }

        public int GetActiveMissionCount()
        {
            return activedMissions.Count;
        }

        public bool IsOpenedOrActivedMissionById(long missionId)
        {
            return TryGetOpenedOrActiveMissionById(missionId, out _);
        }

        public bool IsOpenedMissionById(long missionId)
        {
            return TryGetOpenedMissionById(missionId, out _);
        }

        public bool IsActiveMissionById(long missionId)
        {
            return TryGetActivedMissionById(missionId, out _);
        }

        public bool IsCompletedMission(long missionId)
        {
            return completedMissionIds.Contains(missionId);
        }

        public void GetInstanceIdsById(long missionId, IList<long> instanceIds)
        {
            if (!instanceIdDict.TryGetValue(missionId, out HashSet<long> hashSet))
            {
                return;
            }

            foreach (var instanceId in hashSet)
            {
                instanceIds.Add(instanceId);
            }
        }

        /// <summary>
        /// Instances of one mission id share a HashSet, and only its first entry is checked;
        /// HashSet enumeration order is not defined, so with two live instances which one is
        /// returned is not fixed.
        /// </summary>
        public bool TryGetOpenedOrActiveMissionById(long missionId, out IMission mission)
        {
            if (!instanceIdDict.TryGetValue(missionId, out HashSet<long> hashSet) || hashSet.Count <= 0)
            {
                mission = default;
                return false;
            }

            long instanceId = hashSet.First();
            if (openedMissions.TryGetValue(instanceId, out mission))
            {
                return true;
            }

            if (activedMissions.TryGetValue(instanceId, out mission))
            {
                return true;
            }

            mission = default;
            return false;
        }

        /// <summary>
        /// Looks straight in both tables by instance id, without going through instanceIdDict.
        /// </summary>
        public bool TryGetOpenedOrActiveMissionByInstanceId(long instanceId, out IMission mission)
        {
            if (openedMissions.TryGetValue(instanceId, out mission))
            {
                return true;
            }

            if (activedMissions.TryGetValue(instanceId, out mission))
            {
                return true;
            }

            mission = default;
            return false;
        }

        /// <summary>
        /// Same first-instance rule as above: if the first instance of the id is Actived, this
        /// returns false even when another instance is Opened.
        /// </summary>
        public bool TryGetOpenedMissionById(long missionId, out IMission mission)
        {
            if (!instanceIdDict.TryGetValue(missionId, out HashSet<long> hashSet) || hashSet.Count <= 0)
            {
                mission = default;
                return false;
            }

            long instanceId = hashSet.First();
            if (openedMissions.TryGetValue(instanceId, out mission))
            {
                return true;
            }

            mission = default;
            return false;
        }

        /// <summary>
        /// Mirror of TryGetOpenedMissionById against activedMissions, with the same first-instance
        /// rule.
        /// </summary>
        public bool TryGetActivedMissionById(long missionId, out IMission mission)
        {
            if (!instanceIdDict.TryGetValue(missionId, out HashSet<long> hashSet) || hashSet.Count <= 0)
            {
                mission = default;
                return false;
            }

            long instanceId = hashSet.First();
            if (activedMissions.TryGetValue(instanceId, out mission))
            {
                return true;
            }

            mission = default;
            return false;
        }

        /// <summary>
        /// Templates come from the cache, else from the config path via AssetMgr; an id with no
        /// path returns false without loading, and a failed load is not cached, so the next call
        /// tries again.
        /// </summary>
        public bool TryGetMissionGrphAsset(long missionId, out MissionGrph missionGrph)
        {
            if (loadedMissionGraph.TryGetValue(missionId, out missionGrph))
            {
                return true;
            }

            if (!missionGraphPathDict.TryGetValue(missionId, out string path))
            {
                return false;
            }

            missionGrph = FrameworkNs.Framework.AssetMgr.LoadAsset<MissionGrph>(path);
            if (missionGrph)
            {
                loadedMissionGraph[missionId] = missionGrph;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The replacement is applied once and not chained: with A→B and B→C configured, asking for
        /// A opens B. The obsolete check runs after it, so a replacement that points at an obsolete
        /// id is refused.
        /// </summary>
        public MissionGrph OpenGraphMission([MissionSelector] long missionId, IReadOnlyList<CharacterBehaviour.MemoryLink> link)
        {
            if (missionReplacementItems.TryGetValue(missionId, out MissionReplacementItem replacementItem))
            {
                missionId = replacementItem.NewMissionId;
            }
            if (obsoleteMissionIds.Contains(missionId))
            {
                Log.MLogger.LogError($"开启了一个废弃的任务: {missionId}");
                return null;
            }
            if (!TryGetMissionGrphAsset(missionId, out MissionGrph missionGrph))
            {
                return null;
            }
            // A null or empty platform list allows every platform; otherwise at least one enabled
            // entry must match the current one. Example: entries [X disabled, Y enabled] let the
            // mission open only on Y.
            if (missionGrph.LitmitPlatforms is { Length: > 0 })
            {
                bool platformAllowed = false;
                for (int i = 0; i < missionGrph.LitmitPlatforms.Length; i++)
                {
                    var item = missionGrph.LitmitPlatforms[i];
                    if (item.Enable && PlatformUtil.IsPlatform(item.Value))
                    {
                        platformAllowed = true;
                        break;
                    }
                }

                if (!platformAllowed)
                {
                    return null;
                }
            }

            // A property bag is made only when link is given, named by the mission's localized
            // name and filled with each link's key and memory; with a null link the graph opens
            // with no bag.
            DynamicPorperty dynamicPorperty = null;
            if (link != null)
            {
                dynamicPorperty = new DynamicPorperty(missionGrph.MissionNameI18n.Value);
                foreach (var item in link)
                {
                    dynamicPorperty.SetPorperty(item.key, item.memory);
                }
            }

            // The cached template is not opened here: each instance is a copy, so several
            // instances of one id keep separate state, and subgraphs are processed and the copy
            // registered before it opens.
            var newMissionGrph = missionGrph.Copy() as MissionGrph;
            newMissionGrph.ProcessSubgraphs();
            dynamicAssetProvider.Register(newMissionGrph);
            OpenGraphMission(newMissionGrph, dynamicPorperty);
            return newMissionGrph;
        }

        /// <summary>
        /// Same path as the link overload, except that id 0 returns null at once and the caller
        /// passes the property bag, or none, directly.
        /// </summary>
        public MissionGrph OpenGraphMission([MissionSelector] long missionId, DynamicPorperty porperty = null)
        {
            if (missionId == 0)
            {
                return null;
            }
            if (missionReplacementItems.TryGetValue(missionId, out MissionReplacementItem replacementItem))
            {
                missionId = replacementItem.NewMissionId;
            }
            if (obsoleteMissionIds.Contains(missionId))
            {
                Log.MLogger.LogError($"开启了一个废弃的任务: {missionId}");
                return null;
            }
            if (!TryGetMissionGrphAsset(missionId, out MissionGrph missionGrph))
            {
                return null;
            }
            if (missionGrph.LitmitPlatforms is { Length: > 0 })
            {
                bool platformAllowed = false;
                for (int i = 0; i < missionGrph.LitmitPlatforms.Length; i++)
                {
                    var item = missionGrph.LitmitPlatforms[i];
                    if (item.Enable && PlatformUtil.IsPlatform(item.Value))
                    {
                        platformAllowed = true;
                        break;
                    }
                }

                if (!platformAllowed)
                {
                    return null;
                }
            }

            var newMissionGrph = missionGrph.Copy() as MissionGrph;
            newMissionGrph.ProcessSubgraphs();
            dynamicAssetProvider.Register(newMissionGrph);
            OpenGraphMission(newMissionGrph, porperty);
            return newMissionGrph;
        }
  
        /// <summary>
        /// Links graph and bag both ways: the graph holds the bag and the bag holds the graph under
        /// MissionPropertyKey.
        /// </summary>
        private void OpenGraphMission(MissionGrph missionGrph, DynamicPorperty dynamicPorperty)
        {
            missionGrph.porperty = dynamicPorperty;
            dynamicPorperty?.SetPorperty(MissionPropertyKey, missionGrph);
            IMission mission = missionGrph;
            OpenMission(mission);
        }

        /// <summary>
        /// Only an Unknown-state mission opens, so a mission object already opened or closed is
        /// ignored. It gets a fresh instance id and is listed in instanceIdDict and openedMissions
        /// before Init and the open events, so lookups made from those find it.
        /// </summary>
        private void OpenMission(IMission mission)
        {
            if (mission.State != MissionState.Unknown)
            {
                return;
            }
            mission.State = MissionState.Opened;
            mission.InstanceId = Utilities.NewUniqueLongId();

            if (!instanceIdDict.TryGetValue(mission.Id, out var hashSet))
            {
                hashSet = new HashSet<long>(2);
                instanceIdDict[mission.Id] = hashSet;
            }
            hashSet.Add(mission.InstanceId);

            openedMissions.Add(mission.InstanceId, mission);

            mission.Init();

            try
            {
                OnMissionOpen?.Invoke(mission);
                mission.Open();
                OnMissionOpened?.Invoke(mission);
            }
            catch (Exception e)
            {
                Log.MLogger.LogException(e);
            }
        }

        public void ActiveMissionById(long missionId)
        {
            if (!TryGetOpenedMissionById(missionId, out IMission mission))
            {
                return;
            }
            ActiveMission(mission);
        }

        public void ActiveMissionByInstanceId(long instanceId)
        {
            if (!openedMissions.TryGetValue(instanceId, out IMission mission))
            {
                return;
            }
            ActiveMission(mission);
        }

        /// <summary>
        /// Moves an instance from openedMissions to activedMissions. It must be the very object
        /// stored under its instance id; a null, unlisted, already actived or different object with
        /// the same instance id is ignored. A Deactived instance lives in openedMissions, so it can
        /// be activated again.
        /// </summary>
        public void ActiveMission(IMission mission)
        {
            if (mission == null)
            {
                return;
            }
            if (!openedMissions.TryGetValue(mission.InstanceId, out var openedMission))
            {
                return;
            }
            if (openedMission != mission)
            {
                return;
            }
            openedMissions.Remove(mission.InstanceId);
            activedMissions.Add(mission.InstanceId, mission);
            mission.State = MissionState.Actived;

            try
            {
                OnMissionActive?.Invoke(mission);
                mission.Active();
                OnMissionActived?.Invoke(mission);
            }
            catch (Exception e)
            {
                Log.MLogger.LogException(e);
            }
        }

        public void DeactiveMissionById(long missionId, MissionDeactiveType missionDeactiveType = MissionDeactiveType.Normal)
        {
            if (!TryGetActivedMissionById(missionId, out IMission mission))
            {
                return;
            }
            DeactiveMission(mission, missionDeactiveType);
        }

        public void DeactiveMissionByInstanceId(long instanceId, MissionDeactiveType missionDeactiveType = MissionDeactiveType.Normal)
        {
            if (!activedMissions.TryGetValue(instanceId, out IMission mission))
            {
                return;
            }
            DeactiveMission(mission, missionDeactiveType);
        }

        /// <summary>
        /// Inverse of ActiveMission: the instance goes back to openedMissions in Deactived state,
        /// so it still counts as opened for lookups, saving and closing.
        /// </summary>
        public void DeactiveMission(IMission mission, MissionDeactiveType missionDeactiveType = MissionDeactiveType.Normal)
        {
            if (mission == null)
            {
                return;
            }
            if (!activedMissions.TryGetValue(mission.InstanceId, out var activedMission))
            {
                return;
            }
            if (activedMission != mission)
            {
                return;
            }
            activedMissions.Remove(mission.InstanceId);
            openedMissions.Add(mission.InstanceId, mission);
            mission.State = MissionState.Deactived;

            try
            {
                OnMissionDeactive?.Invoke(mission);
                mission.Deactive(missionDeactiveType);
                OnMissionDeactived?.Invoke(mission);
            }
            catch(Exception e)
            {
                Log.MLogger.LogException(e);
            }
        }

        /// <summary>
        /// Ends a mission that is given up rather than closed (a petition left unanswered): it is
        /// deactivated and leaves the opened ones as a closed one does, but, as on unload, it is
        /// released without Close, so no close events are raised, nothing it pays on close is paid
        /// and its id is not marked completed.
        /// </summary>
        public void EndMission(IMission mission)
        {
            DeactiveMission(mission, MissionDeactiveType.Normal);
            // False when the mission was never opened here or is already closed; the mission is
            // then left as it was.
            if (!openedMissions.Remove(mission.InstanceId))
            {
                return;
            }
            instanceIdDict[mission.Id].Remove(mission.InstanceId);
            mission.State = MissionState.Closed;
            mission.Release();
        }

        public void CloseMissionById(long missionId)
        {
            if (!TryGetOpenedOrActiveMissionById(missionId, out IMission mission))
            {
                return;
            }
            CloseMission(mission);
        }

        public void CloseMissionByInstanceId(long instanceId)
        {
            if (!TryGetOpenedOrActiveMissionByInstanceId(instanceId, out IMission mission))
            {
                return;
            }
            CloseMission(mission);
        }

        /// <summary>
        /// Opened and Deactived instances fall through the switch; an Actived one is first
        /// deactivated with the full event sequence so it sits in openedMissions, and Unknown or
        /// Closed ones return. The Remove below then also turns away an instance not listed here.
        /// </summary>
        public void CloseMission(IMission mission)
        {
            switch (mission.State)
            {
                case MissionState.Actived:
                    activedMissions.Remove(mission.InstanceId);
                    openedMissions.Add(mission.InstanceId, mission);
                    mission.State = MissionState.Deactived;

                    try
                    {
                        OnMissionDeactive?.Invoke(mission);
                        mission.Deactive(MissionDeactiveType.Normal);
                        OnMissionDeactived?.Invoke(mission);
                    }
                    catch (Exception e)
                    {
                        Log.MLogger.LogException(e);
                    }
                    break;
                case MissionState.Unknown:
                case MissionState.Closed:
                    return;
            }

            if (!openedMissions.Remove(mission.InstanceId))
            {
                return;
            }

            if (instanceIdDict.TryGetValue(mission.Id, out HashSet<long> hashSet))
            {
                hashSet.Remove(mission.InstanceId);
            }
            mission.State = MissionState.Closed;
            // Stored by mission id, so the id is marked completed at the first instance closed
            // even if others stay live; being a set, repeats add nothing. AddNewUnquieMissions and
            // NewUniqueMission skip ids found here.
            completedMissionIds.Add(mission.Id);

            try
            {
                OnMissionClose?.Invoke(mission);
                mission.Close();
                OnMissionClosed?.Invoke(mission);
            }
            catch(Exception e)
            {
                Log.MLogger.LogException(e);
            }

            // Close and Release sit in separate tries, so Release still runs when Close or a close
            // handler throws.
            try
            {
                mission.Release();
            }
            catch (Exception e)
            {
                Log.MLogger.LogException(e);
            }
        }

        /// <summary>
        /// Only completed ids are read here; live instances are rebuilt in OnAfterLoadArchive. A
        /// null array leaves the set empty.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            completedMissionIds.Clear();
            MissionModuleArchiveData missionModuleArchiveData = archiveContext.GetData<MissionModuleArchiveData>();
            if (missionModuleArchiveData.CompletedMissionIds != null)
            {
                completedMissionIds.AddRange(missionModuleArchiveData.CompletedMissionIds);
            }
        }

        /// <summary>
        /// Collects opened (Opened and Deactived) then actived instances, skipping graphs marked
        /// DontSave and anything that is not an IArchiveMission; the pooled list goes back to the
        /// pool when the scope ends.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            MissionModuleArchiveData missionModuleArchiveData = archiveContext.GetData<MissionModuleArchiveData>();

            using (var missionScope = CollectionPool.GetCollectionScope<List<IArchiveMission>>())
            {
                foreach (var (id, mission) in openedMissions.Concat(activedMissions))
                {
                    if (mission is MissionGrph { DontSave: true })
                    {
                        // 跳过不需要存档的任务
                        continue;
                    }
                    if (mission is IArchiveMission archiveMission)
                    {
                        missionScope.Collection.Add(archiveMission);
                    }
                }
                if (missionScope.HasItem)
                {
                    missionModuleArchiveData.Missions = new Mission_PO[missionScope.Collection.Count];
                    for (int i = 0; i < missionModuleArchiveData.Missions.Length; i++)
                    {
                        IArchiveMission mission = missionScope.Collection[i];

                        Mission_PO mission_PO = new Mission_PO();
                        // Only the mission id is set here; everything else in the record is left
                        // to WriteToArchive, and restoring reads GraphStateData from it.
                        mission_PO.Id = mission.Id;
                        mission.WriteToArchive(mission_PO);
                        missionModuleArchiveData.Missions[i] = mission_PO;
                    }
                }
                else
                {
                    missionModuleArchiveData.Missions = new Mission_PO[0];
                }

                missionModuleArchiveData.CompletedMissionIds = completedMissionIds.ToArray();
            }
        }

        /// <summary>
        /// Skipped for a new archive. Rebuilds in two passes: the first creates, lists and Inits
        /// every restorable instance, and the second calls ReadFromArchive only after all are
        /// listed, so a mission reading its state can already find the others. New unique missions
        /// and upgrades run last, after restored instances count as live.
        /// </summary>
        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            MissionModuleArchiveData missionModuleArchiveData = archiveContext.GetData<MissionModuleArchiveData>();

            List<(IArchiveMission, Mission_PO)> restoreList = new List<(IArchiveMission, Mission_PO)>();
            for (int i = 0; i < missionModuleArchiveData.Missions.Length; i++)
            {
                // Each record has its own try, so a bad one is logged and the rest still load.
                try
                {
                    Mission_PO mission_PO = missionModuleArchiveData.Missions[i];
                    MissionGraphStateData missionGraphStateData = mission_PO.GraphStateData;

                    // Only Opened, Actived and Deactived records are restored; a record in any
                    // other state is dropped.
                    switch (missionGraphStateData.State)
                    {
                        case MissionState.Opened:
                        case MissionState.Actived:
                        case MissionState.Deactived:
                            break;
                        default:
                            continue;
                    }
                    if (missionReplacementItems.TryGetValue(mission_PO.Id, out MissionReplacementItem replacementItem))
                    {
                        // A replaced id opens the new mission fresh through the public overload,
                        // with its own obsolete and platform checks; the old record's saved state
                        // is not carried over.
                        OpenGraphMission(replacementItem.NewMissionId);
                        continue;
                    }
                    if (obsoleteMissionIds.Contains(mission_PO.Id))
                    {
                        continue;
                    }
                    if (!TryGetMissionGrphAsset(mission_PO.Id, out MissionGrph missionGrph))
                    {
                        continue;
                    }
                    MissionGrph mission = missionGrph.Copy() as MissionGrph;
                    mission.ProcessSubgraphs();
                    dynamicAssetProvider.Register(mission);
                    // Keeps the saved instance id instead of making a new one, and the mission is
                    // placed by hand rather than through OpenMission, so no open events fire on
                    // restore.
                    mission.InstanceId = missionGraphStateData.InstanceId;

                    if (!instanceIdDict.TryGetValue(mission.Id, out var hashSet))
                    {
                        hashSet = new HashSet<long>(2);
                        instanceIdDict[mission.Id] = hashSet;
                    }
                    hashSet.Add(missionGraphStateData.InstanceId);

                    switch (missionGraphStateData.State)
                    {
                        case MissionState.Opened:
                        // A Deactived record goes back to openedMissions, the same place
                        // DeactiveMission puts such an instance.
                        case MissionState.Deactived:
                            openedMissions.Add(mission.InstanceId, mission);
                            break;
                        case MissionState.Actived:
                            activedMissions.Add(mission.InstanceId, mission);
                            break;
                    }

                    mission.Init();
                    restoreList.Add((mission, mission_PO));
                }
                catch (Exception e)
                {
                    Log.MLogger.LogException(e);
                }
            }
            for (int i = 0; i < restoreList.Count; i++)
            {
                try
                {
                    var (mission, missionPO) = restoreList[i];
                    mission.ReadFromArchive(missionPO);
                }
                catch (Exception e)
                {
                    Log.MLogger.LogException(e);
                }
            }

            // 添加新的任务
            AddNewUnquieMissions();

            // 处理各个存档阶段的升级问题
            MissionUpgrade();
        }

        /// <summary>
        /// Opens each configured id that is neither completed nor live; this runs after restore, so
        /// instances read back from the archive count as live. Each id has its own try.
        /// </summary>
        private void AddNewUnquieMissions()
        {
            if (missionModuleConfig.NewUnqiueMissionIds == null)
            {
                return;
            }

            for (int i = 0; i < missionModuleConfig.NewUnqiueMissionIds.Length; i++)
            {
                try
                {
                    long missionId = missionModuleConfig.NewUnqiueMissionIds[i];

                    // 已经完成的任务不再开启
                    if (IsCompletedMission(missionId))
                    {
                        continue;
                    }

                    // 已经开启的任务不重复开启
                    if (IsOpenedOrActivedMissionById(missionId))
                    {
                        continue;
                    }

                    OpenGraphMission(missionId);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Runs every non-null upgrade in array order, each in its own try so a failing one doesn't
        /// stop the rest.
        /// </summary>
        private void MissionUpgrade()
        {
            if (missionModuleConfig.MissionUpgrades == null)
            {
                return ;
            }

            for (int i = 0; i < missionModuleConfig.MissionUpgrades.Length; i++)
            {
                IMissionUpgrade upgrade = missionModuleConfig.MissionUpgrades[i];
                if (upgrade != null) 
                {
                    try
                    {
                        upgrade.Upgrade();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        // 这两个字段的存在是因为任务模块可以存档，但是配置文件存在更新
        // 导致本来承接任务模块数据的这一部分需要做一些替代
        private HashSet<long> obsoleteMissionIds = new HashSet<long>();
        /// <summary>
        /// Mission ids, not instance ids, of closed missions; filled from the archive and by
        /// CloseMission, and not cleared on unload.
        /// </summary>
        private HashSet<long> completedMissionIds = new HashSet<long>();
        /// <summary>
        /// Old mission id to its replacement, applied once when opening and when restoring a save.
        /// </summary>
        private Dictionary<long, MissionReplacementItem> missionReplacementItems = new Dictionary<long, MissionReplacementItem>();
        /// <summary>
        /// Mission id to graph asset path, filled from config.
        /// </summary>
        private Dictionary<long, string> missionGraphPathDict = new Dictionary<long, string>();
        /// <summary>
        /// 目前单个任务可以开启多次，获得多个实例
        /// </summary>
        private Dictionary<long, HashSet<long>> instanceIdDict = new Dictionary<long, HashSet<long>>();
        /// <summary>
        /// Templates loaded by mission id; opened instances are copies of these.
        /// </summary>
        private Dictionary<long, MissionGrph> loadedMissionGraph = new Dictionary<long, MissionGrph>();
        /// <summary>
        /// Instance id to instance, for Opened and Deactived states.
        /// </summary>
        private Dictionary<long, IMission> openedMissions = new Dictionary<long, IMission>();
        /// <summary>
        /// Instance id to instance, for the Actived state only.
        /// </summary>
        private Dictionary<long, IMission> activedMissions = new Dictionary<long, IMission>();
    }
}
