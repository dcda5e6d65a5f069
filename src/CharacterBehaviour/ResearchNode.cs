/*
 * Shows a research progress mark over the character while waiting for Duration of TimeModule time,
 * or until there is no research target, then continues through outOnEndWaite. Start records the
 * current totalTime and optionally plays an animation. The mark group is created once per
 * behaviour instance and reused on later starts. The mark is cleared on end and on pause.
 * curWidget is looked up from the main organization's module list on start.
 */
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class ResearchNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public Empty outOnEndWaite;

        public bool playerAnimation;
        public PlayCharacterAnimation WaiteAnimation;
        public float Duration;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ResearchNodeBehaviour();
        }

        public class ResearchNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ResearchNode>
        {
            /// <summary>
            /// Held in TimeModule.totalTime units. With a start of 100 and a Duration of 30, the
            /// node ends on the first update where totalTime exceeds 130; the comparison is strict.
            /// </summary>
            private float startTime;

            private SceneIconElementGroup templete;
            private ResearchWidget curWidget;
            protected override string OnGetState()
            {
                return "正在研究课题";
            }

            protected override void OnStart()
            {
                startTime=TimeModule.Instance.totalTime;
                if (Node.playerAnimation)
                {
                    Node.WaiteAnimation.Play(CharacterEntity);
                }
                
                // Created once and kept, so every later start shows the same mark group.
                if (templete == null)
                {
                    templete = SceneIconElementGroup.CreateSingleIconAndBG("Research", "CircleProgress",
                        CharacterEntity, null, default(Vector3), -1f, false,
                        ColorPlatteUtil.GlobalTable.KeyColorImage_good);
                }
                
                CharacterEntity.SetCharacterMark(templete);
                // Each null-conditional step yields null when a link is missing, and the as-cast
                // yields null when the module found is not a ResearchWidget.
                curWidget = CharacterEntity.CharacterInfo.Job.MainOrganization?.Organization?.modules?.Find(c=>c is ResearchWidget) as ResearchWidget;
                
            }

            protected override void OnUpdate()
            {
                if (TimeModule.Instance.totalTime - startTime > Node.Duration)
                {
                    End();
                    return;
                }
                
                // Ends early, before Duration, as soon as there is nothing left to research.
                if (!TechnologyModule.Instance.HasResearchTarget)
                {
                    End();
                }
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outOnEndWaite);
                CharacterEntity.SetCharacterMark(null);
            }

            protected override void OnPause()
            {
                // Pausing removes the mark; only OnStart sets it again.
                CharacterEntity.SetCharacterMark(null);
            }
        }
    }

}
