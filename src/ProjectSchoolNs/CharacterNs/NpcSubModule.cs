/*
 * Drives NPC schedules. RegisterNpc adds each NPC to a list and to a map keyed by its entity. On
 * archive load and on every real-time-second change, Tick walks the map and evaluates each NPC's
 * base schedule for that one entity. Schedule instances are cached per Schedule asset. Listeners
 * are added in OnStart and removed in OnStop, and OnUnload clears the list, the map and the
 * scratch array but not the schedule cache.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// NPC，学校和组织的运营管理靠npc的操作衍生
    /// </summary>
    public class NpcSubModule : CharacterSubModule
    {
        /// <summary>
        /// This single-slot scratch array is reused on every tick to pass one entity to
        /// EvaluateScheduleFromOrganization without allocating a new array.
        /// </summary>
        private CharacterEntity[] tmpCharacterEntity = new CharacterEntity[1];

        private List<CharacterEntity> npcCharacterEntities = new List<CharacterEntity>();
        public List<CharacterEntity> NpcCharacterEntities => npcCharacterEntities;
        private Dictionary<CharacterEntity, NPC> npcMaps = new Dictionary<CharacterEntity, NPC>();

        private Dictionary<Schedule, ScheduleInstance> scheduleInstances =
            new Dictionary<Schedule, ScheduleInstance>();

        protected override void OnUnload()
        {
            base.OnUnload();
            // Clearing the slot drops the reference to the last ticked entity.
            tmpCharacterEntity[0] = null;
            npcCharacterEntities.Clear();
            npcMaps.Clear();
        }

        protected override void OnStart()
        {
            base.OnStart();
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnArchiveLoaded;
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
        }

        private void OnArchiveLoaded()
        {
            // Exceptions are caught and logged here, so they do not propagate into the loading
            // manager's event invocation.
            try
            {
                // After a load, this ticks once at the current real-time second with
                // checkStartTick false.
                Tick(Module<TimeModule>.Instance.RealTimeSecond, false);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            try
            {
                // Only the new second is used, so skipped seconds are not replayed one by one.
                Tick(cur, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnStop()
        {
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= OnArchiveLoaded;
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            base.OnStop();
        }
        private void Tick(int tickCount, bool checkStartTick)
        {
            //如果有点名的话就跳过
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider != null) return;
            foreach (var (characterEntity, npc) in npcMaps)
            {
                var npcSchedule = npc.BaseSchedule;
                if (npcSchedule != null)
                {
                    //补充时间过了但是动画没过的的日程
                    //当时间变化或者Npc正在移动导致日程动画没过时才进行Evaluate，优化无效Evaluate
                    bool _checkStartTick = checkStartTick || characterEntity.characterBehaviourGroup.Count > 0;
                    npcSchedule.EvaluateEvent(tickCount, checkStartTicks: _checkStartTick);
                    // The entity goes in the scratch slot, so each NPC's schedule is evaluated
                    // against that NPC alone.
                    tmpCharacterEntity[0] = characterEntity;
                    npcSchedule.EvaluateScheduleFromOrganization(tickCount, tmpCharacterEntity,
                        checkStartTicks: _checkStartTick);
                }
            }
        }

        /// <summary>
        /// Registering the same entity twice overwrites the map entry but adds a second list entry.
        /// </summary>
        public void RegisterNpc(CharacterEntity characterEntity, NPC npc)
        {
            npcCharacterEntities.Add(characterEntity);
            npcMaps[characterEntity] = npc;
        }

        public void UnregisterNpc(CharacterEntity characterEntity, NPC npc)
        {
            // List.Remove removes only the first match, so a duplicated list entry would remain.
            npcCharacterEntities.Remove(characterEntity);
            npcMaps.Remove(characterEntity);
        }

        /// <summary>
        /// Returns null when npcSchedule tests false. Otherwise it creates one instance per
        /// schedule asset on the first request and returns that same instance afterwards.
        /// </summary>
        public ScheduleInstance GetSchedule(Schedule npcSchedule)
        {
            if (!npcSchedule) return null;
            if (!scheduleInstances.TryGetValue(npcSchedule, out var schedule))
            {
                schedule = new ScheduleInstance(npcSchedule);
                scheduleInstances[npcSchedule] = schedule;
            }

            return schedule;
        }

        protected override void OnLoadCharacterEntities(ArchiveContext archiveContext,
            IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnLoadCharacterEntities(archiveContext, characterEntities);
            // Only entities already present in npcMaps when this runs get the NPC profession as
            // their job and are flagged isDio. All other entities are left as loaded.
            foreach (var (_, characterEntity) in characterEntities)
            {
                if (npcMaps.TryGetValue(characterEntity, out var npcProfession))
                {
                    characterEntity.SetJob(npcProfession);
                    characterEntity.isDio = true;
                }
            }
        }

        protected override void OnSaveCharacterEntities(ArchiveContext archiveContext,
            IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnSaveCharacterEntities(archiveContext, characterEntities);
        }
    }
}
