/*
 * Plays frame-by-frame geometry animation on a game item by swapping its geometry selection on
 * each update. Each AnimationStateConfig holds an ordered Sequence of parts and a rate. OnUpdate
 * picks the part for the elapsed time. At the end of a pass it loops, moves to NextIndex, or parks
 * on an out-of-range state index. Updates arrive only while the item is visible, because OnVisable
 * registers with UpdatableManager and OnUnVisable or OnDestory unregister.
 */
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.GPUInstanceNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class Animationable : GameItemBehaviour, IUpdatable
    {
        public List<AnimationStateConfig> AnimationState;

        /// <summary>
        /// One animation state; frame is parts shown per second, and a LoopCount of 0 makes the
        /// state loop without limit.
        /// </summary>
        public class AnimationStateConfig
        {
            public string debugName;
            public float frame;
            public bool isLoop;
            public int LoopCount;
            public bool setNextState;
            public int NextIndex;
            public List<GEOPartSelecter> Sequence;
            public bool destoryItemOnPlayFinish;
            public PositionEventEffect EventOnEndPlay;

            /// <summary>
            /// Builds Sequence from every part in select.config whose name contains the text before
            /// the first underscore of select.Start, ordered by the number in each name's last
            /// underscore segment; for example parts "x_10", "x_2", "x_1" come out as 1, 2, 10, in
            /// numeric rather than text order.
            /// </summary>
            public void ReadIndexByGeoData(GEOPartSelecter select)
            {
                var startNameSplits = select.Start.Split("_");
                List<(int, GEOPartV2)> result = new List<(int, GEOPartV2)>();
                foreach (var item in select.config.GEOParts)
                {
                    if (item.Name.Contains(startNameSplits[0]))
                    {
                        var itemSplit = item.Name.Split("_");
                        // Non-digits are stripped before parsing, so "part_a12" yields 12; a last
                        // segment with no digit leaves an empty string and int.Parse throws.
                        var itemIndex = int.Parse(System.Text.RegularExpressions.Regex.Replace(itemSplit[itemSplit.Length - 1], "[^0-9]+", ""));
                        result.Add((itemIndex, item));
                    }
                }

                result.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                Sequence = new List<GEOPartSelecter>();

                foreach (var item in result)
                {
                    Sequence.Add(new GEOPartSelecter() { config = select.config, Start = item.Item2.Name });
                }
            }
        }

        public override void OnVisable()
        {
            base.OnVisable();
            Singleton<UpdatableManager>.Instance.Register(this);
        }

        public override void OnUnVisable()
        {
            base.OnUnVisable();
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }
        /// <summary>
        /// Index into AnimationState; set to AnimationState.Count when a state ends with no next
        /// state, which the guard in OnUpdate then treats as stopped.
        /// </summary>
        [NonSerialized]
        public int currentState;
        [NonSerialized]
        public float currentTime;
        /// <summary>
        /// Passes completed in the current looping state, reset to 0 whenever a new state begins.
        /// </summary>
        [NonSerialized]
        public int LoopCount;

        public override void OnDestory()
        {
            OnUnVisable();
            base.OnDestory();
        }


        public virtual void OnUpdate(float dt)
        {
            currentTime += dt;
            if (AnimationState == null || currentState >= AnimationState.Count)
            {
                return;
            }

            AnimationStateConfig stateConfig = AnimationState[currentState];
            // A zero rate is skipped here, which also keeps the division by frame below from
            // running with zero.
            if (stateConfig == null || stateConfig.frame == 0)
            {
                return;
            }

            int idx = 0;
            if (stateConfig.isLoop)
            {
                // Example: frame 10, five parts, currentTime 0.73 gives 7 frames, so a looping
                // state shows part 2 (7 % 5) and a one-shot state holds the last part, index 4.
                idx = (int)(currentTime * stateConfig.frame) % stateConfig.Sequence.Count;
            }
            else
            {
                idx = Mathf.Min((int)(currentTime * stateConfig.frame), stateConfig.Sequence.Count - 1);
            }

            // A pass lasts Sequence.Count / frame seconds, 0.5 for five parts at 10; the end
            // handling runs on the first update past that.
            if (currentTime > stateConfig.Sequence.Count / stateConfig.frame)
            {
                if (stateConfig.EventOnEndPlay != null)
                {
                    stateConfig.EventOnEndPlay.Invoke(item.GetPosition(), stateConfig.EventOnEndPlay.defualtRange);
                }

                if (stateConfig.isLoop)
                {
                    // With LoopCount 2 the counter passes 0 and 1 before this test fails, so the
                    // sequence plays three passes in total.
                    if (LoopCount < stateConfig.LoopCount || stateConfig.LoopCount == 0)
                    {
                        currentTime = 0;
                        LoopCount++;
                    }
                    else
                    {
                        if (stateConfig.destoryItemOnPlayFinish)
                        {
                            item.DestroySelf();
                        }

                        if (stateConfig.setNextState)
                        {
                            // currentTime is reset, so the next state starts from its first part.
                            currentState = stateConfig.NextIndex;
                            LoopCount = 0;
                            currentTime = 0;
                        }
                        else
                        {
                            currentState = AnimationState.Count;
                        }
                    }
                }
                else
                {
                    if (stateConfig.destoryItemOnPlayFinish)
                    {
                        item.DestroySelf();
                    }

                    if (stateConfig.setNextState)
                    {
                        currentState = stateConfig.NextIndex;
                        LoopCount = 0;
                        currentTime = 0;
                    }
                    else
                    {
                        currentState = AnimationState.Count;
                    }
                }
            }

            // idx was computed before any state change above, so the update that ends a state
            // still shows that state's part.
            item.geoOverwride = new GEOPartSelecterV2(stateConfig.Sequence[idx]);
        }
    }
    
}
