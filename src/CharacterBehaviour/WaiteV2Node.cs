/*
 * Makes a character wait a set time while holding the idle animation of its current animation
 * element. The step drives the character's animation controller itself each update. Idle replay,
 * progress and the timeout check happen only on updates where the controller reports Running. A
 * connected BreakCondition port can end the wait early. The optional progress icon uses the same
 * ProgressState status as WaiteNode and is removed in OnEnd.
 */
using UnityEngine;
using XNode;

using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class WaiteV2Node : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outOnEndWaite;

        public float waiteTime;
        public bool BreakCondition;
        public bool useAnimationTime;
        public bool ShowIcon;
        public string IconKey;
        public string ProgressIconKey;
        public Color? Color;
        public SceneIconElementGroup.IconLocation IconLocation;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new WaiteV2NodeBehaviour();
        }

        public class WaiteV2NodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<WaiteV2Node>
        {
            private bool breakCondition;
            private ProgressState progressState;
            private float tempWaiteTime;

            public float StartTime;

            protected override void OnStart()
            {
                // Reset on each start so a break from an earlier run does not carry over. After
                // this it changes only when the BreakCondition port is connected.
                breakCondition = false;
                tempWaiteTime = Node.waiteTime;
                if (Node.ShowIcon)
                {
                    if (progressState == null)
                    {
                        progressState = new ProgressState();
                        progressState.IconKey = Node.IconKey;
                        if (Node.Color != null)
                        {
                            progressState.OnGetColorFromProgress += (p) => { return (Color)Node.Color; };
                        }
                        progressState.IconLocation = Node.IconLocation;
                    }
                    // Only the progress icon key is refreshed on a reused state; the other icon
                    // settings stay as first created.
                    progressState.ProgressIconKey = Node.ProgressIconKey;
                    CharacterEntity.SetSpecialStatus(progressState);
                }
                StartTime = CurrentTime;


                if (Node.useAnimationTime)
                {
                    var animationConfig = CharacterEntity.CharacterAnimationController.CurrentElement;
                    // The duration becomes the length of the current element's idle animation at
                    // its idle speed.
                    tempWaiteTime = animationConfig.Idle.animationConfig.GetAnimationLength(animationConfig.Idle.Speed);
                }

                // The port is read only when connected, and animation time takes precedence over
                // it.
                if (IsConnected(nameof(Node.waiteTime)) && !Node.useAnimationTime)
                {
                    tempWaiteTime = GetInputValue<float>(nameof(Node.waiteTime), this.Node.waiteTime);
                }
            }

            protected override void OnUpdate()
            {
                if (IsConnected(nameof(Node.BreakCondition)))
                {
                    breakCondition = GetInputValue<bool>(nameof(Node.BreakCondition), false);
                }

                if (breakCondition)
                {
                    this.OutPutNodeName = nameof(Node.outOnEndWaite);
                    End();
                    return;
                }

                var controller = CharacterEntity.CharacterAnimationController;

                var state = controller.Status;

                // The controller is advanced with the graph's scaled and unscaled deltas. While
                // its status is anything other than Running, this update stops before the idle
                // replay, progress and timeout. StartTime is unaffected, so the wait can end on
                // the first Running update after its time has passed.
                controller.Update(CharacterBehaviourGraphBehaviour.DeltaTime, CharacterBehaviourGraphBehaviour.UnscaleDeltaTime);

                if (controller.Status != AnimationStateController.State.Running)
                {
                    return;
                }

                // Idle is replayed on every Running update, not just once.
                controller.CurrentElement.Idle.Play(CharacterEntity);

                if (progressState != null)
                {
                    // Same fraction as WaiteNode: zero duration gives 1. For example, 2 s into an
                    // 8 s wait gives 0.25.
                    float percent = tempWaiteTime == 0f ? 1f : Mathf.Clamp01((CurrentTime - this.StartTime) / this.tempWaiteTime);
                    progressState.SetProgress(percent);
                }

                if (CurrentTime - this.StartTime > this.tempWaiteTime)
                {
                    this.OutPutNodeName = nameof(Node.outOnEndWaite);
                    this.End();
                }
            }

            protected override void OnResume()
            {
                // Resumes with the idle from CharacterModule's config element for this character,
                // not the controller's CurrentElement that OnUpdate uses.
                Module<CharacterModule>.Instance.GetCharacterAnimationStateConfigElement(CharacterEntity).Idle.Play(CharacterEntity);
            }


            /// <summary>
            /// Unlike WaiteNode, no end animation is played here.
            /// </summary>
            protected override void OnEnd()
            {
                if (progressState != null)
                {
                    if (CharacterEntity.SpecialStatus == progressState)
                    {
                        CharacterEntity.SetSpecialStatus(null);
                    }
                }

            }
        }
    }

}
