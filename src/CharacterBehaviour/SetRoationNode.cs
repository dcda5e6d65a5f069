/*
 * Turns the character around the Y axis from its current angle to a target angle over a given
 * duration, optionally playing an animation while it turns. OnStart records the start time and
 * angle, and OnUpdate interpolates each frame, ending once the time has passed. OnResume restarts
 * the turn.
 */
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class SetRoationNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outOnEndWaite;


        public float duration;


        public float EulerY;


        public bool playerAnimation;

        public PlayCharacterAnimation WaiteAnimation;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetRoationNodeBehaviour
            {
            };
        }


        public class SetRoationNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetRoationNode>
        {
            private float startRotation;

            private float startTime;

            private float duration;

            protected override void OnStart()
            {
                startTime = CurrentTime;
                if (Node.playerAnimation) Node.WaiteAnimation.Play(CharacterEntity);
                duration = GetInputValue("duration", Node.duration);
                startRotation = CharacterEntity.RotationY;
            }

            protected override void OnUpdate()
            {
                var curTime = CurrentTime - startTime;

                // The target is read on every update, so a change on the EulerY port mid-turn
                // takes effect at once.
                var endRotation = GetInputValue("EulerY", Node.EulerY);

                // Mathf.Lerp clamps t to 0..1. With duration 2 and 1 second elapsed, a start of 0
                // and a target of 90 give 45.
                CharacterEntity.SetRotation(Mathf.Lerp(startRotation, endRotation, curTime / duration));


                // Strictly greater, so the frame that ends the node has already set the target
                // angle.
                if (curTime > duration) End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outOnEndWaite";
            }


            protected override void OnResume()
            {
                // Restarts from the current angle and time, so the full duration plays again.
                OnStart();
            }
        }
    }
}
