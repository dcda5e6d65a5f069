/*
 * Defines the config data for character animation states, a value type that pairs a state with a
 * weight, and a submodule that gathers weights from registered global state checkers. On load the
 * submodule clears its registry and registers one HalloweenBroomChecker. GetAnimationState then
 * asks each registered checker in registration order and appends the weight of every checker that
 * reports a state to the caller's list. Registration keeps a HashSet and a List in step: the set
 * rejects duplicates and the list gives ordered indexed iteration. A checker that does not apply
 * returns false together with the Empty weight.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class CharacterAnimationStateConfigElement
    {
        public CharacterAnimationState State;
        public PlayCharacterAnimation Idle;
        public PlayCharacterAnimation Walk;
        public PlayCharacterAnimation Run;

        [CharacterBehaviourSelecterAttribute]
        public long Enter;

        [CharacterBehaviourSelecterAttribute]
        public long Exit;

        /// <summary>
        /// Default speeds apply to any entry whose serialized data does not override them.
        /// </summary>
        public float WalkSpeed = 5f;

        public float RunSpeed = 7f;

        public float MovementFactor = 1f;

        public Vector2 weightRange;
    }

    [Serializable]
    public struct CharacterAnimationStateWeight : IEquatable<CharacterAnimationStateWeight>
    {
        /// <summary>
        /// This is the default value: State Normal (0) and Weight 0. Checkers hand it back through
        /// their out parameter whenever they return false.
        /// </summary>
        public static readonly CharacterAnimationStateWeight Empty = default;

        public CharacterAnimationState State;

        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field name still load into Weight.
        /// </summary>
        [FormerlySerializedAs("Wetght")]
        public float Weight;

        /// <summary>
        /// Weights compare exactly as floats, so 8f and 8.0001f count as different entries.
        /// </summary>
        public bool Equals(CharacterAnimationStateWeight other) => State == other.State && Weight.Equals(other.Weight);

        public override bool Equals(object obj)
        {
            if (obj is CharacterAnimationStateWeight stateWeight)
            {
                return Equals(stateWeight);
            }

            return false;
        }

        /// <summary>
        /// The hash uses the same two fields as Equals, which keeps equal values hashing alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine((int)State, Weight);
    }

    public static class CharacterAnimationStateConfigElementUtil
    {
        /// <summary>
        /// This extension lets callers write list.AddStateByValue(state, t) and forwards the call
        /// to the CharacterModule instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddStateByValue(this ICollection<CharacterAnimationStateWeight> list, CharacterAnimationState state,
        float t) => Module<CharacterModule>.Instance.AddStateByValue(list, state, t);
    }

    public class CharacterAnimationStateSubModule : CharacterSubModule
    {
        protected override void OnLoad()
        {
            base.OnLoad();
            // Both collections are cleared together so they stay in step. Without this, a reload
            // would add a second, distinct checker instance on top of the first.
            globalAnimationStates.Clear();
            globalAnimationStateList.Clear();

            HalloweenBroomChecker hallStateChecker = new HalloweenBroomChecker();
            TryAddState(hallStateChecker);
        }

        /// <summary>
        /// 获取所有生效的全局状态
        /// </summary>
        /// <param name="characterEntity"></param>
        /// <param name="characterAnimationStateWeights"></param>
        public void GetAnimationState(CharacterEntity characterEntity, List<CharacterAnimationStateWeight> characterAnimationStateWeights)
        {
            // The count is read once and the List is walked by index, which keeps registration
            // order. Results are appended, so the caller must clear the list beforehand if it
            // wants only this call's weights.
            var globalAnimationStateCount = globalAnimationStateList.Count;
            for (int index = 0; index < globalAnimationStateCount; index++)
            {
                if (globalAnimationStateList[index].TryGetState(characterEntity, out var weight))
                {
                    characterAnimationStateWeights.Add(weight);
                }
            }
        }

        /// <summary>
        /// 添加一个全局状态
        /// </summary>
        /// <param name="globalAnimationState"></param>
        /// <returns></returns>
        public bool TryAddState(GlobalAnimationState globalAnimationState)
        {
            if (globalAnimationState == null) return false;
            // HashSet.Add returns false for an instance that is already registered. In that case
            // the List is left unchanged, so no checker is ever queried twice.
            if (!globalAnimationStates.Add(globalAnimationState)) return false;
            globalAnimationStateList.Add(globalAnimationState);
            return true;
        }

        /// <summary>
        /// 移除一个全局状态
        /// </summary>
        /// <param name="globalAnimationState"></param>
        /// <returns></returns>
        public bool TryRemoveState(GlobalAnimationState globalAnimationState)
        {
            if (globalAnimationState == null) return false;
            if (!globalAnimationStates.Remove(globalAnimationState)) return false;
            // Removal from the set happens first, and the result then reports whether the List
            // also held the instance.
            return globalAnimationStateList.Remove(globalAnimationState);
        }

        private HashSet<GlobalAnimationState> globalAnimationStates = new HashSet<GlobalAnimationState>();
        private readonly List<GlobalAnimationState> globalAnimationStateList = new List<GlobalAnimationState>();
    }

    /// <summary>
    /// 全局行为
    /// </summary>
    public abstract class GlobalAnimationState
    {
        /// <summary>
        /// 获取该状态权重
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public abstract bool TryGetState(CharacterEntity character,
            out CharacterAnimationStateWeight characterAnimationStateWeight);
    }

    /// <summary>
    /// 雨天检测
    /// </summary>
    public class RainStateChecker : GlobalAnimationState
    {
        public override bool TryGetState(CharacterEntity character, out CharacterAnimationStateWeight state)
        {
            // Only characters whose job type includes the human flag are considered; any other
            // character, or a null one, returns Empty.
            if (character?.Job == null || (character.Job.JobType & CharacterJobType.human) == 0)
            {
                state = CharacterAnimationStateWeight.Empty;
                return false;
            }

            var block = Module<MapModule>.Instance.GetBlock(TiledMapTransfrom.WorldPosToGridPosToInt3NoNY(character.Position, 0.7f));
            
            // A character counts as outdoors when the map has no block at its grid cell or that
            // block is not marked inside.
            if (block == null || !block.inside)
            {
                if(character.BagItem != null)
                {
                    foreach (var item in character.BagItem)
                    {
                        // The first bag item whose type shares any BagItemType flag selects
                        // umbrella. With no such item the state falls through to DancingRain. Both
                        // cases use weight 8.
                        if ((item.template.type & Zennerix.GameItemSystem.GameItemType.BagItemType) > 0)
                        {
                            state.State = CharacterAnimationState.umbrella;
                            state.Weight = 8;
                            return true;
                        }
                    }
                }
                state.State = CharacterAnimationState.DancingRain;
                state.Weight = 8;
                return true;
            }

            state = CharacterAnimationStateWeight.Empty;
            return false;
        }
    }

    /// <summary>
    /// 万圣节扫把检测
    /// </summary>
    public class HalloweenBroomChecker : GlobalAnimationState
    {
        private readonly CharacterAnimationState[] states = new CharacterAnimationState[] { CharacterAnimationState.Flying, CharacterAnimationState.Flying2, CharacterAnimationState.Flying1 };
        public override bool TryGetState(CharacterEntity character, out CharacterAnimationStateWeight state)
        {
            if (character?.Job != null && (character.Job.JobType & CharacterJobType.human) != 0)
            {
                
                // The broom only applies while the character's current behaviour node is a
                // MoveNodeV2.
                var node = character.currentBehaviour?.CurrentNodeBehaviour?.Node as CharacterBehaviour.MoveNodeV2;
                if (node != null && character.BagItem != null)
                {
                    long broomid = Module<FestivalModule>.Instance.config.halloweenBroomID;
                    foreach(var bagitem in character.BagItem)
                    {
                        if (bagitem.template.Id == broomid)
                        {
                            // The character Id picks a fixed flying variant. For example, Id 7
                            // gives 7 % 3 = 1, which selects Flying2.
                            state.State = states[character.Id % states.Length];
                            state.Weight = 8;
                            return true;
                        }
                    }
                }
            }
            state = CharacterAnimationStateWeight.Empty;
            return false;
        }
    }
}
