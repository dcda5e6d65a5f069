/*
 * Graph node where the character cleans the ground around it over time. It can play a wait
 * animation at start. Each update it raises the cleanliness of every block below 1 among the
 * positions around the character's grid position. It ends when all are clean, waiteTime has
 * passed, or BreakCondition is true, and can then play an end animation and leave through
 * outOnEndWaite.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs;
using XNode;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using PlaceFinderTools;
using ProjectSchoolNs.WorldNs;
namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class CleanGroundNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CleanGroundNodeBehaviour();
        }


        public class CleanGroundNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CleanGroundNode>
        {
            public float StartTime = default;
            PlayCharacterAnimation waiteAnimation;
            PlayCharacterAnimation endAnimation;
            float waiteTime;


            protected override void OnStart()
            {
                // Both animations are read from their input ports, falling back to the node
                // fields, even when the flags below will not play them.
                waiteAnimation = GetInputValue<PlayCharacterAnimation>(nameof(WaiteAnimation), Node.WaiteAnimation);
                endAnimation =  GetInputValue<PlayCharacterAnimation>(nameof(EndAnimation), Node.EndAnimation);
                StartTime = CurrentTime;
                if (Node.playerAnimation)
                {
                    // WaiteAnimation must be set whenever playerAnimation is true, since Play is
                    // called on it directly.
                    waiteAnimation.Play(CharacterEntity);
                }
                // nameof here names the behaviour's own field, but the string "waiteTime" is also
                // the node field's name, so the same port is read.
                waiteTime = GetInputValue<float>(nameof(waiteTime), Node.waiteTime);
              
            }

            protected override void OnUpdate()
            {
                // A zero wait time becomes 1 second, which avoids dividing by zero below and makes
                // the node time out after 1 second.
                if(waiteTime == 0)
                {
                    waiteTime = 1;
                }
                bool isClean = true;
                // Positions come from PointSearchNoGC around the grid position with
                // maxCleanRadius; positions without a block are skipped.
                foreach (Vector3Int pos in PlaceFinder.PointSearchNoGC(CharacterEntity.GridPosition, Node.maxCleanRadius))
                {
                    var v = Module<MapModule>.Instance.GetBlock(pos);
                    if(v != null)
                    {
                        if(v.Cleanliness < 1)
                        {
                            
                            // Per-update gain is CleanGain * DeltaTime / waiteTime. For example,
                            // CleanGain 1, waiteTime 2 and DeltaTime 0.5 add 0.25, so over
                            // waiteTime seconds a block gains CleanGain in total.
                            Module<MapModule>.Instance.CleanlinessSubModule.ModifyCleanlinessUnsafe(pos, Module<MapModule>.Instance.CleanlinessSubModule.CleanGain * DeltaTime/waiteTime);
                            // Set even when this update lifts the block to 1, so the node ends at
                            // the earliest on the following update.
                            isClean = false;
                        }
                    }
                }
                if (isClean || CurrentTime - StartTime > waiteTime || GetInputValue<bool>(nameof(BreakCondition), default))
                {


                    End();
                }
            }

            protected override void OnEnd()
            {
                // The output name is set here, so every way of ending (clean, timeout or break)
                // leaves through outOnEndWaite.
                OutPutNodeName = nameof(outOnEndWaite);
                if (Node.playerEndAnimation)
                {
                    endAnimation.Play(CharacterEntity);
                }
            }


        }

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outOnEndWaite;
        public float waiteTime = default;
        public bool BreakCondition = default;
        public bool playerAnimation = default;
        public PlayCharacterAnimation WaiteAnimation;
        public bool playerEndAnimation = default;
        public PlayCharacterAnimation EndAnimation;

        public int maxCleanRadius;

    }

}
