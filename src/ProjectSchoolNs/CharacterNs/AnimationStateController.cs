/*
 * Drives a character's animation-state transitions as a small state machine. Each Update asks
 * CharacterModule which config element the entity should be in. When that differs from the current
 * element, the controller plays the current element's Exit behaviour graph, then the new element's
 * Enter graph, and only then settles in Running. The enter and exit graphs are taken from
 * CharacterBehaviourSubModule's pools and handed back once they have no current node.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using FrameworkNs;

namespace ProjectSchoolNs.CharacterNs
{
    public class AnimationStateController
    {
        public CharacterAnimationStateConfigElement CurrentElement => currentElement;
        public State Status => status;
        private Zennerix.CharacterSystem.CharacterEntity entity;
        private float delteTime;
        private float unscaleDelteTime;
        /// <summary>
        /// The enter or exit graph now playing; null means no transition graph is running, which is
        /// what lets the Enter and Exit states advance.
        /// </summary>
        private CharacterBehaviour.ICharacterSubBehaviour subBehaviour;
        private CharacterAnimationStateConfigElement currentElement;
        private CharacterAnimationStateConfigElement newElement;
        private State status;

        public AnimationStateController(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            entity = characterEntity;
        }

        public void Update(float dt, float unscaleDt)
        {
            delteTime = dt;
            unscaleDelteTime = unscaleDt;
            
            // The desired element is fetched before the switch on every call, so a change made
            // while an exit graph is still running is picked up: the element entered afterwards is
            // the latest one, not the one that triggered the exit.
            newElement = FrameworkNs.Module<CharacterModule>.Instance.GetCharacterAnimationStateConfigElement(entity);
            // Only on the first call is there no current element to exit, so the desired one is
            // entered directly.
            if (currentElement == null)
            {
                EnterNewElement();
            }

            switch (status)
            {
                // Changes to the desired element are not checked while an enter graph runs; they
                // are noticed only once status reaches Running.
                case State.Enter:
                {
                    UpdateBehaviour();
                    if (subBehaviour == null)
                    {
                        status = State.Running;
                    }

                    break;
                }
                case State.Running:
                {
                    if (currentElement != newElement)
                    {
                        ExitCurrentElement();
                    }

                    break;
                }
                case State.Exit:
                    UpdateBehaviour();
                    if (subBehaviour == null)
                    {
                        EnterNewElement();
                    }

                    break;
            }
        }

        /// <summary>
        /// Advances the running graph one step with this frame's scaled and unscaled deltas. When
        /// the graph reports no current node, it goes back to the pool and subBehaviour is cleared,
        /// which the callers in Update read as finished.
        /// </summary>
        private void UpdateBehaviour()
        {
            if (subBehaviour == null)
            {
                return;
            }

            subBehaviour.Behaviour.DeltaTime = delteTime;
            subBehaviour.Behaviour.UnscaleDeltaTime = unscaleDelteTime;
            subBehaviour.Update();
            if (subBehaviour == null)
            {
                return;
            }

            if (subBehaviour.CurrentNodeBehaviour == null)
            {
                FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(subBehaviour.Behaviour as CharacterBehaviourInstance);
                subBehaviour = null;
            }
        }

        private void EnterNewElement()
        {
            currentElement = newElement;
            // An Enter id of 0 means the element has no enter graph, so status goes straight to
            // Running.
            if (newElement.Enter != 0)
            {
                var graphBehaviour = FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TakeBehaviour(newElement.Enter, entity);
                subBehaviour = new CharacterSubBehaviour(graphBehaviour);
            }

            if (subBehaviour != null)
            {
                status = State.Enter;
            }
            else
            {
                status = State.Running;
            }
        }

        private void ExitCurrentElement()
        {
            // With no exit graph (id 0), the new element is entered in the same call, so a switch
            // can complete within one Update.
            if (currentElement.Exit != 0)
            {
                var graphBehaviour = FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TakeBehaviour(currentElement.Exit, entity);
                subBehaviour = new CharacterSubBehaviour(graphBehaviour);
            }

            if (subBehaviour != null)
            {
                status = State.Exit;
            }
            else
            {
                EnterNewElement();
            }
        }

        public enum State
        {
            Enter,
            Running,
            Exit
        }
    }
}
