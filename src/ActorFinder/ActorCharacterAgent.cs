/*
 * Finds or creates characters for an actor and keeps each one tied to a slot of that actor. Three
 * serializable configs return a character set in different ways: by a condition group across all
 * characters, by a condition among characters near a position, or by spawning masses characters.
 * ActorCharacterAgent joins one actor slot, chosen by index, to the character filling it. It works
 * out the slot's target point and facing, and pushes behaviour groups whose memory names the
 * actor. CheckState reads the character's current behaviour back into state. RecruitActor starts
 * the sequence, repeated CheckState calls move the agent from moving to waiting, and Relase undoes
 * the link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;
using FrameworkNs.PoolNs;

namespace ActorFinder
{
    /// <summary>
    /// 寻找演员的组件化参数
    /// </summary>
    [Serializable]
    public class FindActorByCondition : I_ActorFindConfig
    {
        public ConditionSelecter condition;
        public SuitableGroupType suitableGroupType;
        public Vector2Int defualtFindCountRange;
        public HashSet<CharacterEntity> GetActorList(int count = -1, Vector3 position = default)
        {
            if (count == -1)
            {
                // A count of -1 means draw one from the range; the integer Random.Range leaves out
                // the upper bound, so (2, 5) gives 2, 3 or 4, and equal ends give that value.
                count = UnityEngine.Random.Range(defualtFindCountRange.x, defualtFindCountRange.y);
            }
            else
            {
                count = count;
            }
            // This is an explicit cast, so a selected condition of any other non-null type throws
            // InvalidCastException.
            return CharacterFinder.FindCharacterHash(count, (CharacterConditionGroup)condition.Condition, suitableGroupType);
        }
    }
    [Serializable]
    public class FindActorByLocationAndCondition : I_ActorFindConfig
    {
        public Vector3 FindRange;
        public ConditionSelecter condition;
        public Vector2Int defualtFindCountRange;
        public HashSet<CharacterEntity> GetActorList(int count = -1, Vector3 position = default)
        {
            if (count == -1)
            {
                count = UnityEngine.Random.Range(defualtFindCountRange.x, defualtFindCountRange.y);
            }
            else
            {
                count = count;
            }
            var nearby = new HashSet<CharacterEntity>();
            // count is passed on to the module's nearby search; the filter below can keep fewer
            // characters than it returns.
            Module<CharacterModule>.Instance.GetNearbyCharacter(position, FindRange, nearby, count);
            var result = new HashSet<CharacterEntity>();
            foreach (var item in nearby)
            {
                // With no condition selected, a character is kept only if it has a Job that is not
                // a Cat; otherwise the first item of CheckCondition's tuple decides.
                if ((condition.Condition == null && item.Job != null && item.Job is not Cat) || (condition.Condition != null && (condition.Condition as I_Condition).CheckCondition(item).Item1))
                {
                    result.Add(item);
                }
            }
            return result;
        }
    }
    [Serializable]
    public class CreateMassesNPC : I_ActorFindConfig
    {
        public ProjectSchoolNs.CharacterNs.MassesNs.MassesConfig config;
        public Vector2Int defualtFindCountRange;
        public HashSet<CharacterEntity> GetActorList(int count = -1, Vector3 position = default)
        {
            if (count == -1)
            {
                count = UnityEngine.Random.Range(defualtFindCountRange.x, defualtFindCountRange.y);
            }
            else
            {
                count = count;
            }
            // The characters are created here rather than found; the returned set is built from
            // what AddMassesCharacter gives back, so any duplicates collapse.
            return new(Module<CharacterModule>.Instance.MassesSubModule.AddMassesCharacter(count, config, position));
        }
    }
    /// <summary>
    /// 演员和黑板提供的任务信息连接的接口
    /// </summary>
    [Serializable]
    public class ActorCharacterAgent : I_FollowableTarget
    {
        public Actor actor;
        public int index;
        public ActorCharacterAgentState state;
        CharacterEntity character;
        bool setFakeTarget;
        public Appearance Appearance;
        public Emote emote;
        public CharacterEntity Character
        {
            get => character;
            set
            {
                if (character == value) return;
                // The old character's proxy is cleared before switching, so it stops following
                // this agent.
                if (setFakeTarget && character != null)
                {
                    IHasFollowableProxy oldProxyHolder = character;
                    if (oldProxyHolder != null) oldProxyHolder.Proxy = null;
                }
                // The new character gets a fresh DefaultFollowableProxy around this agent only
                // while SetFakeTarget is on; assigning null leaves no proxy anywhere.
                character = value; if (setFakeTarget && character != null)
                {
                    IHasFollowableProxy newProxyHolder = character;
                    if (newProxyHolder != null) newProxyHolder.Proxy = new DefaultFollowableProxy(this);
                }
            }
        }

        public bool SetFakeTarget
        {
            get => setFakeTarget;
            set
            {
                if (setFakeTarget == value) return;
                setFakeTarget = value;
                // Toggling takes effect at once on the current character; with no character only
                // the flag changes, and the Character setter applies it later.
                IHasFollowableProxy proxyHolder = character;
                if (proxyHolder != null) proxyHolder.Proxy = setFakeTarget ? new DefaultFollowableProxy(this) : null;
            }
        }
        public Matrix4x4 AgentTransform
        {
            get
            {
                // With no actor this is the identity matrix (zero position, no rotation, unit
                // scale).
                if (actor == null) return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
                if (actor.getLayout == null)
                {
                    if (actor.actorPoint == null) return Matrix4x4.identity;
                    return actor.actorPoint.localToWorldMatrix;
                }
                else
                {
                    if (actor.actorPoint == null) return Matrix4x4.identity;
                    // The layout is given the character before the point is asked for; the Vector4
                    // point carries the position in xyz and the yaw in degrees in w.
                    actor.getLayout.character = Character;
                    var p = actor.getLayout.GetlocalPoint(index);
                    var matrix = Matrix4x4.TRS(p.ToVector3(), Quaternion.Euler(0, p.w, 0), Vector3.one);
                    // IsWorldPos points are used as they are. Other points are placed by
                    // actorPoint's position and rotation, ignoring its scale. For example, an
                    // actorPoint at (10,0,0) with a 90° yaw puts local (1,0,0) at world (10,0,-1).
                    if (actor.getLayout.IsWorldPos)
                    {
                        return matrix;
                    }
                    else
                    {
                        return Matrix4x4.TRS(actor.actorPoint.position, actor.actorPoint.rotation, Vector3.one) * matrix;
                    }
                }
            }
        }
        Vector3 _position;
        public bool tempIsDio;
        public bool useStaticTransform;
        public Vector3 StaticPosition;
        public float StaticRotation;
        public Vector4 Offset;
        public int animationKey;
        public float animationStartTime;
        public ActorCharacterAgent(Actor actor, int index)
        {
            this.actor = actor;
            this.index = index;
            this.state = ActorCharacterAgentState.empty;
        }
        public void RecruitActor()
        {
            Appearance = Character.CharacterInfo.Appearance;
            emote = Character.GetEmote();
            // Circles with fake actors still take the appearance and emote snapshot but push no
            // behaviour.
            if (actor.currentEventCircle.useFakeActor)
            {
                return;
            }
            // These links hand the behaviour its target point, slot index, facing, actor and event
            // circle. CheckState later matches "CurrentActor" against this actor and rewrites
            // TargetPoint and TargetDir.
            CharacterBehaviour.MemoryLink[] memoryLinks = new CharacterBehaviour.MemoryLink[]{
            new (position, "TargetPoint"),
            new (index, "ID"),
            new (rotationY, "TargetDir"),
            new (actor, "CurrentActor"),
            new (actor.currentEventCircle,"EventCircle"),
        };
            Character.AddBehaviourGroupById(actor.recruitBehaviourId, memoryLinks, -1, actor.behaviourPriority);
        }
        //动态位置
        public Vector3 position
        {
            get
            {
                if (useStaticTransform) return StaticPosition;
                // Offset's xyz is added in world space after the layout transform, and its w is
                // added to the yaw in rotationY; a static transform ignores both.
                return AgentTransform.GetPosition() + Offset.ToVector3();
            }
        }
        //动态朝向
        public float rotationY
        {
            get
            {
                if (useStaticTransform) return StaticRotation;
                return AgentTransform.rotation.eulerAngles.y + Offset.w;
            }
        }

        public void ActorWaitting()
        {
            CharacterBehaviour.MemoryLink[] memoryLinks = new CharacterBehaviour.MemoryLink[]{
            new (position, "TargetPoint"),
            new (index, "ID"),
            new (rotationY, "TargetDir"),
            new (actor, "CurrentActor"),
            new (actor.currentEventCircle,"EventCircle"),
        };
            Character.AddBehaviourGroupById(actor.waiteBehaviourId, memoryLinks, -1, actor.behaviourPriority);
        }
        public void CheckState()
        {
            if (Character == null)
            {
                state = ActorCharacterAgentState.empty;
                return;
            }
            if (actor.currentEventCircle.useFakeActor)
            {
                return;
            }
            var curBehaviour = Character.currentBehaviour;
            // Block means the character has no behaviour, or a behaviour not tied to this actor,
            // so the slot is not being served.
            if (curBehaviour == null || !curBehaviour.Memory.ContainPorperty("CurrentActor") || curBehaviour.Memory.GetPorpertyValue("CurrentActor") != actor)
            {
                state = ActorCharacterAgentState.block;
                return;
            }
            if (curBehaviour.Id == actor.recruitBehaviourId)
            {
                //变换坐标
                state = ActorCharacterAgentState.moving;
                // Refreshing these values on each check lets a moving layout point keep steering
                // the walking character.
                curBehaviour.Memory.SetPorperty("TargetPoint", position);
                curBehaviour.Memory.SetPorperty("TargetDir", rotationY);

                // Once the recruit behaviour reaches its wait node, it is replaced by the wait
                // behaviour, so the next check reports waiting.
                if (curBehaviour.CurrentNodeBehaviour is CharacterBehaviour.WaiteNode.WaiteNodeBehaviour)
                {
                    Character.RemoveBehaviour(curBehaviour);
                    ActorWaitting();
                }
            }
            else if (curBehaviour.Id == actor.waiteBehaviourId)
            {
                state = ActorCharacterAgentState.waiting;
            }

        }
        /// <summary>
        /// This skips the walk: it drops a running recruit behaviour, places and turns the
        /// character at the slot, then starts the wait behaviour.
        /// </summary>
        public void ForceSetActorAgentOK()
        {
            if (Character == null) return;
            var curBehaviour = Character.currentBehaviour;
            if (curBehaviour != null && curBehaviour.Id == actor.recruitBehaviourId)
            {
                Character.RemoveBehaviour(curBehaviour);
            }
            Character.SetPosition(position);
            Character.SetRotation(rotationY);
            ActorWaitting();
        }
        public void Relase()
        {
            //每次出问题就把自己当前行为取消
            if (Character.currentEventCircle == actor.currentEventCircle)
            {
                Character.currentEventCircle = null;
            }
            Character.TrySetAnimation(0);
            Offset = Vector4.zero;
            //不需要恢复角色状态
            using (CollectionEx.ToPoolListScope(Character.characterBehaviourGroup, out var list))
            foreach (var item in list)
            {
                // Only groups whose memory names this actor are broken; work for other actors
                // stays. The loop walks a pooled copy of characterBehaviourGroup rather than the
                // live collection.
                if(item.Memory.ContainPorperty("CurrentActor"))
                {
                    if(item.Memory.GetPorpertyValue("CurrentActor")==actor)
                    {
                        item.Break();
                    }
                }
            }
            var moduleInst = Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance;
            // The blacklist entry is removed only when it maps this character to this same actor.
            if (moduleInst.blackList.TryGetValue(Character,out var blackActor)&&blackActor==actor)
            {
                moduleInst.blackList.Remove(Character);
            }
            state = ActorCharacterAgentState.empty;
            // This runs last because the steps above need the character; the setter also clears a
            // fake-target proxy.
            Character = null;
        }
        public Vector3 GetPosition()
        {
            return position;
        }
    }
}
