/*
 * Manages one role in an event circle as a fixed set of slot agents, each holding at most one
 * recruited character. InltActor builds the slots and lets the locator place actorPoint. Update
 * then periodically searches around actorPoint, fills free slots through TryAddActor, refreshes
 * each agent's state, sets AllinPosition and releases blocked agents. Real recruits are recorded
 * in the EventCircleModule blacklist, and later searches skip a recorded character when its owner
 * is in the same circle or has equal or higher priority. The locator classes at the end move
 * actorPoint onto interactive furniture slots.
 */
using EventCircle;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

namespace ActorFinder
{
    [OdinSerializeFlag]
    public class Actor : I_HavePriority, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Not serialized, so it must be assigned at runtime before TryAddActor or RelaseAgent
        /// runs, and before Priority is read without an override, since those read it without a
        /// null check.
        /// </summary>
        [NonSerialized]
        public EventCircleInstanceV2 currentEventCircle;//当前事件圈
        [I18nText]
        public string actornName;//角色名字
        [UniqueId]
        public string actornNameI18n;
        /// <summary>
        /// When true, Update never searches, so slots are filled only by direct TryAddActor calls.
        /// </summary>
        public bool canNotFind;
        /// <summary>
        /// Used only by the nearby search in FindActor; when no Condition is set, that search
        /// instead rejects characters with no Job or whose Job is a Cat.
        /// </summary>
        public ConditionSelecter condition;//角色要求
        /// <summary>
        /// When true, FindActor also skips candidates with no current behaviour, or whose behaviour
        /// priority is at least this actor's Priority.
        /// </summary>
        public bool priorityNeeded;//是否需要角色优先级
        /// <summary>
        /// x is the number of waiting agents needed for AllinPosition, and y is the number of slots
        /// and the count at which searching stops. With (2,3), three agents exist and AllinPosition
        /// turns true once two of them are waiting.
        /// </summary>
        public Vector2Int minMaxCount = new Vector2Int(1,1);//角色数量
        /// <summary>
        /// Search extent around actorPoint, used only when actorFindConfig is null.
        /// </summary>
        public Vector3 FindRange;
        /// <summary>
        /// When set, its GetActorList supplies up to minMaxCount.y candidates around actorPoint,
        /// and the condition and Job filters are not applied.
        /// </summary>
        public I_ActorFindConfig actorFindConfig;
        /// <summary>
        /// When true, both priority getters return overwridePriority instead of their fallback.
        /// </summary>
        public bool IsOverwridePriority;
        public float overwridePriority;
        /// <summary>
        /// Centre of every candidate search; a locator may move it onto a furniture slot.
        /// </summary>
        public Transform actorPoint;
        /// <summary>
        /// Optional; Locate does nothing when it is null.
        /// </summary>
        public ActorLocator locator;
        public ActorLayout layout;//角色位置
        public ActorLayout overwrideLayout;//覆盖角色位置
        /// <summary>
        /// Returns overwrideLayout when one is set, otherwise layout.
        /// </summary>
        public ActorLayout getLayout
        {
            get {
                if (overwrideLayout != null)
                {
                    return overwrideLayout;
                }
                else
                {
                    return layout;
                }
            }
        }//获取角色位置

        /// <summary>
        /// Without an override, this reads the current event circle's priority on each access.
        /// </summary>
        public float Priority
        {
            get {
                if (IsOverwridePriority)
                {
                    return overwridePriority;
                }
                else
                {
                    return currentEventCircle.priority;
                }
            }
        }

        /// <summary>
        /// The explicit interface getter falls back to 0 rather than to the circle priority. Its
        /// setter writes overwridePriority but leaves IsOverwridePriority unchanged, so a set value
        /// is only read back once the flag is true.
        /// </summary>
        float I_HavePriority.priority
        {
            get {
                if (IsOverwridePriority)
                {
                    return overwridePriority;
                }
                else
                {
                    return 0;
                }
            }
            set { overwridePriority = value; }
        }

        /// <summary>
        /// One above Priority. TryAddActor rejects a real recruit whose current behaviour priority
        /// is at least this value, so with Priority 5 a behaviour at 6 blocks recruiting and one at
        /// 5.5 does not.
        /// </summary>
        public float behaviourPriority => Priority + 1;

        /// <summary>
        /// For non-fake recruits, forces isDio to true while they hold a slot; the previous value
        /// is kept in the agent's tempIsDio and written back by RelaseAgent.
        /// </summary>
        public bool forceSetDio;
        public CharacterPreview[] preview;//角色预览

        /// <summary>
        /// Old Guid form of recruitBehaviourId, kept hidden so OnAfterDeserialize can convert
        /// existing data.
        /// </summary>
        [Obsolete("废弃")]
        [HideInInspector, SerializeField]
        private Guid recruitBehaviour;
        /// <summary>
        /// Old Guid form of waiteBehaviourId, read only by OnAfterDeserialize.
        /// </summary>
        [Obsolete("废弃")]
        [HideInInspector, SerializeField]
        private Guid waiteBehaviour;
        [ProjectSchoolNs.CharacterNs.CharacterBehaviourSelecter]
        public long recruitBehaviourId;//招募行为
        [ProjectSchoolNs.CharacterNs.CharacterBehaviourSelecter]
        public long waiteBehaviourId;//等待行为
        /// <summary>
        /// Recomputed on every Update from the count of waiting agents; RelaseAllAgent clears it.
        /// </summary>
        [NonSerialized]
        public bool AllinPosition;//是否所有角色都在位置上
        /// <summary>
        /// One agent per slot, created with its index by GenAgentList. It stays null until then, so
        /// TryAddActor, Update and the release methods need GenAgentList to have run first.
        /// </summary>
        [NonSerialized] public List<ActorCharacterAgent> agentList;
        /// <summary>
        /// Maps each real recruit to the agent holding it. Fake-actor recruits are never entered,
        /// and RelaseAgent removes entries.
        /// </summary>
        [NonSerialized] public Dictionary<CharacterEntity, ActorCharacterAgent> agentCharacterList;
        /// <summary>
        /// A random colour chosen separately for each instance when it is constructed.
        /// </summary>
        public Color keyColor = new Color(UnityEngine.Random.Range(0f,1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));

        /// <summary>
        /// Number of occupied slots. The single-argument TryAddActor and UpdateCharacterCount
        /// recount it from the slots, and RelaseAgent decrements it.
        /// </summary>
        public int characterCount
        {
            get;private set;
        }

        [NonSerialized, HideInInspector]
        public Action<Actor, CharacterEntity> OnActorAdd;

        [NonSerialized, HideInInspector]
        public Action<Actor, CharacterEntity> OnActorLeave;
        /// <summary>
        /// Call before recruiting. It replaces any existing agents and the character map with
        /// minMaxCount.y fresh empty slots, so recruits held by the old agents are no longer
        /// tracked.
        /// </summary>
        public void GenAgentList()
        {
            agentList = new List<ActorCharacterAgent>();
            agentCharacterList = new Dictionary<CharacterEntity, ActorCharacterAgent>();
            for(int i = 0; i < minMaxCount.y; i++)
            {
                agentList.Add(new ActorCharacterAgent(this, i));
            }
        }

        /// <summary>
        /// Builds fresh slots and, if there is a layout, points it at the given circle and this
        /// actor. It then lets the locator place actorPoint before any search uses it.
        /// </summary>
        public void InltActor(EventCircleInstanceV2 currentEventCircle)
        {
            GenAgentList();
            if(layout!=null)
            {
                layout.circle = currentEventCircle;
                layout.curentActor = this;
            }
            Locate();
        }

        public void Locate()
        {
            locator?.Locate(this);
        }

        /// <summary>
        /// Puts the character in the first empty slot and, in the same pass, recounts occupied
        /// slots into characterCount. With slots [A, empty, empty], adding B fills slot 1, sets
        /// characterCount to 2 and returns true. It returns false for null, for a real recruit
        /// whose behaviour priority is too high, or when every slot is full.
        /// </summary>
        public bool TryAddActor(CharacterEntity character)
        {
            if (character==null)
            {
                return false;
            }
            // Fake-actor circles skip the priority check and the blacklist, circle, map and Dio
            // bookkeeping, but still fill the slot and raise OnActorAdd.
            if(!currentEventCircle.useFakeActor)
            {
                if (character.currentBehaviour?.Priority >= behaviourPriority)
                {
                    return false;
                }
            }

            if (agentCharacterList == null)
            {
                agentCharacterList = new Dictionary<CharacterEntity, ActorCharacterAgent>();
            }
            var result = false;

            characterCount = 0;
            for (int i = 0; i < agentList.Count; i++)
            {
                // Once result is true, later empty slots cannot also take the character, while the
                // loop keeps counting occupied slots.
                if (!result && agentList[i].Character == null)
                {
                    agentList[i].Character = character;
                    agentList[i].RecruitActor();

                    if (!currentEventCircle.useFakeActor)
                    {
                        agentList[i].CheckState();

                        if (Module<EventCircleModule>.Instance != null)
                        {
                            // Records this actor as the character's owner so that other actors'
                            // FindActor calls can compare priorities.
                            Module<EventCircleModule>.Instance.blackList[character] = this;
                        }
                        character.currentEventCircle = currentEventCircle;
                        if (agentCharacterList.ContainsKey(character))
                        {
                            continue;
                        }
                        agentCharacterList[character] = agentList[i];

                        if (forceSetDio)
                        {
                            agentList[i].tempIsDio = character.isDio;
                            character.isDio = true;
                        }
                    }

                    OnActorAdd?.Invoke(this, character);
                    result = true;
                }
                if (agentList[i].Character != null)
                {
                    characterCount++;
                }
            }
            return result;
        }

        /// <summary>
        /// Targets one slot and succeeds only when TryGetValue finds an agent at index whose slot
        /// is empty. characterCount is left unchanged here, and Dictionary.Add throws if the
        /// character is already mapped.
        /// </summary>
        public bool TryAddActor(CharacterEntity character,int index)
        {
            if (character == null)
            {
                return false;
            }
            if (!currentEventCircle.useFakeActor)
            {
                if (character.currentBehaviour?.Priority >= behaviourPriority)
                {
                    return false;
                }
            }

            if (agentCharacterList == null)
            {
                agentCharacterList = new Dictionary<CharacterEntity, ActorCharacterAgent>();
            }

            if (agentList.TryGetValue(index, out var agent) && agent.Character==null)
            {
                agent.Character = character;
                agent.RecruitActor();
                if (!currentEventCircle.useFakeActor)
                {
                    agent.CheckState();

                    if (Module<EventCircleModule>.Instance != null)
                    {
                        Module<EventCircleModule>.Instance.blackList[character] = this;
                    }
                    character.currentEventCircle = currentEventCircle;
                    agentCharacterList.Add(character, agent);

                    if (forceSetDio)
                    {
                        agent.tempIsDio = character.isDio;
                        character.isDio = true;
                    }
                }

                OnActorAdd?.Invoke(this, character);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gathers candidates either from actorFindConfig or from a nearby search, filters them,
        /// and recruits them one at a time until characterCount reaches minMaxCount.y. A failed
        /// TryAddActor is ignored and the loop moves on to the next candidate.
        /// </summary>
        public void FindActor()
        {
            HashSet<CharacterEntity> characters = new HashSet<CharacterEntity>();

            if (actorFindConfig != null)
            {
                characters = actorFindConfig.GetActorList(minMaxCount.y, actorPoint.position);

                foreach (var character in characters)
                {
                    if (Module<EventCircleModule>.Instance!=null)
                    {
                        if (Module<EventCircleModule>.Instance.blackList.TryGetValue(character, out var other))
                        {
                            // With our Priority at 5 and the owner's at 3, the character can be
                            // taken; with the owner's at 5, it cannot.
                            if (currentEventCircle == other.currentEventCircle || this.Priority <= other.Priority)
                            {
                                continue; // 如果已在同一事件圈或其他角色优先级更高，跳过
                            }
                        }
                    }

                    if (this.priorityNeeded)
                    {
                        if (character.currentBehaviour == null || character.currentBehaviour.Priority >= this.Priority)
                        {
                            continue; // 如果角色优先级不低于当前角色，跳过
                        }
                    }

                    TryAddActor(character); // 将角色添加到当前角色的agent列表中
                    if (characterCount >= minMaxCount.y)
                    {
                        break; // 如果当前角色已满，跳出循环
                    }
                }
            }
            else
            {
                // Fills the set in place from a search around actorPoint using FindRange.
                Module<CharacterModule>.Instance.GetNearbyCharacter(actorPoint.position, FindRange, characters, -1);

                foreach (var character in characters)
                {
                    if (Module<EventCircleModule>.Instance.blackList.TryGetValue(character, out var other))
                    {
                        if (currentEventCircle == other.currentEventCircle || this.Priority <= other.Priority)
                        {
                            continue; // 如果已在同一事件圈或其他角色优先级更高，跳过
                        }
                    }

                    // With no Condition configured, only characters that have a Job other than Cat
                    // are eligible.
                    if (condition.Condition == null && (character.Job == null || character.Job is Cat))
                    {
                        continue; // 如果没有条件且角色没有职业或是猫，跳过
                    }

                    if (condition.Condition != null && !condition.Condition.CheckCondition(character).Item1)
                    {
                        continue; // 如果角色不符合条件，跳过
                    }

                    if (this.priorityNeeded)
                    { 
                        if (    character.currentBehaviour == null 
                            ||  character.currentBehaviour.Priority >= this.Priority)
                        {
                            continue; // 如果角色优先级不低于当前角色，跳过
                        }
                    
                    }

                    TryAddActor(character); // 将角色添加到当前角色的agent列表中
                    if (characterCount >= minMaxCount.y)
                    {
                        break; // 如果当前角色已满，跳出循环
                    }
                }
            }
        }

        public void ForceSetActorOK()
        {
            foreach (var agent in agentList)
            {
                agent.ForceSetActorAgentOK();
            }
        }
        /// <summary>
        /// Game time since the last search. It keeps growing while the actor is full, so a freed
        /// slot is searched for on the next Update.
        /// </summary>
        private float recruitingcoolDown = 0;

        /// <summary>
        /// Runs three steps in order: the periodic search, the agent state refresh with the waiting
        /// count, and then release of blocked agents.
        /// </summary>
        public void Update()
        {
            recruitingcoolDown += Module<TimeModule>.Instance.GameDeltaTime;
            if (!canNotFind)
            {
                // Searches at most once per two seconds of game time, and only while a slot is
                // free.
                if (recruitingcoolDown > 2 && characterCount < minMaxCount.y)
                {
                    FindActor();
                    recruitingcoolDown = 0;
                }
            }
            var waitingcout = 0;
            for (int i = agentList.Count - 1; i >= 0; i--)
            {
                agentList[i].CheckState();
                if (agentList[i].state==ActorCharacterAgentState.waiting)
                {
                    waitingcout++;
                }
            }
            // With minMaxCount.x at 2, two waiting agents make this true; an x of 0 makes it true
            // with no one in place.
            AllinPosition = waitingcout >= minMaxCount.x;
            // Releasing in a separate pass after the count keeps AllinPosition based on the states
            // just refreshed.
            for (int i = agentList.Count - 1; i >= 0; i--)
            {
                if (agentList[i].state == ActorCharacterAgentState.block)
                {
                    RelaseAgent(agentList[i]);
                }
            }
        }

        /// <summary>
        /// Undoes a recruitment. It restores the saved isDio for real recruits, drops the map
        /// entry, releases the agent, lowers characterCount and raises OnActorLeave. An empty slot
        /// is a no-op.
        /// </summary>
        public void RelaseAgent(ActorCharacterAgent agent)
        {
            CharacterEntity character = agent.Character;
            if (character == null)
            {
                return;
            }

            if (!currentEventCircle.useFakeActor)
            {
                if (forceSetDio)
                {
                    character.isDio = agent.tempIsDio;
                }
            }

            if (character != null)
            {
                agentCharacterList.Remove(character);
                agent.Relase();

                characterCount--;
                OnActorLeave?.Invoke(this, character);
            }
        }

        /// <summary>
        /// Releases every slot, iterating backwards, and clears AllinPosition.
        /// </summary>
        public void RelaseAllAgent()
        {
            for (int i = agentList.Count - 1; i >= 0; i--)
            {
                RelaseAgent(agentList[i]);
            }
            AllinPosition = false;
        }

        /// <summary>
        /// Teardown only releases all agents; the agent list itself is kept.
        /// </summary>
        public void DestroyActor()
        {
            RelaseAllAgent();
        }
        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Migrates the old Guid fields. Each id is filled from its Guid only while the id is still
        /// 0 and the Guid is not empty, so an id that is already set is never overwritten.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (recruitBehaviourId == 0)
            {
                if (recruitBehaviour != Guid.Empty)
                {
                    recruitBehaviourId = recruitBehaviour.ConvertGuid2Int64();
                }
            }
            if (waiteBehaviourId == 0)
            {
                if (waiteBehaviour != Guid.Empty)
                {
                    waiteBehaviourId = waiteBehaviour.ConvertGuid2Int64();
                }
            }
        }

        /// <summary>
        /// Recounts occupied slots from scratch; the count is 0 when no slots have been built.
        /// </summary>
        public void UpdateCharacterCount()
        {
            characterCount = 0;
            if (agentList ==null)
            {
                return;
            }
            var count = 0;
            for (int i = agentList.Count - 1;i>=0; i--)
            {
                if (agentList[i].Character != null)
                {
                    count++;
                }
            }
            characterCount = count;
        }
    }

    /// <summary>
    /// Strategy for placing an actor's actorPoint; Actor.Locate calls it.
    /// </summary>
    [OdinSerializeFlag]
    public abstract class ActorLocator
    {
        public abstract void Locate(Actor actor);
    }

    [OdinSerializeFlag]
    public class InteractiveSlotLocator: ActorLocator
    {
        public InteractiveSlotSelector type;
        public int id;
        /// <summary>
        /// Snaps actorPoint onto slot number id of the chosen furniture type in the circle's place.
        /// It leaves actorPoint unchanged when there is no circle, no furniture map or entry for
        /// the type, or fewer than id + 1 slots.
        /// </summary>
        public override void Locate(Actor actor)
        {
            var circle = actor.currentEventCircle;
            if (circle && circle.place?.furnitures != null && circle.place.furnitures.TryGetValue(type, out InteractiveSlot[] slots) && slots.Length > id)
            {
                actor.actorPoint.SetPositionAndRotation(slots[id].transform.position, slots[id].transform.rotation);
            }
        }
    }

    [OdinSerializeFlag]
    public class FindInteractiveSlotLocator : ActorLocator
    {
        public InteractiveSlotSelector type;
        public float range = 2;
        /// <summary>
        /// Looks for a slot of the given type within range of actorPoint's current position and
        /// moves actorPoint onto it. Nothing changes when the circle is missing or no slot is
        /// found.
        /// </summary>
        public override void Locate(Actor actor)
        {
            if (!actor.currentEventCircle)
            {
                return;
            }                
            InteractiveSlot interactiveSlot = Module<MapModule>.Instance.MapFurnitureSubModule.FindInteractiveSlotByTypeAndPos(type,actor.actorPoint.position,range);
            if (interactiveSlot != default)
            {
                actor.actorPoint.SetPositionAndRotation(interactiveSlot.transform.position, interactiveSlot.transform.rotation);
            }
        }
    }
}
