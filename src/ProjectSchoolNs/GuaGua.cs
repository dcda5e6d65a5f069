/*
 * Moves a game item in repeated hops between interactive slots or random ground points, and can
 * hand a behaviour to characters near where it lands. Registered with the update manager in Init
 * and removed in OnDestory, it cycles find, jump and rest. Find chooses NextTarget and the end
 * point, jump follows a curve over jumpSpeed seconds, and rest waits restSpeed seconds, adding the
 * behaviour once at 0.3 of the way through. Nothing runs while the item is hidden or held by a
 * character, and the item destroys itself once lifeTime passes MaxlifeTime.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using UnityEngine.Jobs;
using Zennerix.CharacterSystem;


namespace ProjectSchoolNs
{
    public class GuaGua : GameItemBehaviour, IUpdatable
    {
        public InteractiveSlotSelector FindType;
        public I_FollowableTarget NextTarget;
        public AnimationCurve jumpCurve;
        
        public Vector2 FindRandomRange;
        public float MaxlifeTime= 500f;
        
        public float restSpeed = 2;
        public float jumpSpeed = 1;

        [CharacterBehaviourSelecter] public long OnJumpToFurnitrueAddToUser;
        public bool addNearCharacter;
        public ConditionSelecter condition;
        [Range(0,1)]public float probability;
        public Vector3Int addNearCharacterRange = Vector3Int.one;
        public bool priorityNeeded;

        public float lifeTime;

        public enum State
        {
            find,
            jump,
            rest,
        }

        State state;
        public float progress;


        public Vector3 startJumpPoint;
        public Vector3 targetPoint;

        public override void Init(GameItemInstance item)
        {
            this.item = item;
            Singleton<UpdatableManager>.Instance.Register(this);
            progress = 0;
            state = State.find;
        }

        public override void OnDestory()
        {
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }

        public void OnUpdate(float dt)
        {
            if (Module<CharacterModule>.Instance == null)
            {
                // Leaves the update manager when the character module is absent; nothing here
                // registers it again.
                Singleton<UpdatableManager>.Instance.Unregister(this);
                return;
            }
        
            if (item == null || item.isVisable == false || item.AttachedCharacter)
            {
                return;
            }

            // Age counts only frames in which the item is visible and not held.
            lifeTime += dt;

            if (lifeTime > MaxlifeTime)
            {
                item.DestroySelf();
            }
            
            switch (state)
            {
                case State.find:
                    InteractiveSlot ignore = null;
                    if (NextTarget != null)
                    {
                        // The previous slot is passed as the one to ignore, so the search does not
                        // pick the slot it just left.
                        if (NextTarget is InteractiveSlot slot && slot)
                        {
                            ignore = slot;
                        }
                    }
                    // The search centre is the item's position plus a random point inside the unit
                    // circle, scaled per axis by FindRandomRange.
                    Vector3 v3 = Helpers.V2ToV3(UnityEngine.Random.insideUnitCircle * FindRandomRange);
                    NextTarget = Module<MapModule>.
                        Instance.MapFurnitureSubModule.
                        FindInteractiveSlotByTypeAndPos(FindType, item.position + v3, 5, null, ignore);
                    // Integer Random.Range excludes the upper bound, so v is 0, 1 or 2 and one hop
                    // in three goes to a random ground point even when a slot was found.
                    int v = UnityEngine.Random.Range( 0, 3 );
                    if (NextTarget.IsNull()||v==0)
                    {
                        // The fallback point lies up to 3 units away horizontally and is snapped
                        // to the nav mesh within 3 units when sampling succeeds; otherwise the raw
                        // point is used.
                        var randomOffset = UnityEngine.Random.insideUnitSphere * 3;
                        randomOffset.y = 0;
                        var nextPos = item.position + randomOffset;
                        var nearPos = nextPos;
                        if (Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(nextPos, out nearPos, 3,
                                -1))
                        {
                            nextPos = nearPos;
                        }
                        NextTarget = new Vector3Agent(nextPos);
                    }

                    state = State.jump;
                    
                    Vector3 h = Vector3.zero;
                    
                    FurnitureInstance f = NextTarget as FurnitureInstance;
                    if (f != null)
                    {
                        // Landing on furniture raises the end point by the height of its box
                        // collider, read from the collider's size.
                        BoxCollider boxCollider = f.Furnitureinstance.GetComponent<BoxCollider>();
                        if (boxCollider != null)
                        {
                            Bounds bounds = new Bounds(boxCollider.center, boxCollider.size);
                            h = new Vector3(0, bounds.size.y, 0);
                        }
                    }
                    
                    
                    startJumpPoint = item.position;
                    targetPoint = NextTarget.GetPosition() + h;
                    progress = 0;
                    break;
                case State.jump:
                    
                    // jumpSpeed is the jump duration in seconds: with 1 and dt 0.02, progress
                    // reaches 1 after 50 frames.
                    progress += dt / jumpSpeed;
                    // Vector3.Lerp clamps progress to 1, and jumpCurve adds the height at each
                    // point of the arc.
                    item.position = Vector3.Lerp(startJumpPoint, targetPoint, progress);
                    item.position.y += jumpCurve.Evaluate(progress);
                    
                    // Yaw comes from the vector pointing from the target back to the start point.
                    Vector3 direction = startJumpPoint - targetPoint;
                    item.rotationY = Quaternion.LookRotation(direction, Vector3.up).eulerAngles.y;

                    if(progress>=1)
                    {
                        state = State.rest;
                        progress = 0;
                    }    
                    break;
                case State.rest:
                    float restProgressBefore = progress;
                    // restSpeed is the rest duration in seconds, so the hand-off below happens
                    // restSpeed*0.3 seconds after landing; with 2 that is 0.6 seconds.
                    progress += dt / restSpeed;
                    // From 0.3 of the rest onward this block runs every frame until progress
                    // reaches 1; the behaviour is added only in the frame that crosses 0.3.
                    if(progress>=0.3)
                    {
                        if (restProgressBefore < 0.3 && NextTarget is InteractiveSlot slot)
                        {
                            // The else below also runs when the probability roll fails, so a
                            // failed roll still gives the behaviour to characters in the slot;
                            // with probability 0.25 about a quarter of landings reach nearby
                            // characters instead.
                            if (addNearCharacter&&UnityEngine.Random.Range(0f,1f)<=probability)
                            {
                                List<CharacterEntity> NearCharacters = new List<CharacterEntity>();
                                Module<CharacterModule>.Instance.GetNearbyCharacter(slot.GetPosition(),
                                    addNearCharacterRange, NearCharacters);

                                Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourTemplate(OnJumpToFurnitrueAddToUser,out var template);
                                foreach (var chars in NearCharacters)
                                {
                                    // An empty condition key accepts every nearby character.
                                    if (String.IsNullOrEmpty(condition.ConditionKey) || Zennerix.ResourcesLoader.conditionConfig.Check(condition,chars))
                                    {
                                        // With priorityNeeded set, only characters already running
                                        // a behaviour whose priority is below the template's get
                                        // the new one; characters with no current behaviour are
                                        // skipped.
                                        if (priorityNeeded == false || (chars.currentBehaviour != null && chars.currentBehaviour.Priority < template.priority))
                                        {
                                            chars.AddBehaviourGroupById(OnJumpToFurnitrueAddToUser);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (slot.CurrentCharacter.Count > 0)
                                {
                                    // The scope hands out a pooled list of the slot's occupants
                                    // and returns it when the block ends.
                                    using (slot.CurrentCharacter.ToPoolListScope(out var hostings))
                                    {
                                        foreach (var chars in hostings)
                                        {
                                            chars.character.AddBehaviourGroupById(OnJumpToFurnitrueAddToUser);
                                        }
                                    }
                                }
                            }
                        }
                        
                        
                        
                        // Only after the full rest does the cycle return to find.
                        if(progress>=1)
                        {
                            state = State.find;
                            progress = 0;
                        }     
                    }
                    
                    break;
                default:
                    break;
            }
            
        }
        

    }
}
