/*
 * Owns character behaviour graphs. On load it indexes behaviour references by id and by name,
 * along with per-job basic configs, and it lazily builds one BehaviourPoolV3 per behaviour id the
 * first time that id is requested. TakeBehaviour hands out configured instances; ReturnBehaviour
 * shuts them down at once but defers putting them back into their pool until the next Update. Each
 * frame, OnUpdate advances every eligible character's behaviours, and a five-minute game-time
 * event re-sorts them; both are skipped while the logic lock is held.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.TimeNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using CharacterBehaviour;
using MemoryLink = CharacterBehaviour.MemoryLink;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterBehaviourSubModule : CharacterSubModule, IUpdatable
    {
        private Dictionary<CharacterJobType, JobBasicBehaviourConfig> jobBasicBehaviourConfigs =
            new Dictionary<CharacterJobType, JobBasicBehaviourConfig>();

        private Dictionary<long, CharacterBehaviourReference> characterBehaviourItemConfigs =
            new Dictionary<long, CharacterBehaviourReference>();

        private Dictionary<string, long> behaviourNameIdMap =
            new Dictionary<string, long>();

        /// <summary>
        /// Pool per behaviour id. A null value is a cached miss (unknown id or unloadable asset),
        /// so later requests for that id fail without another lookup or load.
        /// </summary>
        private Dictionary<long, BehaviourPoolV3> behaviourPool2s = new Dictionary<long, BehaviourPoolV3>();
        /// <summary>
        /// Holds instances that were returned but not yet recycled; the set both defers recycling
        /// to Update and makes repeated returns of one instance shut it down only once.
        /// </summary>
        private HashSet<CharacterBehaviourInstance> lateToRecycle = new HashSet<CharacterBehaviourInstance>(128);

        private LogicLock logicLock = new LogicLock();
        public LogicLock LogicLock => logicLock;

        protected override void OnLoad()
        {
            base.OnLoad();
            var config = GetConfig<CharacterModuleConfig>();
            // Indexer assignment means a later entry with the same Id or Name overwrites an
            // earlier one.
            foreach (var item in config.CharacterBehaviourItemConfigs)
            {
                characterBehaviourItemConfigs[item.Id] = item;
                behaviourNameIdMap[item.Name] = item.Id;
            }

            if (config.JobBasicBehaviourConfigs != null)
                foreach (var item in config.JobBasicBehaviourConfigs)
                {
                    jobBasicBehaviourConfigs[item.JobType] = item;
                }
        }

        protected override void OnUnload()
        {
            characterBehaviourItemConfigs.Clear();
            behaviourNameIdMap.Clear();

            foreach (var (id, behaviourPool) in behaviourPool2s)
            {
                behaviourPool.Clear();
            }

            behaviourPool2s.Clear();
            base.OnUnload();
        }

        protected override void OnStart()
        {
            base.OnStart();
            FrameworkNs.Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(SmallTickCharacter);
        }

        protected override void OnStop()
        {
            FrameworkNs.Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(SmallTickCharacter);
            base.OnStop();
        }

        /// <summary>
        /// Drops every pool and cached miss, so the next request for any id rebuilds its pool;
        /// queued instances whose id has no pool when Update runs are then dropped instead of
        /// recycled.
        /// </summary>
        public void ClearAllBehaviours()
        {
            behaviourPool2s.Clear();
        }

        public bool TryGetJobBehaviourConfig(CharacterJobType characterJobType,
            out JobBasicBehaviourConfig jobBasicBehaviourConfig)
        {
            return jobBasicBehaviourConfigs.TryGetValue(characterJobType, out jobBasicBehaviourConfig);
        }

        public void LockLogicUpdate(object locker)
        {
            logicLock.Lock(locker);
        }

        public void UnlockLogicUpdate(object locker)
        {
            logicLock.Unlock(locker);
        }

        public bool IsValidBehaviour(long id)
        {
            return characterBehaviourItemConfigs.ContainsKey(id);
        }

        public bool IsUniqueBehaviour(long id)
        {
            return characterBehaviourItemConfigs.TryGetValue(id, out var item) && item.IsUnique;
        }

        public bool TryGetBehaviourId(string name, out long id)
        {
            return behaviourNameIdMap.TryGetValue(name, out id);
        }

        public bool TryGetBehaviourNameById(long id, out string name)
        {
            if (characterBehaviourItemConfigs.TryGetValue(id, out var item))
            {
                name = item.Name;
                return true;
            }

            name = string.Empty;
            return false;
        }

        public bool TryGetBehaviourNameByGuid(Guid guid, out string name)
        {
            // The Guid is converted with ConvertGuid2Int64 and looked up in the same id table, so
            // this only finds entries whose Id equals that conversion.
            var id = guid.ConvertGuid2Int64();
            if (characterBehaviourItemConfigs.TryGetValue(id, out var item))
            {
                name = item.Name;
                return true;
            }

            name = string.Empty;
            return false;
        }

        /// <summary>
        /// May create the pool as a side effect, since TryGetBehaviourPool loads the template on
        /// first request.
        /// </summary>
        public bool TryGetBehaviourTemplate(long id, out CharacterBehaviourGroupV2 characterBehaviourGroupV2)
        {
            if (TryGetBehaviourPool(id, out var behaviourPool))
            {
                characterBehaviourGroupV2 = behaviourPool.Template;
                return true;
            }

            characterBehaviourGroupV2 = null;
            return false;
        }

        /// <summary>
        /// Returns null when no pool can be built for id. Memory links and priority are written
        /// before Setup is called.
        /// </summary>
        public CharacterBehaviourInstance TakeBehaviour(long id, CharacterEntity character,
            IReadOnlyList<MemoryLink> memoryLink = null, float staticDeadLine = -1, float setPriority = -1)
        {
            if (!TryGetBehaviourPool(id, out var behaviourPool2))
            {
                return null;
            }

            var instance = behaviourPool2.TakeOne();
            instance.SetCharacterEntity(character);
            if (memoryLink != null)
            {
                foreach (var memory in memoryLink)
                {
                    instance.SetMemoryValue(memory.key, memory.memory);
                }
            }

            // Priority order: an explicit setPriority other than -1 wins; otherwise a random value
            // in the graph's randomInitialPriorityRange if that vector is non-zero; otherwise the
            // template's priority. For example, setPriority -1 with range (2, 5) gives a value
            // between 2 and 5, while range (0, 0) falls through to the template.
            if (setPriority != -1)
            {
                instance.Priority = setPriority;
            }
            else if (instance.Graph.randomInitialPriorityRange.magnitude > 0)
            {
                instance.Priority = UnityEngine.Random.Range(instance.Graph.randomInitialPriorityRange.x,
                    instance.Graph.randomInitialPriorityRange.y);
            }
            else
            {
                instance.Priority = behaviourPool2.Template.priority;
            }

            instance.Setup();
            return instance;
        }

        /// <summary>
        /// Returns false both for unknown ids and for assets that fail to load, caching null in
        /// either case. New pools are prewarmed with 3 instances.
        /// </summary>
        public bool TryGetBehaviourPool(long id, out BehaviourPoolV3 behaviourPool)
        {
            if (behaviourPool2s.TryGetValue(id, out behaviourPool))
            {
                return behaviourPool != null;
            }

            if (!characterBehaviourItemConfigs.TryGetValue(id, out var config))
            {
                behaviourPool2s[id] = null;
                return false;
            }

            var template = Framework.AssetMgr.LoadAsset<CharacterBehaviourGroupV2>(config.Path);
            if (template == null)
            {
                behaviourPool2s[id] = null;
                return false;
            }

            var pool = new BehaviourPoolV3(template, 3);
            behaviourPool2s[id] = behaviourPool = pool;
            return true;
        }

        /// <summary>
        /// Accepts only CharacterBehaviourInstance; other graph behaviours are ignored.
        /// </summary>
        public void ReturnBehaviour(ICharacterBehaviourGraphBehaviour target)
        {
            if (target is not CharacterBehaviourInstance characterBehaviourInstance)
                return;

            // Add returns false for an instance already queued, so Shutdown runs once per return
            // cycle; the recycling itself waits until Update.
            if (lateToRecycle.Add(characterBehaviourInstance))
            {
                characterBehaviourInstance.Shutdown();
            }
        }

        public void ReturnBehaviour(CharacterBehaviourInstance target)
        {
            if (target == null)
                return;

            if (lateToRecycle.Add(target))
            {
                target.Shutdown();
            }
        }

        //每五分钟小周期的刷新
        private void SmallTickCharacter()
        {
            // Re-sorting is skipped while logic updates are locked or while TimeModule reports
            // rest.
            if (logicLock.IsLocked)
            {
                return;
            }

            if (FrameworkNs.Module<TimeModule>.Instance.IsRest)
            {
                return;
            }

            foreach (var entity in Owner.characterList)
            {
                entity.BehaviourSort();
            }
        }

        protected override void OnRemoveCharacterEntity(CharacterEntity entity)
        {
            base.OnRemoveCharacterEntity(entity);
            entity.ClearAllBehaviour();
        }

        public void AddGroupAll(int cid, [CharacterBehaviourSelecter] long behaviourId)
        {
            foreach (var characterEntity in Owner.characterList)
            {
                characterEntity.AddBehaviourGroupById(behaviourId);
            }
        }

        /// <summary>
        /// cid is used as an index into characterList, not looked up as an id, so it must be within
        /// range.
        /// </summary>
        public void AddGroup(int cid, [CharacterBehaviourSelecter] long behaviourId)
        {
            Owner.characterList[cid].AddBehaviourGroupById(behaviourId);
        }

        private void UpdateLogic()
        {
            if (logicLock.IsLocked)
            {
                return;
            }

            if (!FrameworkNs.Module<MapModule>.Instance.MapIsLoaded)
            {
                return;
            }

            float delta = FrameworkNs.Module<TimeModule>.Instance.GameDeltaTime;
            bool pauseState = FrameworkNs.Module<TimeModule>.Instance.IsTimePause;


            // Walking from the last index means a character removed from the list during its own
            // update does not shift the ones still to be visited.
            for (int i = Owner.characterList.Count - 1; i >= 0; i--)
            {
                CharacterEntity character = Owner.characterList[i];
                // While game time is paused, only characters flagged isDio keep updating; sleeping
                // characters are skipped either way.
                if (pauseState && !character.isDio)
                {
                    continue;
                }

                if (character.IsSleep)
                {
                    continue;
                }

                character.UpdateBehaviour(delta, UnityEngine.Time.unscaledDeltaTime);
            }
        }

        void IUpdatable.OnUpdate(float dt)
        {
            UpdateLogic();
        }

        /// <summary>
        /// Flushes the returns queued by ReturnBehaviour: each instance goes back to the pool
        /// matching its Id, then the queue is emptied, so instances with no pool for their Id are
        /// simply dropped.
        /// </summary>
        public void Update()
        {
            if (lateToRecycle.Count <= 0)
            {
                return;
            }

            foreach (var characterBehaviourInstance in lateToRecycle)
            {
                if (behaviourPool2s.TryGetValue(characterBehaviourInstance.Id, out var behaviourPool))
                {
                    behaviourPool.Recycle(characterBehaviourInstance);
                }
            }

            lateToRecycle.Clear();
        }
    }
}
