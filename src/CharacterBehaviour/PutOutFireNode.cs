/*
 * Drives a character to put out fires. On start it takes a target fire from graph memory under
 * "fire", or searches near the character, and ends at once if it finds none. It then takes
 * extinguishing strength, range and animation from the highest-level fire tool in the bag, falling
 * back to the node's values, and plays that animation. Each update lowers the intensity of every
 * fire within range. It leaves through FinishoutNode when no live fire remains, storing the next
 * nearby fire in memory first, or through GiveUpoutNode once the time spent reaches duration.
 */
using JetBrains.Annotations;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.FireNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class PutOutFireNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public Empty FinishoutNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)] 
        public Empty GiveUpoutNode;
        public PlayCharacterAnimation animation;
        public float duration;

        #region Param

        /// <summary>
        /// Default intensity removed from each fire in range per unit of DeltaTime when no fire
        /// tool is carried; with 3 and a DeltaTime of 0.5 each fire loses 1.5 per update.
        /// </summary>
        public float putOutEfficiency = 3;
        public float putOutRange = 1f;

        #endregion
        

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new PutOutFireNodeBehaviour();
        }

        public class PutOutFireNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<PutOutFireNode>
        {
            /// <summary>
            /// Only checked for existence on start; the update loop works on every fire in range,
            /// not on this one alone.
            /// </summary>
            private FireAgent fire;
            /// <summary>
            /// Accumulated DeltaTime compared with Node.duration; cleared in OnInit and on giving
            /// up, but not in OnStart.
            /// </summary>
            private float keepTime;
            public float CurPutOutEfficiency;
            public float CurPutOutRange;
            public PlayCharacterAnimation Curanimation;

            protected override void OnInit()
            {
                fire = null;
                keepTime = 0;
            }

            protected override void OnStart()
            {
                fire = GetMemoryValue<FireAgent>("fire", null);
                if (fire == null)
                {
                    // Searched only when memory holds no fire; a missing or already destroyed
                    // result ends the node through FinishoutNode before any animation plays.
                    fire = DisasterModule.Instance.FireModule.FindFistFire(CharacterEntity.Position, 10, 5);
                    if (fire == null || fire.IsDestroy)
                    {
                        OutPutNodeName = "FinishoutNode";
                        End();
                        return;
                    }
                }

                CurPutOutEfficiency = Node.putOutEfficiency;
                CurPutOutRange = Node.putOutRange;
                Curanimation = Node.animation;
                // Starting at -1 lets a tool of level 0 or higher win. Only a strictly higher
                // level replaces the current choice, so levels 2 then 2 keep the first tool, while
                // 1 then 3 take the second.
                int testValue = -1;
                foreach (var item in CharacterEntity.BagItem)
                {
                    if (item.template.selfUseFuncation != null)
                    {
                        foreach (var myfunc in item.template.selfUseFuncation)
                        {
                            var tool = myfunc as PutFireTool;
                            if (tool != null && item.template.Level > testValue)
                            {
                                testValue = item.template.Level;
                                CurPutOutEfficiency = tool.putOutEfficiency;
                                CurPutOutRange = tool.putOutRange;
                                Curanimation = tool.animation;
                            }
                        }
                    }
                }
                
                Curanimation.Play(CharacterEntity);
                
            }

            protected override void OnUpdate()
            {
                keepTime += DeltaTime;
                // The search radius is the range chosen on start, so a carried tool widens or
                // narrows the area being doused.
                var fires = DisasterModule.Instance.FireModule.FindFire(CharacterEntity.Position, CurPutOutRange, 1);

                // Becomes true if any fire in range is still alive after this update's reduction.
                var b = false;
                foreach (var item in fires)
                {
                    if (item == null) continue;
                    // Every fire in range loses the same amount per update, so a larger range
                    // douses several fires at once.
                    item.fireIntensity-=CurPutOutEfficiency * DeltaTime;
                    if (!item.IsDestroy)
                    {
                        b = true;
                    }
                }

                // With no live fire left in range, the next fire found, possibly null, is stored
                // under "fire" so the next start can pick it up.
                if (!b)
                {
                    fire = DisasterModule.Instance.FireModule.FindFistFire(CharacterEntity.Position, 10, 5);
                    SetMemoryValue("fire", fire);
                    OutPutNodeName = "FinishoutNode";
                    End();
                }


                // Checked after the finish branch, so if the fire clears on the same update that
                // duration is reached, this later assignment leaves GiveUpoutNode as the output
                // name.
                if (keepTime >= Node.duration)
                {
                    keepTime = 0;
                    OutPutNodeName = "GiveUpoutNode";
                    End();
                }
            }

            /// <summary>
            /// Resuming repeats the memory lookup, the tool choice and the animation; keepTime is
            /// not cleared here, so time already spent still counts toward duration.
            /// </summary>
            protected override void OnResume()
            {
                OnStart();
            }


            protected override void OnEnd()
            {
                fire = null;
            }
        }
    }
}
