/*
 * Applies up to four character settings: going out, sleep, visibility and wanting to go home. Each
 * is applied only when its Set flag is on, and settings whose flag is off are left untouched. The
 * node then ends through outNode in the same start.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    public class SetCharacterBehaviourProperty : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        public Empty outNode;

        /// <summary>
        /// Each Set flag decides whether its paired value is applied; HideInNodeUI keeps both out
        /// of the node body.
        /// </summary>
        [HideInNodeUI]
        public bool SetGoOut;

        [HideInNodeUI]
        public bool GoOut;

        [HideInNodeUI]
        public bool SetSleep;

        [HideInNodeUI]
        public bool Sleep;

        [HideInNodeUI]
        public bool SetVisible;

        [HideInNodeUI]
        public bool Visible;

        [HideInNodeUI]
        public bool SetWantToGoHome;

        [HideInNodeUI]
        public bool WantToGoHome;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetCharacterBehaviourPropertyBehaviour();
        }

        /// <summary>
        /// Private, so it is created only through OnCreateBehaviour.
        /// </summary>
        private class SetCharacterBehaviourPropertyBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetCharacterBehaviourProperty>
        {
            protected override void OnStart()
            {
                if (Node.SetGoOut)
                {
                    CharacterEntity.IsGoOut = Node.GoOut;
                }

                if (Node.SetSleep)
                {
                    // Sleep and visibility go through setter methods, while going out and going
                    // home are assigned directly.
                    CharacterEntity.SetIsSleep(Node.Sleep);
                }

                if (Node.SetVisible)
                {
                    CharacterEntity.SetVisable(Node.Visible);
                }

                if (Node.SetWantToGoHome)
                {
                    CharacterEntity.WantToGoHome = Node.WantToGoHome;
                }
                
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(SetCharacterBehaviourProperty.outNode);
            }
        }
    }
}
