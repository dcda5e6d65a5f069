/*
 * Holds a character in a timed wait. On start it records the time module's totalTime, optionally
 * plays a waiting animation, shows a progress icon, and registers the character with the
 * CultivationWidget found among its organization's modules. Each update compares elapsed time with
 * Duration and ends the node once it is exceeded. Ending unregisters the character and clears the
 * icon. A pause only clears the icon, and a resume ends the node instead of continuing the wait.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;

namespace CharacterBehaviour
{
    [XNode.Node.NodeWidth(300)]
    public class CultivationNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outOnEndWaite;

        public bool playerAnimation;
        public PlayCharacterAnimation WaiteAnimation;

        /// <summary>
        /// In the same units as totalTime, since it is compared with the difference of two
        /// totalTime readings.
        /// </summary>
        public float Duration;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CultivationNodeBehaviour();
        }

        public class CultivationNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CultivationNode>
        {
            private float startTime;
            private CultivationWidget cultivationWidget;

            protected override string OnGetState()
            {
                return "正在进修";
            }

            protected override void OnStart()
            {
                // Baseline for the elapsed-time check in OnUpdate.
                startTime = Module<TimeModule>.Instance.totalTime;
                if (Node.playerAnimation)
                {
                    Node.WaiteAnimation.Play(CharacterEntity);
                }
                CharacterEntity.SetCharacterMark(SceneIconElementGroup.CreateSingleIconAndBG("进修", "CircleProgress", CharacterEntity));
                // Every link in the chain is null-conditional, so a missing sub-organization,
                // organization or module list gives null instead of throwing. The first module
                // that is a CultivationWidget is used.
                cultivationWidget = CharacterEntity.CharacterInfo.Job.SubOrganization?.Organization?.modules?.Find(c => c is CultivationWidget) as CultivationWidget;
                if (cultivationWidget == null)
                {
                    // Without a widget there is nothing to register with, so the node ends at
                    // once; the Unregister in OnEnd is null-conditional for this case.
                    this.End();
                    return;
                }
                cultivationWidget.Register(CharacterEntity);
            }

            protected override void OnUpdate()
            {
                // Strictly greater: with Duration 10 and a start time of 100, the node ends on the
                // first update where totalTime passes 110.
                if (Module<TimeModule>.Instance.totalTime - startTime > Node.Duration)
                {
                    this.End();
                }
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outOnEndWaite);
                cultivationWidget?.Unregister(CharacterEntity);
                CharacterEntity.SetCharacterMark(null);
            }

            protected override void OnPause()
            {
                CharacterEntity.SetCharacterMark(null);
            }

            protected override void OnResume()
            {
                // Resuming ends the node rather than restarting the timer, so a paused wait is
                // never continued.
                this.End();
            }
        }
    }
}
